// Stand-in for UnityEngine.Networking's UnityWebRequest, UnityWebRequestAssetBundle and their
// download handlers: real HTTP through System.Net.Http, completed on a frame after the response.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        private static readonly HttpClient Client = new HttpClient();

        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }

        public UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        /// <summary>Starts the request at once. The operation completes on a frame once the
        /// response is in; while it is pending, each frame waits up to one frame time for it, as a
        /// player's frames take real time.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            var cached = downloadHandler.CachedData();
            if (cached != null)
            {
                EngineHost.NextFrame(() => Finish(op, () => downloadHandler.Receive(cached, false)));
                return op;
            }
            var task = Fetch(url);
            void Poll()
            {
                if (!task.IsCompleted) ((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(EngineHost.FrameTime));
                if (task.IsCompleted) Finish(op, () => Received(task));
                else EngineHost.NextFrame(Poll);
            }
            EngineHost.NextFrame(Poll);
            return op;
        }

        public void Dispose() { }

        private static async Task<(HttpResponseMessage response, byte[] body)> Fetch(string uri)
        {
            var response = await Client.GetAsync(uri).ConfigureAwait(false);
            return (response, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        }

        private string Received(Task<(HttpResponseMessage response, byte[] body)> task)
        {
            if (task.IsFaulted)
            {
                isNetworkError = true;
                return task.Exception.GetBaseException().Message;
            }
            var (response, body) = task.Result;
            responseCode = (long)response.StatusCode;
            if (isHttpError)
            {
                downloadHandler.m_Data = body;
                return $"HTTP/{response.Version} {responseCode} {response.ReasonPhrase}";
            }
            return downloadHandler.Receive(body, true);
        }

        private void Finish(UnityWebRequestAsyncOperation op, Func<string> receive)
        {
            try { error = receive(); }
            catch (Exception e) { error = e.Message; }
            isDone = true;
            op.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        internal byte[] m_Data;

        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);

        /// <summary>The content when it can be had without a request (a cached copy), else null.</summary>
        internal virtual byte[] CachedData() => null;

        /// <summary>Takes the content in; returns an error message or null.</summary>
        internal virtual string Receive(byte[] data, bool downloaded)
        {
            m_Data = data;
            return null;
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>A cached copy of this version is loaded without a request; a download is stored
        /// in the cache under the version.</summary>
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
            => new UnityWebRequest(uri, new DownloadHandlerAssetBundle(uri, new Hash128(0, 0, 0, version)));
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string m_CacheName;
        private readonly Hash128 m_Version;
        private AssetBundle m_Bundle;

        internal DownloadHandlerAssetBundle(string uri, Hash128 version)
        {
            m_CacheName = Path.GetFileName(new Uri(uri).AbsolutePath);
            m_Version = version;
        }

        internal override byte[] CachedData()
        {
            var file = Caching.CachedFile(m_CacheName, m_Version);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        internal override string Receive(byte[] data, bool downloaded)
        {
            m_Bundle = AssetBundle.Read(data);
            if (downloaded) Caching.Store(m_CacheName, m_Version, data);
            return null;
        }

        public static AssetBundle GetContent(UnityWebRequest www) => ((DownloadHandlerAssetBundle)www.downloadHandler).m_Bundle;
    }
}
