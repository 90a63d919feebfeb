// Engine stand-in: WWW and WWWForm doing real HTTP (System.Net.Http), and Caching keeping bundles by URL and version on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        static readonly List<Task> inFlight = new List<Task>();

        // A request started in frame N is done in frame N+1: the early frame hook waits for every one in flight.
        static WWW()
        {
            Engine.EarlyFrameHooks.Add(WaitForAll);
            Engine.ResetHooks.Add(WaitForAll);
        }

        static void WaitForAll()
        {
            Task[] tasks;
            lock (inFlight) { tasks = inFlight.ToArray(); inFlight.Clear(); }
            try { Task.WaitAll(tasks); } catch (AggregateException) { }
        }

        readonly Task task;
        byte[] bytes_;
        string error_;
        AssetBundle assetBundle_;
        bool bundleLoaded;

        public string url { get; private set; }

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form) : this(url, form, null) { }

        WWW(string url, WWWForm form, Action<byte[]> onSuccess)
        {
            this.url = url;
            HttpRequestMessage request;
            try { request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url); }
            catch (Exception) { error_ = "<url> malformed"; task = Task.CompletedTask; return; }
            if (form != null)
            {
                request.Content = new ByteArrayContent(form.data);
                foreach (var header in form.headers) request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            task = Send(request, onSuccess);
            lock (inFlight) inFlight.Add(task);
        }

        WWW(string url, byte[] cached) { this.url = url; bytes_ = cached; task = Task.CompletedTask; }

        async Task Send(HttpRequestMessage request, Action<byte[]> onSuccess)
        {
            try
            {
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode) { bytes_ = body; onSuccess?.Invoke(body); }
                    else { error_ = (int)response.StatusCode + " " + response.ReasonPhrase; bytes_ = body; }
                }
            }
            catch (TaskCanceledException) { error_ = "Request timeout"; }
            catch (HttpRequestException) { error_ = "Cannot connect to destination host"; }
            catch (Exception e) { error_ = e.Message; }
            finally { request.Dispose(); }
        }

        public bool isDone { get { return task.IsCompleted; } }
        public string error { get { return isDone ? error_ : null; } }
        public byte[] bytes { get { return isDone && bytes_ != null ? bytes_ : new byte[0]; } }

        /// <summary>The body as UTF-8, without a byte order mark.</summary>
        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        /// <summary>The body read as a stand-in bundle (see BundleLoader.cs); null when it is none.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || !string.IsNullOrEmpty(error_)) return null;
                if (!bundleLoaded) { bundleLoaded = true; assetBundle_ = BundleLoader.Load(bytes_, url); }
                return assetBundle_;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex != null && !tex.LoadImage(bytes)) Debug.LogError("WWW: the data at " + url + " is no image");
        }

        /// <summary>
        /// Does nothing, so a request in flight keeps running, while Unity's Dispose aborts it and
        /// frees its data.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s, Encoding.UTF8); }

        /// <summary>Answers from the cache when this URL and version were downloaded before, without a request.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string path = Caching.PathFor(url, version);
            if (File.Exists(path)) return new WWW(url, File.ReadAllBytes(path));
            return new WWW(url, null, body =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, body);
            });
        }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }

        internal static string Folder { get { return Path.Combine(Application.persistentDataPath, "Cache"); } }

        internal static string PathFor(string url, int version)
        {
            string key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();
            return Path.Combine(Folder, key + "_" + version);
        }

        public static bool CleanCache()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            // Always reports success, even while loaded bundles came from the cache; Unity's
            // CleanCache returns false when cached content is in use.
            return true;
        }
    }

    /// <summary>Form fields encoded as Unity does: url-encoded when only text fields, multipart when binary data was added.</summary>
    public sealed class WWWForm
    {
        readonly List<(string name, string value)> fields = new List<(string, string)>();
        readonly List<(string name, byte[] data, string fileName, string mimeType)> files = new List<(string, byte[], string, string)>();
        readonly string boundary = Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add((fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            files.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                if (files.Count == 0)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.name) + "=" + HttpUtility.UrlEncode(f.value))));
                var body = new MemoryStream();
                Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
                foreach (var f in fields)
                    write("--" + boundary + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\""
                        + f.name + "\"\r\n\r\n" + f.value + "\r\n");
                foreach (var f in files)
                {
                    write("--" + boundary + "\r\nContent-Type: " + f.mimeType + "\r\nContent-disposition: form-data; name=\""
                        + f.name + "\"; filename=\"" + f.fileName + "\"\r\n\r\n");
                    body.Write(f.data, 0, f.data.Length);
                    write("\r\n");
                }
                write("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
