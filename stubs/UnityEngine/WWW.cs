// Stand-in for Unity's engine: WWW and WWWForm over HttpClient (honours HTTP_PROXY) and file:// (not the engine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<(string name, string value)> fields = new List<(string, string)>();
        internal readonly List<(string name, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? ""));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
            => files.Add((fieldName, contents, fileName ?? "file.dat", mimeType));

        internal HttpContent ToContent()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields.ConvertAll(f => new KeyValuePair<string, string>(f.name, f.value)));
            // Quoted names and file names, an unquoted boundary: the form the engine sends.
            string boundary = "----UnityWWWForm" + Guid.NewGuid().ToString("N");
            var content = new MultipartFormDataContent(boundary);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
            HttpContent Part(HttpContent part, string name, string fileName)
            {
                part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + name + "\"", FileName = fileName == null ? null : "\"" + fileName + "\"" };
                return part;
            }
            foreach (var f in fields) content.Add(Part(new StringContent(f.value), f.name, null));
            foreach (var f in files)
            {
                var part = new ByteArrayContent(f.data ?? new byte[0]);
                part.Headers.ContentType = new MediaTypeHeaderValue(f.mimeType ?? "application/octet-stream");
                content.Add(Part(part, f.name, f.fileName));
            }
            return content;
        }
    }

    // Runs in the background from construction; isDone flips when the answer (or the failure) is complete.
    public class WWW : IDisposable
    {
        static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        volatile float fraction;
        byte[] data;
        string failure;
        AssetBundle bundle;
        bool bundleMade;

        public string url { get; }
        public bool isDone => done;
        public float progress => done ? 1f : fraction;
        public string error => done ? failure : null;
        public byte[] bytes => done && data != null ? data : new byte[0];
        public string text
        {
            get
            {
                var b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!done || failure != null) return null;
                if (!bundleMade) { bundleMade = true; bundle = AssetBundle.FromBytes(data); }
                return bundle;
            }
        }

        public WWW(string url) : this(url, (HttpContent)null, false) { }
        public WWW(string url, WWWForm form) : this(url, form?.ToContent(), true) { }

        WWW(string url, HttpContent content, bool post)
        {
            this.url = url;
            Task.Run(() => Run(content, post));
        }

        async Task Run(HttpContent content, bool post)
        {
            try
            {
                if (url == null) throw new ArgumentNullException(nameof(url));
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = url.Substring(7);
                    if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
                    data = await File.ReadAllBytesAsync(path, cancel.Token);
                    return;
                }
                var request = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, new Uri(url)) { Content = content };
                using var response = await Client().SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                long total = response.Content.Headers.ContentLength ?? -1;
                using var body = await response.Content.ReadAsStreamAsync(cancel.Token);
                var buffer = new MemoryStream();
                var chunk = new byte[81920];
                int n;
                while ((n = await body.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                {
                    buffer.Write(chunk, 0, n);
                    if (total > 0) fraction = Math.Min(0.99f, (float)buffer.Length / total);
                }
                data = buffer.ToArray();
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                failure = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + url : e.GetBaseException().Message;
                if (string.IsNullOrEmpty(failure)) failure = e.GetType().Name;
            }
            finally { done = true; }
        }

        // One client per proxy setting, read from the environment at each request.
        static HttpClient Client()
        {
            string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY") ?? Environment.GetEnvironmentVariable("http_proxy") ?? "";
            lock (clients)
            {
                if (!clients.TryGetValue(proxy, out var client))
                {
                    var handler = new HttpClientHandler();
                    if (proxy != "") handler.Proxy = new WebProxy(proxy.Contains("://") ? proxy : "http://" + proxy);
                    // Each request fails with a timeout message after 100 seconds, while Unity's
                    // WWW sets no timeout of its own.
                    clients[proxy] = client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(100) };
                }
                return client;
            }
        }

        public void Dispose() => cancel.Cancel();
    }
}
