// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest over System.Net.Http.HttpClient. The request
// runs on a worker Task; isDone flips when it has finished (response code, headers, body and error are set first),
// and the operation's `completed` event is raised on the main thread by the frame loop. Unity's error strings and
// result codes are kept: HTTP statuses of 400 and above are protocol errors, failures to connect are connection errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient s_Client = CreateClient();

        private string m_Url;
        private string m_Method = kHttpVerbGET;
        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_ResponseHeaders;
        private UnityWebRequestAsyncOperation m_Operation;
        private CancellationTokenSource m_Cancel;
        private volatile bool m_Done;
        private long m_ResponseCode;
        private string m_Error;
        private Result m_Result = Result.InProgress;
        private bool m_Disposed;

        public UnityWebRequest()
        {
            disposeDownloadHandlerOnDispose = true;
            disposeUploadHandlerOnDispose = true;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri) : this()
        {
            this.uri = uri;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        // ---- factories ----

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>Sends the string as an URL-encoded form body (application/x-www-form-urlencoded).</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
            {
                byte[] data = Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData));
                request.uploadHandler = new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" };
            }
            return request;
        }

        /// <summary>A multipart/form-data POST of the sections, with a random boundary.</summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            byte[] boundary = GenerateBoundary();
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            byte[] body = SerializeFormSections(multipartFormSections, boundary);
            request.uploadHandler = new UploadHandlerRaw(body)
            {
                contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary)
            };
            return request;
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        private static byte[] GenerateBoundary()
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            System.Random rng = new System.Random();
            byte[] b = new byte[40];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)chars[rng.Next(chars.Length)];
            return b;
        }

        private static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
        {
            string b = Encoding.UTF8.GetString(boundary);
            MemoryStream ms = new MemoryStream();
            foreach (IMultipartFormSection section in multipartFormSections ?? new List<IMultipartFormSection>())
            {
                if (section == null) continue;
                StringBuilder head = new StringBuilder();
                head.Append("--").Append(b).Append("\r\n");
                head.Append("Content-Disposition: form-data");
                if (!string.IsNullOrEmpty(section.sectionName)) head.Append("; name=\"").Append(section.sectionName).Append('"');
                if (!string.IsNullOrEmpty(section.fileName)) head.Append("; filename=\"").Append(section.fileName).Append('"');
                head.Append("\r\n");
                if (!string.IsNullOrEmpty(section.contentType)) head.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                head.Append("\r\n");
                byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
                ms.Write(headBytes, 0, headBytes.Length);
                byte[] data = section.sectionData ?? new byte[0];
                ms.Write(data, 0, data.Length);
                ms.Write(new byte[] { 13, 10 }, 0, 2);
            }
            byte[] tail = Encoding.UTF8.GetBytes("--" + b + "--\r\n");
            ms.Write(tail, 0, tail.Length);
            return ms.ToArray();
        }

        // ---- request settings ----

        public string url
        {
            get { return m_Url; }
            set
            {
                CheckNotSent();
                string u = value;
                if (!string.IsNullOrEmpty(u) && u.IndexOf("://", StringComparison.Ordinal) < 0) u = "http://" + u;
                m_Url = u;
            }
        }

        public Uri uri
        {
            get { return string.IsNullOrEmpty(m_Url) ? null : new Uri(m_Url); }
            set { url = value == null ? null : value.AbsoluteUri; }
        }

        public string method
        {
            get { return m_Method; }
            set
            {
                CheckNotSent();
                m_Method = string.IsNullOrEmpty(value) ? kHttpVerbGET : value.ToUpperInvariant();
            }
        }

        /// <summary>In seconds; 0 means no time limit.</summary>
        public int timeout { get; set; }

        /// <summary>
        /// Once the request has been sent, Unity throws InvalidOperationException when this is set,
        /// but this stub has no such check. SendWebRequest has already copied the body and content
        /// type, so a handler set afterwards does not change the request in flight. It only affects
        /// which handler Dispose releases.
        /// </summary>
        public UploadHandler uploadHandler { get; set; }

        /// <summary>
        /// Unity throws InvalidOperationException when this is set after sending, but this stub
        /// allows it. SendWebRequest captured the handler present at that moment, so Finish fills
        /// and marks done that earlier handler. A handler set later never receives the body, and
        /// Dispose then releases the new one instead of the one that was filled.
        /// </summary>
        public DownloadHandler downloadHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; }

        public bool disposeUploadHandlerOnDispose { get; set; }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            CheckNotSent();
            m_RequestHeaders[name] = value;
        }

        // ---- results ----

        public bool isDone { get { return m_Done; } }

        public Result result { get { return m_Result; } }

        public bool isNetworkError { get { return m_Result == Result.ConnectionError || m_Result == Result.DataProcessingError; } }

        public bool isHttpError { get { return m_Result == Result.ProtocolError; } }

        public long responseCode { get { return m_ResponseCode; } }

        /// <summary>Null while in progress and on success.</summary>
        public string error { get { return m_Error; } }

        public string GetResponseHeader(string name)
        {
            if (m_ResponseHeaders == null || name == null) return null;
            string v;
            return m_ResponseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            if (m_ResponseHeaders == null) return null;
            return new Dictionary<string, string>(m_ResponseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        // ---- sending ----

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new ObjectDisposedException("UnityWebRequest");
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            MainThreadDispatcher.EnsureRunner();
            m_Operation = new UnityWebRequestAsyncOperation(this);
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));

            string requestUrl = m_Url;
            string requestMethod = m_Method;
            Dictionary<string, string> headers = new Dictionary<string, string>(m_RequestHeaders, StringComparer.OrdinalIgnoreCase);
            UploadHandler upload = uploadHandler;
            byte[] body = upload != null ? upload.data : null;
            string contentType = upload != null ? upload.contentType : null;
            DownloadHandler download = downloadHandler;
            CancellationToken token = m_Cancel.Token;

            Task.Run(() => RunAsync(requestUrl, requestMethod, headers, body, contentType, download, token));
            return m_Operation;
        }

        private async Task RunAsync(string requestUrl, string requestMethod, Dictionary<string, string> headers, byte[] body,
            string contentType, DownloadHandler download, CancellationToken token)
        {
            try
            {
                if (string.IsNullOrEmpty(requestUrl))
                {
                    Finish(0, null, null, Result.ConnectionError, "Cannot resolve destination host", download);
                    return;
                }
                Uri target;
                if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out target))
                {
                    Finish(0, null, null, Result.ConnectionError, "Cannot resolve destination host", download);
                    return;
                }
                if (target.IsFile)
                {
                    if (File.Exists(target.LocalPath))
                        Finish(200, new Dictionary<string, string>(), File.ReadAllBytes(target.LocalPath), Result.Success, null, download);
                    else
                        Finish(0, null, null, Result.ConnectionError, "Cannot connect to destination host", download);
                    return;
                }

                using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(requestMethod), target))
                {
                    if (body != null)
                    {
                        ByteArrayContent content = new ByteArrayContent(body);
                        string ct;
                        if (headers.TryGetValue("Content-Type", out ct)) headers.Remove("Content-Type");
                        else ct = contentType;
                        if (!string.IsNullOrEmpty(ct)) content.Headers.TryAddWithoutValidation("Content-Type", ct);
                        message.Content = content;
                    }
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                            message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }

                    using (HttpResponseMessage response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
                        int code = (int)response.StatusCode;
                        if (code >= 400)
                        {
                            string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? "" : " " + response.ReasonPhrase;
                            Finish(code, responseHeaders, data, Result.ProtocolError, "HTTP/1.1 " + code + reason, download);
                        }
                        else
                        {
                            Finish(code, responseHeaders, data, Result.Success, null, download);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(0, null, null, Result.ConnectionError, m_Aborted ? "Request aborted" : "Request timeout", download);
            }
            catch (HttpRequestException e)
            {
                string msg = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host"
                    : "Cannot connect to destination host";
                Finish(0, null, null, Result.ConnectionError, msg, download);
            }
            catch (Exception e)
            {
                Finish(0, null, null, Result.ConnectionError, e.Message, download);
            }
        }

        private volatile bool m_Aborted;

        private void Finish(long code, Dictionary<string, string> responseHeaders, byte[] data, Result result, string error, DownloadHandler download)
        {
            m_ResponseCode = code;
            m_ResponseHeaders = responseHeaders;
            if (data != null)
            {
                if (download != null)
                {
                    try
                    {
                        download.ReceiveContent(data, GetCharset(responseHeaders));
                    }
                    catch (Exception e)
                    {
                        result = Result.DataProcessingError;
                        error = e.Message;
                    }
                }
            }
            if (download != null) download.MarkDone();
            m_Error = error;
            m_Result = result;
            m_Done = true;
            m_Operation.MarkDone();
        }

        private static Encoding GetCharset(Dictionary<string, string> headers)
        {
            string ct;
            if (headers == null || !headers.TryGetValue("Content-Type", out ct)) return Encoding.UTF8;
            MediaTypeHeaderValue parsed;
            if (MediaTypeHeaderValue.TryParse(ct, out parsed) && !string.IsNullOrEmpty(parsed.CharSet))
            {
                try { return Encoding.GetEncoding(parsed.CharSet.Trim('"')); }
                catch (ArgumentException) { }
            }
            return Encoding.UTF8;
        }

        public void Abort()
        {
            if (m_Cancel == null || m_Done) return;
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            m_Disposed = true;
            if (m_Cancel != null && !m_Done) { m_Aborted = true; m_Cancel.Cancel(); }
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        private void CheckNotSent()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request cannot be changed.");
        }

        private static HttpClient CreateClient()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.AllowAutoRedirect = true;
            handler.MaxAutomaticRedirections = 32;
            HttpClient client = new HttpClient(handler);
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            return client;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }
    }
}
