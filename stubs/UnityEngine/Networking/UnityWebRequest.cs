// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (engine core): sent over HttpClient on a worker, completed on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        UnityWebRequestAsyncOperation m_Op;
        CancellationTokenSource m_Cancel;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.uri = uri; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        /// <summary>
        /// These setters accept changes after SendWebRequest in this stub, unlike Unity, which
        /// throws InvalidOperationException once the request has been sent.
        /// </summary>
        public string url { get; set; }
        public Uri uri { get => Uri.TryCreate(url, UriKind.Absolute, out var u) ? u : null; set => url = value?.OriginalString; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        /// <summary>
        /// redirectLimit, chunkedTransfer and useHttpContinue are stored but never read in this
        /// stub, so redirects follow HttpClient's own handling; Unity stops following redirects at
        /// redirectLimit.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public bool isModifiable => m_Op == null;
        /// <summary>
        /// While the request is in flight, both progress values stay at 0 until isDone in this
        /// stub, unlike Unity, which reports partial progress as bytes move.
        /// </summary>
        public float downloadProgress => isDone ? 1f : m_Op == null ? -1f : 0f;
        public float uploadProgress => isDone ? 1f : m_Op == null ? -1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public ulong uploadedBytes => isDone ? (ulong)(uploadHandler?.data?.Length ?? 0) : 0;

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : "";
        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders;

        sealed class Outcome { public long Code; public byte[] Body; public string Error; public Result Result; public Dictionary<string, string> Headers; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var task = Task.Run(() => Run(m_Cancel.Token));
            Net.Track(() =>
            {
                if (!task.IsCompleted) return false;
                Finish(task.Result);
                return true;
            }, task);
            return m_Op;
        }

        async Task<Outcome> Run(CancellationToken ct)
        {
            try
            {
                var u = uri;
                if (u == null) return new Outcome { Error = "Cannot resolve destination host", Result = Result.ConnectionError };
                if (u.IsFile)
                {
                    // "file:///" + an absolute POSIX path (IVE_Loader.LoadAudio) has four slashes; Unity reads it as that path.
                    string local = url.StartsWith("file:////") ? url.Substring(7) : u.LocalPath;
                    if (!File.Exists(local)) return new Outcome { Error = "Cannot connect to destination host", Result = Result.ConnectionError };
                    return new Outcome { Code = 0, Body = File.ReadAllBytes(local), Result = Result.Success };
                }
                using var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), u);
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    var ct0 = GetRequestHeader("Content-Type");
                    var type = ct0 != "" ? ct0 : uploadHandler.contentType;
                    if (!string.IsNullOrEmpty(type)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                foreach (var h in m_Headers)
                    if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && !msg.Headers.TryAddWithoutValidation(h.Key, h.Value))
                        msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var resp = await s_Client.SendAsync(msg, ct);
                var body = await resp.Content.ReadAsByteArrayAsync(ct);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in resp.Headers) headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in resp.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
                int code = (int)resp.StatusCode;
                return new Outcome
                {
                    Code = code, Body = body, Headers = headers,
                    Result = code >= 400 ? Result.ProtocolError : Result.Success,
                    Error = code >= 400 ? $"HTTP/1.1 {code} {resp.ReasonPhrase}" : null
                };
            }
            catch (OperationCanceledException) when (m_Aborted) { return new Outcome { Error = "Request aborted", Result = Result.ConnectionError }; }
            catch (OperationCanceledException) { return new Outcome { Error = "Request timeout", Result = Result.ConnectionError }; }
            catch (HttpRequestException e) { return new Outcome { Error = e.InnerException?.Message ?? e.Message, Result = Result.ConnectionError }; }
            catch (Exception e) { return new Outcome { Error = e.Message, Result = Result.ConnectionError }; }
        }

        void Finish(Outcome o)
        {
            responseCode = o.Code;
            m_ResponseHeaders = o.Headers;
            error = o.Error;
            result = o.Result;
            if (o.Body != null && downloadHandler != null)
            {
                var err = downloadHandler.Receive(o.Body);
                if (err != null && result == Result.Success) { result = Result.DataProcessingError; error = err; }
            }
            isDone = true;
            m_Op.Complete();
        }

        bool m_Aborted;
        public void Abort() { m_Aborted = true; m_Cancel?.Cancel(); }
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        // ---- factories ----
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                var data = formData.data;
                r.uploadHandler = new UploadHandlerRaw(data.Length == 0 ? null : data) { contentType = formData.headers["Content-Type"] };
            }
            return r;
        }
        public static UnityWebRequest Post(Uri uri, WWWForm formData) => Post(uri.OriginalString, formData);
        public static UnityWebRequest Post(string uri, string postData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = "application/x-www-form-urlencoded" });
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm();
            foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
            return Post(uri, f);
        }
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "").Replace("%20", "+");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString((s ?? "").Replace("+", " "));
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress => 1f;
        public void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        public bool isDone { get; private set; }
        public string error { get; protected set; }
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => m_Data;
        protected virtual string GetText() => m_Data == null ? "" : System.Text.Encoding.UTF8.GetString(m_Data);
        // Takes the whole body; returns an error text if it cannot be used.
        internal string Receive(byte[] body) { m_Data = body; isDone = true; return Process(body); }
        protected virtual string Process(byte[] body) => null;
        public virtual void Dispose() { }
        protected static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler =>
            www?.downloadHandler as T ?? throw new InvalidOperationException("Invalid downloader type");
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerBuffer>(www).text;
    }
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_Url;
        readonly AudioType m_Type;
        public AudioClip audioClip { get; private set; }
        /// <summary>
        /// streamAudio and compressed are stored but never read in this stub; Unity uses them to
        /// decide how the clip is loaded.
        /// </summary>
        public bool streamAudio { get; set; }
        public bool compressed { get; set; }
        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Url = url; m_Type = audioType; }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.OriginalString, audioType) { }
        protected override string Process(byte[] body)
        {
            audioClip = AudioClip.FromBytes(Path.GetFileNameWithoutExtension(m_Url ?? ""), body, m_Type);
            return null;
        }
        public static AudioClip GetContent(UnityWebRequest www) => GetCheckedDownloader<DownloadHandlerAudioClip>(www).audioClip;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType) => GetAudioClip(uri.OriginalString, audioType);
    }
}
