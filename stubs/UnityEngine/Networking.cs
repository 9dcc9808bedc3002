// Unity stand-in: UnityWebRequest and its download handlers over file:// and http(s):// URLs.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] _data;
        internal string _localPath;

        public string text => _data == null ? null : new TextAsset(_data).text;
        public bool isDone { get; internal set; }

        public void Dispose()
        {
            _data = null;
        }
    }


    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D _texture;

        /// <summary>
        /// This stub builds the texture once from the downloaded bytes, and the texture holds only
        /// the size read from a PNG header. Unity decodes PNG and JPG data into pixels.
        /// </summary>
        public Texture2D texture => _texture ??= _data == null ? null : Texture2D.FromImage(_data);
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    /// <summary>The bundle comes from AssetBundle.RootFolder by name when present there, else from the URL (a folder, or a zip).</summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle _bundle;

        public AssetBundle assetBundle
        {
            get
            {
                if (_bundle == null && _localPath != null)
                {
                    _bundle = AssetBundle.LoadFromFile(_localPath);
                }
                return _bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient s_http = new HttpClient();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private Task _task;
        private long _received;
        private long _expected = -1;
        private bool _bundleRequest;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => _task != null && _task.IsCompleted;

        /// <summary>True for a failed connection or file, and for an HTTP status of 400 or more.</summary>
        public bool isError => isDone && error != null;

        public float downloadProgress
        {
            get
            {
                if (isDone)
                {
                    return 1f;
                }
                return _expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref _received) / _expected) : 0f;
            }
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            // The hash and crc arguments are ignored in this stub. In Unity, a hash lets the
            // request use the asset bundle cache, and a nonzero crc is checked against the
            // downloaded bundle, so a mismatch makes the request fail.
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAssetBundle(), _bundleRequest = true };
        }

        public AsyncOperation Send()
        {
            if (_task == null)
            {
                _task = Task.Run(() => RunAsync(_cancel.Token));
            }
            return new AsyncOperation { _isDone = () => isDone, _progress = () => downloadProgress };
        }

        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                string bundleName = _bundleRequest ? Path.GetFileName(Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.LocalPath : url) : null;
                string local = _bundleRequest ? AssetBundle.FindInRoot(bundleName) : null;
                if (local == null && TryLocalPath(url, out string path))
                {
                    if (_bundleRequest && Directory.Exists(path))
                    {
                        local = path;
                    }
                    else if (File.Exists(path))
                    {
                        if (_bundleRequest)
                        {
                            local = path;
                        }
                        else
                        {
                            Complete(await File.ReadAllBytesAsync(path, token), null);
                            return;
                        }
                    }
                    else
                    {
                        responseCode = 404;
                        error = "Cannot read file: " + path;
                        return;
                    }
                }
                if (local != null)
                {
                    responseCode = 200;
                    Complete(null, local);
                    return;
                }
                await DownloadAsync(token);
            }
            catch (Exception e)
            {
                error = token.IsCancellationRequested ? "Request aborted" : e.Message;
            }
        }

        private static bool TryLocalPath(string url, out string path)
        {
            path = null;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                if (uri.IsFile)
                {
                    path = uri.LocalPath;
                    return true;
                }
                return false;
            }
            path = url;
            return true;
        }

        private async Task DownloadAsync(CancellationToken token)
        {
            using (HttpResponseMessage response = await s_http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
            {
                responseCode = (long)response.StatusCode;
                _expected = response.Content.Headers.ContentLength ?? -1;
                using (Stream body = await response.Content.ReadAsStreamAsync(token))
                using (var buffer = new MemoryStream())
                {
                    var chunk = new byte[81920];
                    int read;
                    while ((read = await body.ReadAsync(chunk, 0, chunk.Length, token)) > 0)
                    {
                        buffer.Write(chunk, 0, read);
                        Interlocked.Add(ref _received, read);
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                        return;
                    }
                    if (_bundleRequest)
                    {
                        string zip = Path.Combine(Application.temporaryCachePath, "downloads", Guid.NewGuid().ToString("N") + ".zip");
                        Directory.CreateDirectory(Path.GetDirectoryName(zip));
                        await File.WriteAllBytesAsync(zip, buffer.ToArray(), token);
                        Complete(null, AssetBundle.ExtractZip(zip));
                    }
                    else
                    {
                        Complete(buffer.ToArray(), null);
                    }
                }
            }
        }

        private void Complete(byte[] data, string localPath)
        {
            if (downloadHandler != null)
            {
                downloadHandler._data = data;
                downloadHandler._localPath = localPath;
                downloadHandler.isDone = true;
            }
            if (responseCode == 0)
            {
                responseCode = 200;
            }
        }

        public void Dispose()
        {
            _cancel.Cancel();
            downloadHandler?.Dispose();
        }
    }
}
