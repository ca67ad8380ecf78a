// Stand-in for the game engine (UnityEngine.Networking): web requests done for real through
// HttpClient (http/https) or the file system (file://). A request runs in the background after
// SendWebRequest; its operation is done when the response has been read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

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
            DataProcessingError = 4,
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan,
        };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private CancellationTokenSource _cancel;
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _isDone;
        private long _expectedBytes = -1;
        private long _receivedBytes;
        private bool _disposed;
        private volatile bool _aborted;

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
        }

        public UnityWebRequest(string url)
            : this()
        {
            this.url = url;
        }

        public UnityWebRequest(Uri uri)
            : this(uri?.AbsoluteUri)
        {
        }

        public UnityWebRequest(string url, string method)
            : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(Uri uri, string method)
            : this(uri?.AbsoluteUri, method)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri?.AbsoluteUri, method, downloadHandler, uploadHandler)
        {
        }

        public string url { get; set; }

        public Uri uri
        {
            get { return string.IsNullOrEmpty(url) ? null : new Uri(url); }
            set { url = value?.AbsoluteUri; }
        }

        public string method { get; set; }

        // Seconds; 0 means no time-out.
        public int timeout { get; set; }

        /// <summary>
        /// Not read in this stub. Redirects are followed by the shared HttpClient handler under
        /// that handler's own limit, whereas Unity stops after this many redirects and reports an
        /// error.
        /// </summary>
        public int redirectLimit { get; set; } = 32;

        /// <summary>
        /// Not read in this stub, unlike Unity, where this setting decides whether the Expect:
        /// 100-continue header is sent.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;

        public bool chunkedTransfer { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        /// <summary>
        /// Never consulted in this stub. HTTPS certificates go through HttpClient's default
        /// validation, whereas Unity calls ValidateCertificate on a handler set here.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }

        public bool isDone => _isDone;

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public bool isNetworkError => result == Result.ConnectionError;

        public bool isHttpError => result == Result.ProtocolError;

        public bool isModifiable => _operation == null;

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref _receivedBytes);

        /// <summary>
        /// Gives the body length only once the request is done and 0 before that, unlike Unity,
        /// which counts bytes as they are sent.
        /// </summary>
        public ulong uploadedBytes => isDone && uploadHandler != null && uploadHandler.data != null ? (ulong)uploadHandler.data.Length : 0UL;

        public float downloadProgress
        {
            get
            {
                if (_operation == null)
                {
                    return -1f;
                }
                if (_isDone)
                {
                    return 1f;
                }
                var expected = Interlocked.Read(ref _expectedBytes);
                return expected > 0 ? Math.Min(1f, Interlocked.Read(ref _receivedBytes) / (float)expected) : 0f;
            }
        }

        /// <summary>
        /// Jumps from 0 to 1 with no values in between, unlike Unity, which reports the fraction of
        /// the body sent so far.
        /// </summary>
        public float uploadProgress => _operation == null ? -1f : (_isDone ? 1f : 0f);

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Get(Uri uri)
        {
            return Get(uri?.AbsoluteUri);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        public static UnityWebRequest Delete(Uri uri)
        {
            return Delete(uri?.AbsoluteUri);
        }

        public static UnityWebRequest Head(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbHEAD);
        }

        public static UnityWebRequest Head(Uri uri)
        {
            return Head(uri?.AbsoluteUri);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? string.Empty));
        }

        public static UnityWebRequest Put(Uri uri, byte[] bodyData)
        {
            return Put(uri?.AbsoluteUri, bodyData);
        }

        public static UnityWebRequest Put(Uri uri, string bodyData)
        {
            return Put(uri?.AbsoluteUri, bodyData);
        }

        // A string body is sent as form data, as the engine does.
        public static UnityWebRequest Post(string uri, string postData)
        {
            return Post(uri, postData, "application/x-www-form-urlencoded");
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var upload = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData));
            upload.contentType = contentType;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(Uri uri, string postData)
        {
            return Post(uri?.AbsoluteUri, postData);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                var data = formData.data;
                request.uploadHandler = new UploadHandlerRaw(data.Length == 0 ? null : data);
                foreach (var header in formData.headers)
                {
                    request.SetRequestHeader(header.Key, header.Value);
                }
                request.uploadHandler.contentType = formData.headers.TryGetValue("Content-Type", out var ct) ? ct : "application/x-www-form-urlencoded";
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            if (formFields != null)
            {
                foreach (var kv in formFields)
                {
                    form.AddField(kv.Key, kv.Value);
                }
            }
            return Post(uri, form);
        }

        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            // The string is sent exactly as given, whereas Unity URL-encodes the form string
            // before sending it.
            return Post(uri, form, "application/x-www-form-urlencoded");
        }

        public static string EscapeURL(string s)
        {
            return EscapeURL(s, Encoding.UTF8);
        }

        /// <summary>
        /// The encoding argument is ignored here and WebUtility.UrlEncode always works in UTF-8,
        /// whereas Unity escapes with the encoding passed in.
        /// </summary>
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            return WebUtility.UrlEncode(s);
        }

        public static string UnEscapeURL(string s)
        {
            return UnEscapeURL(s, Encoding.UTF8);
        }

        /// <summary>
        /// The encoding argument is ignored here and WebUtility.UrlDecode always decodes as UTF-8,
        /// whereas Unity unescapes with the encoding passed in.
        /// </summary>
        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null)
            {
                return null;
            }
            if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0)
            {
                return s;
            }
            return WebUtility.UrlDecode(s);
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            }
            if (value == null)
            {
                throw new ArgumentException("Cannot set a Request header with a null value");
            }
            if (!isModifiable)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            }
            _requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            return _requestHeaders.TryGetValue(name, out var v) ? v : null;
        }

        public string GetResponseHeader(string name)
        {
            if (_responseHeaders == null || name == null)
            {
                return null;
            }
            return _responseHeaders.TryGetValue(name, out var v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return _responseHeaders == null ? null : new Dictionary<string, string>(_responseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(UnityWebRequest));
            }
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin a request more than once");
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            _cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var token = _cancel.Token;
            Task.Run(() => RunAsync(token));
            return _operation;
        }

        [Obsolete("Use SendWebRequest.")]
        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        public void Abort()
        {
            if (_operation != null && !_isDone)
            {
                _aborted = true;
                _cancel?.Cancel();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            Abort();
            if (disposeDownloadHandlerOnDispose)
            {
                downloadHandler?.Dispose();
            }
            if (disposeUploadHandlerOnDispose)
            {
                uploadHandler?.Dispose();
            }
            if (disposeCertificateHandlerOnDispose)
            {
                certificateHandler?.Dispose();
            }
        }

        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    Finish(Result.ConnectionError, "Cannot connect to destination host", 0);
                    return;
                }
                Uri target;
                if (!Uri.TryCreate(url, UriKind.Absolute, out target))
                {
                    // A path without a scheme is a local file, as the engine treats it.
                    target = new Uri(Path.GetFullPath(url));
                }
                if (target.IsFile)
                {
                    RunFile(target);
                    return;
                }
                using (var request = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), target))
                {
                    var body = uploadHandler?.data;
                    if (body != null)
                    {
                        request.Content = new ByteArrayContent(body);
                        if (!string.IsNullOrEmpty(uploadHandler.contentType))
                        {
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                        }
                    }
                    foreach (var header in _requestHeaders)
                    {
                        if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            if (request.Content == null)
                            {
                                request.Content = new ByteArrayContent(new byte[0]);
                            }
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (var response = await s_client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
                    {
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers)
                        {
                            headers[h.Key] = string.Join(", ", h.Value);
                        }
                        foreach (var h in response.Content.Headers)
                        {
                            headers[h.Key] = string.Join(", ", h.Value);
                        }
                        _responseHeaders = headers;
                        var code = (long)response.StatusCode;
                        if (response.Content.Headers.ContentLength.HasValue)
                        {
                            Interlocked.Exchange(ref _expectedBytes, response.Content.Headers.ContentLength.Value);
                        }
                        downloadHandler?.Begin(_expectedBytes, headers.TryGetValue("Content-Type", out var ct) ? ct : null);
                        using (var stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
                        {
                            var buffer = new byte[64 * 1024];
                            int read;
                            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                            {
                                downloadHandler?.Receive(buffer, read);
                                Interlocked.Add(ref _receivedBytes, read);
                            }
                        }
                        var processError = downloadHandler?.Complete();
                        if (code >= 400)
                        {
                            Finish(Result.ProtocolError, "HTTP/1.1 " + code + " " + response.ReasonPhrase, code);
                        }
                        else if (processError != null)
                        {
                            Finish(Result.DataProcessingError, processError, code);
                        }
                        else
                        {
                            Finish(Result.Success, null, code);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, _aborted ? "Request aborted" : "Request timeout", 0);
            }
            catch (HttpRequestException e)
            {
                var message = e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound
                    ? "Cannot resolve destination host"
                    : "Cannot connect to destination host";
                Finish(Result.ConnectionError, message, 0);
            }
            catch (Exception e)
            {
                Finish(Result.ConnectionError, e.Message, 0);
            }
        }

        private void RunFile(Uri target)
        {
            var path = target.LocalPath;
            var verb = (method ?? kHttpVerbGET).ToUpperInvariant();
            if (verb == kHttpVerbPUT || verb == kHttpVerbPOST)
            {
                File.WriteAllBytes(path, uploadHandler?.data ?? new byte[0]);
                Finish(Result.Success, null, 0);
                return;
            }
            if (!File.Exists(path))
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host", 0);
                return;
            }
            var bytes = File.ReadAllBytes(path);
            Interlocked.Exchange(ref _expectedBytes, bytes.Length);
            _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Content-Length", bytes.Length.ToString() } };
            if (verb != kHttpVerbHEAD && downloadHandler != null)
            {
                downloadHandler.Begin(bytes.Length, null);
                downloadHandler.Receive(bytes, bytes.Length);
                Interlocked.Add(ref _receivedBytes, bytes.Length);
                var processError = downloadHandler.Complete();
                if (processError != null)
                {
                    Finish(Result.DataProcessingError, processError, 0);
                    return;
                }
            }
            Finish(Result.Success, null, 0);
        }

        private void Finish(Result outcome, string message, long code)
        {
            responseCode = code;
            error = message;
            result = outcome;
            _isDone = true;
            _operation?.MarkDone();
        }
    }

    public class CertificateHandler : IDisposable
    {
        protected internal virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
