using System.Reflection;
using UnityEngine;

// Partea gazdei: ce face Unity pentru GameUpdater
public static class Host
{
    // Argumente: URL-ul folderului de actualizări și folderul de date
    public static void Main(string[] args)
    {
        Application.persistentDataPath = args[1];
        GameUpdater updater = new GameUpdater();
        SetField(updater, "baseFileURL", args[0]);
        SetField(updater, "repoURL", args[0] + "version.json");
        typeof(GameUpdater).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(updater, null);
    }

    private static void SetField(GameUpdater updater, string name, string value)
    {
        typeof(GameUpdater).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(updater, value);
    }
}
