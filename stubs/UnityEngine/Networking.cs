// Stand-in for the Unity engine's UnityEngine.Networking (not rebuilt): real GET requests with HttpClient.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Completes each GET synchronously inside SendWebRequest through one shared HttpClient, so the
    /// handler holds the body before the call returns; unlike Unity, which returns an async
    /// operation, this stub returns null.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient client = new HttpClient();
        private string url;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest { url = url, downloadHandler = new DownloadHandler() };
        }

        // Cererea se termină aici, pe loc
        public object SendWebRequest()
        {
            try
            {
                using (HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        return null;
                    }
                    downloadHandler.Receive(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                    result = Result.Success;
                }
            }
            catch (HttpRequestException e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            return null;
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        private byte[] data;

        public string text => Encoding.UTF8.GetString(data);

        internal virtual void Receive(byte[] body)
        {
            data = body;
        }
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        internal override void Receive(byte[] body)
        {
            File.WriteAllBytes(path, body);
        }
    }
}
