/*
 * Runs the updater end to end through Host.Main against a local HttpListener that serves the
 * temporary server folder, with a second temporary folder as the persistent data path. Each test
 * writes files and a version.json manifest into the server folder, runs the update, and then
 * checks the captured console text and the files under ARK_FINAL. Dispose stops the listener and
 * deletes both folders after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

public class GameUpdaterTests : IDisposable
{
    private readonly string server = Directory.CreateTempSubdirectory().FullName;
    private readonly string data = Directory.CreateTempSubdirectory().FullName;
    private readonly string game;
    private readonly string url;
    private readonly HttpListener listener = new HttpListener();

    // Serverul de actualizări: un HttpListener pe 127.0.0.1 care servește folderul server
    public GameUpdaterTests()
    {
        game = Path.Combine(data, "ARK_FINAL");
        // Binding port 0 makes the system choose a free port. The probe then releases that port so
        // the HttpListener can claim it under the same URL.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context = await listener.GetContextAsync();
            // AbsolutePath begins with "/", so appending it to the server folder maps a request
            // for /Data/level1.bin to that file inside the folder.
            string path = server + context.Request.Url.AbsolutePath;
            if (File.Exists(path))
            {
                context.Response.Close(File.ReadAllBytes(path), false);
            }
            else
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }
    }

    public void Dispose()
    {
        listener.Stop();
        Directory.Delete(server, true);
        Directory.Delete(data, true);
    }

    private string Put(string path, string content)
    {
        string file = Path.Combine(server, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, content);
        // Returns the lowercase hex SHA-256 of the bytes as stored on disk. Manifest entries need
        // this value to match what the updater hashes locally.
        return Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(file)));
    }

    private void PutManifest(Dictionary<string, string> files)
    {
        Put("version.json", JsonConvert.SerializeObject(files));
    }

    // Rulează actualizarea prin gazdă și întoarce ce a scris în consolă
    private string Run()
    {
        StringWriter log = new StringWriter();
        // Output and error share one writer, so the returned string holds Debug.Log and
        // Debug.LogError lines alike.
        Console.SetOut(log);
        Console.SetError(log);
        // The url ends with "/", so Host builds url + "version.json" for the manifest, and file
        // URLs take the form url + "gone.txt", as asserted below.
        Host.Main(new[] { url, data });
        return log.ToString();
    }

    [Fact]
    public void DownloadsMissingAndChangedFiles()
    {
        PutManifest(new Dictionary<string, string>
        {
            ["readme.txt"] = Put("readme.txt", "hello"),
            ["Data\\level1.bin"] = Put("Data/level1.bin", "level one"),
        });
        Run();
        Assert.Equal("hello", File.ReadAllText(Path.Combine(game, "readme.txt")));
        Assert.Equal("level one", File.ReadAllText(Path.Combine(game, "Data", "level1.bin")));
        // On the second run every local hash matches the manifest, so nothing is counted for
        // download.
        Assert.Contains("Game is already up to date!", Run());
        File.WriteAllText(Path.Combine(game, "readme.txt"), "changed by hand");
        // The hand edit changes only the readme.txt hash, so exactly one file is fetched again.
        Assert.Contains("Updating 1 files...", Run());
        Assert.Equal("hello", File.ReadAllText(Path.Combine(game, "readme.txt")));
    }

    [Fact]
    public void ReportsFailuresAndSkipsFilesOutsideTheGameFolder()
    {
        // No manifest exists yet, so the request for version.json gets a 404.
        Assert.Contains("Failed to fetch update info", Run());
        PutManifest(new Dictionary<string, string>
        {
            ["gone.txt"] = "0",
            ["../outside.txt"] = Put("outside.txt", "outside"),
            ["kept.txt"] = Put("kept.txt", "kept"),
        });
        string log = Run();
        Assert.Contains("Download failed: " + url + "gone.txt", log);
        Assert.Contains("Skipping file outside game folder: ../outside.txt", log);
        Assert.Equal("kept", File.ReadAllText(Path.Combine(game, "kept.txt")));
        // The data folder holds only ARK_FINAL, which shows that "../outside.txt" was never
        // written beside it.
        Assert.Equal(new[] { game }, Directory.GetFileSystemEntries(data));
    }
}
