// Stand-in for the Unity engine (not rebuilt): only the members GameUpdater calls.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        // Rulăm corutina până la capăt, pe loc
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Application
    {
        // Setat de gazdă
        public static string persistentDataPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
