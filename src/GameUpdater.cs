/*
 * Keeps a local copy of game files in step with a remote JSON manifest that maps relative paths to
 * SHA-256 hashes. On Start it sets up a folder under the persistent data path and starts a
 * coroutine that fetches the manifest. That coroutine hashes every local file and compares the
 * results with the manifest. For each file that is missing or different, it starts its own
 * download coroutine, skipping any path that resolves outside the folder. Each download writes
 * straight to disk and deletes the result if its hash does not match the manifest.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System;



public class GameUpdater : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// The response must be a JSON object of relative path to lowercase hex SHA-256, because its
    /// values are compared as plain strings with ComputeFileHash output.
    /// </summary>
    [SerializeField] private string repoURL = "https://updates.example/ARK/main/version.json";
    /// <summary>
    /// Joined to each manifest key by plain concatenation, so it needs its trailing slash; key
    /// "Data/a.bin" gives this prefix followed by "Data/a.bin".
    /// </summary>
    [SerializeField] private string baseFileURL = "https://updates.example/ARK/main/";
    /// <summary>
    /// Every path helper reads this, so it must be set before CheckForUpdates starts.
    /// </summary>
    private string gameFolder;  // Defined in Start()

    #endregion


    #region Functions

    private void Start()
    {
        // Asignăm folderul aplicației corect
        gameFolder = GetGameFolderPath();

        Debug.Log("Game Folder Path: " + gameFolder);

        // Asigurăm existența folderului aplicației
        if (!Directory.Exists(gameFolder))
        {
            Directory.CreateDirectory(gameFolder);
            Debug.Log("Created Game Folder: " + gameFolder);
        }

        // Pornim procesul de actualizare
        StartCoroutine(CheckForUpdates());

    }

    // Returnează calea unde aplicația va menține fișierele descărcate
    private string GetGameFolderPath()
    {
        return Path.Combine(Application.persistentDataPath, "ARK_FINAL");
    }

    // Verifică dacă există actualizări
    private IEnumerator CheckForUpdates()
    {
        Debug.Log("Checking for updates...");
        using (UnityWebRequest request = UnityWebRequest.Get(repoURL))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to fetch update info: " + request.error);
                yield break;
            }

            string jsonResponse = request.downloadHandler.text;
            Debug.Log("Downloaded JSON: " + jsonResponse);  // Vedem JSON-ul primit

            Dictionary<string, string> remoteFiles = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResponse);
            Dictionary<string, string> localFiles = GetLocalHashes();
            Dictionary<string, string> filesToUpdate = new Dictionary<string, string>();

            foreach (var file in remoteFiles)
            {
                // Convertim backslash-urile în forward slash-uri pentru compatibilitate
                string filePath = file.Key.Replace("\\", "/");

                // The comparison is ordinal, so a manifest hash that differs only in letter case
                // also triggers a download.
                if (!localFiles.ContainsKey(filePath) || localFiles[filePath] != file.Value)
                {
                    filesToUpdate[filePath] = file.Value;
                }
            }

            if (filesToUpdate.Count > 0)
            {
                Debug.Log($"Updating {filesToUpdate.Count} files...");

                foreach (string file in filesToUpdate.Keys)
                {
                    string fileURL = baseFileURL + file;
                    // A rooted key or one with ".." segments can make this point outside
                    // gameFolder, which the check below rejects.
                    string savePath = Path.Combine(gameFolder, file);

                    if (!IsInsideGameFolder(savePath))
                    {
                        Debug.LogError("Skipping file outside game folder: " + file);
                        continue;
                    }

                    // Pornim descărcarea pentru fiecare fișier
                    StartCoroutine(DownloadFile(fileURL, savePath, filesToUpdate[file]));
                }
            }
            else
            {
                Debug.Log("Game is already up to date!");
            }
        }
    }

    // Verifică dacă o cale rămâne în folderul aplicației
    private bool IsInsideGameFolder(string path)
    {
        // The trailing separator stops a sibling folder from passing as a prefix match; for
        // example "ARK_FINAL2/x" does not start with "ARK_FINAL/".
        string basePath = Path.GetFullPath(gameFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    // Obține hash-urile fișierelor din folderul local
    private Dictionary<string, string> GetLocalHashes()
    {
        Dictionary<string, string> hashes = new Dictionary<string, string>();

        if (!Directory.Exists(gameFolder))
        {
            return hashes;
        }

        foreach (string file in Directory.GetFiles(gameFolder, "*", SearchOption.AllDirectories))
        {
            // Removing the folder prefix and converting slashes yields keys like "Data/a.bin", the
            // same form the manifest keys take after their own slash conversion.
            string relativePath = file.Replace(gameFolder + Path.DirectorySeparatorChar, "").Replace("\\", "/");
            hashes[relativePath] = ComputeFileHash(file);
        }

        return hashes;
    }

    // Calculează hash-ul unui fișier
    private string ComputeFileHash(string filePath)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            using (FileStream fs = File.OpenRead(filePath))
            {
                byte[] hash = sha256.ComputeHash(fs);
                // Yields 64 lowercase hex characters, the form the manifest values must use.
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }

    // Descarcă fișierele actualizate
    private IEnumerator DownloadFile(string url, string filePath, string expectedHash)
    {
        Debug.Log("Checking file: " + filePath);

        // Asigurăm că directorul pentru fișier există
        string directoryPath = Path.GetDirectoryName(filePath);

        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        // Verificăm dacă fișierul există deja
        if (File.Exists(filePath))
        {
            string existingHash = ComputeFileHash(filePath);
            // A matching file is kept, so no request is made for content that is already correct.
            if (existingHash == expectedHash)
            {
                Debug.Log("File is already up to date: " + filePath);
                yield break;
            }
            else
            {
                Debug.Log("File has changed, updating: " + filePath);
                File.Delete(filePath);
            }
        }

        // Descărcăm fișierul
        Debug.Log("Downloading from: " + url);
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            // The body is written directly to filePath instead of being buffered in memory.
            request.downloadHandler = new DownloadHandlerFile(filePath);

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Download failed: " + url + "\nError: " + request.error);
                yield break;
            }
        }

        // Verificăm hash-ul fișierului descărcat
        if (ComputeFileHash(filePath) != expectedHash)
        {
            Debug.LogError("Hash mismatch, deleting: " + filePath);
            // The file is now missing locally, so the next CheckForUpdates run treats it as absent
            // and downloads it again.
            File.Delete(filePath);
            yield break;
        }

        Debug.Log("Download successful: " + filePath);
        yield return null;
    }

    #endregion
}
