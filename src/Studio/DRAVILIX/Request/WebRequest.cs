using System;
using System.Linq;
using System.IO;
using System.Net;
using UnityEngine;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;
using Studio.NorveVik;
using Studio.NorveVik.Json;

namespace Studio.DRAVILIX.Request
{
    /// <summary>
    /// Wraps one HttpRequestMessage sent through a RequestClient. Each send method waits for a free
    /// slot on the client and calls CallCompleted once the response is handled, so one instance is
    /// meant to be sent once and then disposed.
    /// </summary>
    public class WebRequest : IDisposable
    {
        private const string k_ContentSetExceptionMsg = "Content already set.";
        private const string k_ConnectionHeaderKey = "Connection";
        private const string k_ConnectionKeepAliveValue = "keep-alive";
        private const string k_ConnectionCloseValue = "close";
        private const int k_FileDownloadBufferSize = 8192;
        private const int k_ReadsPerProgressReport = 500;
        private const string k_TempPathSubfolder = "/TempFiles/";
        
        /// <summary>
        /// Not readonly because OverrideTemporaryCachePath replaces it. The trailing slash matters,
        /// since temp file names are appended by plain concatenation.
        /// </summary>
        private static string s_TempPath = UnityEngine.Application.temporaryCachePath + k_TempPathSubfolder;
        private static readonly MediaTypeHeaderValue s_JsonContentTypeHeader = new MediaTypeHeaderValue("application/json");
        private static readonly MediaTypeHeaderValue s_FormUrlEncodedContentTypeHeader = new MediaTypeHeaderValue("application/x-www-form-urlencoded") { CharSet = Encoding.UTF8.WebName };
        private readonly RequestClient _client;
        private HttpRequestMessage _request;

        /// <summary>
        /// Creates the default temp folder once per app domain, before any download can write into
        /// it.
        /// </summary>
        static WebRequest()
        {
            if (!Directory.Exists(s_TempPath))
                Directory.CreateDirectory(s_TempPath);
        }

        /// <summary>
        /// Returns null when the content type is not exactly application/json (a charset suffix is
        /// fine, as only MediaType is compared) or when the body is malformed JSON. Callers treat
        /// null as a parse failure.
        /// </summary>
        private static async UniTask<T> ParseJsonResponse<T>(HttpResponseMessage response) where T : class
        {
            if (response.Content?.Headers.ContentType?.MediaType == "application/json")
            {
                using var sr = new StreamReader(await response.Content.ReadAsStreamAsync());
                using var jsonTextReader = new JsonTextReader(sr);
                var serializer = JsonSerializer.CreateDefault();
                try
                {
                    // A literal JSON null also deserializes to null, so it is reported the same as
                    // a parse failure.
                    return  serializer.Deserialize<T>(jsonTextReader);
                }
                catch (JsonReaderException)
                {
                    // The HTTP response had invalid JSON
                    return null;
                }
            }
            Debug.Log("HTTP Response was invalid and cannot be deserialized.");
            return null;
        }

        /// <summary>
        /// Affects every later download in the process, including ones created before the call.
        /// Existing files in the old folder are left where they are.
        /// </summary>
        public static void OverrideTemporaryCachePath(string path)
        {
            s_TempPath = path + k_TempPathSubfolder;
            if (!Directory.Exists(s_TempPath))
                Directory.CreateDirectory(s_TempPath);
        }

        public static WebRequest GetRequest(Uri uri, RequestClient client = null) => CreateRequest(HttpMethod.Get, uri, client);

        public static WebRequest PostRequest(Uri uri, RequestClient client = null) => CreateRequest(HttpMethod.Post, uri, client);

        public static WebRequest PutRequest(Uri uri, RequestClient client = null) => CreateRequest(HttpMethod.Put, uri, client);

        public static WebRequest DeleteRequest(Uri uri, RequestClient client = null) => CreateRequest(HttpMethod.Delete, uri, client);
        
        public static WebRequest GetRequest(string uri, RequestClient client = null) => CreateRequest(HttpMethod.Get, uri, client);

        public static WebRequest PostRequest(string uri, RequestClient client = null) => CreateRequest(HttpMethod.Post, uri, client);

        public static WebRequest PutRequest(string uri, RequestClient client = null) => CreateRequest(HttpMethod.Put, uri, client);

        public static WebRequest DeleteRequest(string uri, RequestClient client = null) => CreateRequest(HttpMethod.Delete, uri, client);

        private static WebRequest CreateRequest(HttpMethod method, Uri uri, RequestClient client = null) => new WebRequest(method, uri, client);

        private static WebRequest CreateRequest(HttpMethod method, string uri, RequestClient client = null) => new WebRequest(method, uri, client);

        public HttpRequestHeaders Headers => _request.Headers;
        public Uri RequestUri => _request.RequestUri;
        /// <summary>
        /// Can be set only once. A second assignment throws even if the value is null, which keeps
        /// the SetContent helpers from silently replacing a body.
        /// </summary>
        public HttpContent Content
        {
            get => _request.Content;
            set
            {
                if (_request.Content != null)
                    throw new InvalidOperationException(k_ContentSetExceptionMsg);
                _request.Content = value;
            }
        }

        public int TimeoutInSeconds
        {
            // Falls back to the client's timeout when none is set per request. The whole timeout is
            // read back in seconds, so a 90 second timeout reads back as 90.
            get => (int?) _request.GetTimeout()?.TotalSeconds ?? _client.TimeoutSeconds;
            set => _request.SetTimeout(TimeSpan.FromSeconds(value));
        }

        public bool KeepAlive
        {
            // True only when keep-alive is the first Connection token. An absent header reads as
            // false.
            get => _request.Headers.Connection.FirstOrDefault() == k_ConnectionKeepAliveValue;
            set
            {
                // Remove before Add, because Add appends a second value to an existing Connection
                // header instead of replacing it.
                if (_request.Headers.Contains(k_ConnectionHeaderKey))
                    _request.Headers.Remove(k_ConnectionHeaderKey);
                _request.Headers.Add(k_ConnectionHeaderKey, value ? k_ConnectionKeepAliveValue : k_ConnectionCloseValue);
            }
        }

        public WebRequest(HttpMethod method, Uri uri, RequestClient client = null)
        {
            _request = new HttpRequestMessage(method, uri);
            // With no client given, every request shares the default client, and with it its rate
            // limit.
            _client = client ?? RequestClient.DefaultClient;
        }

        public WebRequest(HttpMethod method, string uri, RequestClient client = null)
        {
            _request = new HttpRequestMessage(method, uri);
            _client = client ?? RequestClient.DefaultClient;
        }

        /// <summary>
        /// Serializes the provided object into a string of text in a json format, and assigns that string to the <see cref="Content"/> field.<br />
        /// The HTTP Content type will be set to json.
        /// </summary>
        /// <param name="objToSerialize">The object to serialize into a json string</param>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Content"/> is not null</exception>
        public void SetContentFromObjectAsJson(object objToSerialize)
        {
            if (_request.Content != null)
                throw new InvalidOperationException(k_ContentSetExceptionMsg);

            var json = JsonHelper.Serialize(objToSerialize);
            _request.Content = new StringContent(json);
            _request.Content.Headers.ContentType = s_JsonContentTypeHeader;
        }

        /// <summary>
        /// Assigns the text of the string into the <see cref="Content"/> field.<br />
        /// The HTTP Content type will be set to json.<br />
        /// This is basically the short-hand form of calling <see cref="WebRequest.Content"/> and then setting the appropriate media type header.
        /// </summary>
        /// <param name="jsonString">The string to store</param>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Content"/> is not null</exception>
        public void SetContentFromStringAsJson(string jsonString)
        {
            if (_request.Content != null)
                throw new InvalidOperationException(k_ContentSetExceptionMsg);
                
            _request.Content = new StringContent(jsonString);
            _request.Content.Headers.ContentType = s_JsonContentTypeHeader;
        }

        /// <summary>
        /// Assigns the text of the string into the <see cref="Content"/> field.<br />
        /// The HTTP Content type w/ charset will be set to 'x-www-form-urlencoded'.<br />
        /// This is basically the short-hand form of calling <see cref="WebRequest.Content"/> and then setting the appropriate media type header and charset.
        /// </summary>
        /// <param name="content">The text to store as form-url-encoded type content</param>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Content"/> is not null</exception>
        public void SetContentFormUrlEncodedFromString(string content)
        {
            if (_request.Content != null)
                throw new InvalidOperationException(k_ContentSetExceptionMsg);
            _request.Content = new StringContent(content);
            _request.Content.Headers.ContentType = s_FormUrlEncodedContentTypeHeader;
        }

        /// <summary>
        /// Sends the HTTP request to the remote specified at <see cref="WebRequest.RequestUri"/>.
        /// </summary>
        /// <returns>Async operation that can wait until the request is sent</returns>
        public async UniTask<WebResponse> SendRequestAsync()
        {
            // The slot is taken before switching threads. CallCompleted runs even if the send
            // throws.
            await _client.WaitUntilNextFreeSpotAsync();
            HttpResponseMessage response;
            try
            {
                // Sending and reading run on the thread pool. The result goes back to the main thread
                // so callers can touch Unity objects.
                await UniTask.SwitchToThreadPool();
                response = await _client.SendRequestAsync(_request, HttpCompletionOption.ResponseContentRead);
            }
            finally
            {
                _client.CallCompleted();
            }

            await UniTask.SwitchToMainThread();
            
            return new WebResponse(response.IsSuccessStatusCode, response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Sends the HTTP request to the remote specified at <see cref="WebRequest.RequestUri"/>, which is expected to
        /// return a response that is a file. This method handles reading the file stream of the response into a file.
        /// </summary>
        /// <param name="outputPath">The output path to save the response file data to</param>
        /// <param name="progress">Reports receiving file data as a ratio of bytes read to the total size</param>
        /// <returns>Async operation that can wait until the response is received W/ file data read and saved.</returns>
        public async UniTask<WebResponse> SendRequestForFileAsync(string outputPath, IProgress<float> progress = null)
        {
            // For a bare file name GetDirectoryName returns an empty string, and Directory.Exists
            // is false for that.
            string directory = Path.GetDirectoryName(outputPath) ?? string.Empty;
            if (directory.Length > 0 && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            await _client.WaitUntilNextFreeSpotAsync();
            HttpResponseMessage response;
            try
            {
                await UniTask.SwitchToThreadPool();
                // ResponseHeadersRead lets the body stream into the file instead of being held in
                // memory.
                response = await _client.SendRequestAsync(_request, HttpCompletionOption.ResponseHeadersRead);
                // A missing Content-Length becomes 0, which turns off progress reporting.
                var contentLength = response.Content.Headers.ContentLength ?? 0;
                var bufferSize = k_FileDownloadBufferSize;
                // Only the unique name from GetTempFileName is used. The zero-byte file it creates in
                // the system temp folder stays behind.
                var tempPath = s_TempPath + Path.GetFileName(Path.GetTempFileName());
                await using var readStream = await response.Content.ReadAsStreamAsync();
                // Written to a temp path first, so outputPath only appears once the download is
                // complete.
                await using var writeStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true);
                {
                    long totalBytesRead = 0;
                    long totalReads = 0;
                    var buffer = new byte[bufferSize];
                    var moreToRead = true;

                    do
                    {
                        var readBytes = await readStream.ReadAsync(buffer, 0, buffer.Length);
                        if (readBytes == 0)
                            moreToRead = false;
                        else
                        {
                            await writeStream.WriteAsync(buffer, 0, readBytes);

                            totalBytesRead += readBytes;
                            totalReads++;
                            // Reports every 500 reads, at most about 4 MB apart with 8192-byte reads.
                            // A 1 MB body usually never reaches a report, and no final 1.0 is sent.
                            if (totalReads % k_ReadsPerProgressReport == 0 && progress != null && contentLength > 0)
                                progress.Report((float) totalBytesRead / contentLength);
                        }
                    } while (moreToRead);

                    // Both streams must be closed before File.Move, or the temp file is still locked.
                    writeStream.Close();
                    readStream.Close();
                    
                    // Only a success status replaces the file at outputPath: the old file is deleted so
                    // File.Move does not fail on an existing target. An error body stays in the temp file,
                    // which is deleted, and the old file is kept.
                    if (response.IsSuccessStatusCode)
                    {
                        if (File.Exists(outputPath))
                            File.Delete(outputPath);
                        File.Move(tempPath, outputPath);
                    }
                    else
                        File.Delete(tempPath);
                }
            }
            finally
            {
                _client.CallCompleted();
            }
                
            await UniTask.SwitchToMainThread();
            return new WebResponse(response.IsSuccessStatusCode, response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Sends the HTTP request to the remote specified at <see cref="WebRequest.RequestUri"/>, which is expected to
        /// return a string response.
        /// </summary>
        /// <returns>Async operation that can wait until the response is received and its decoded into a string</returns>
        public async UniTask<WebResponse<string>> SendRequestForStringAsync()
        {
            await _client.WaitUntilNextFreeSpotAsync();
            HttpResponseMessage response;
            string responseData;
            try
            {
                await UniTask.SwitchToThreadPool();
                response = await _client.SendRequestAsync(_request, HttpCompletionOption.ResponseHeadersRead);
                responseData = await response.Content.ReadAsStringAsync();
            }
            finally
            {
                _client.CallCompleted();
            }

            await UniTask.SwitchToMainThread();
            
            return new WebResponse<string>(responseData, response.IsSuccessStatusCode, response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Sends the HTTP request to the remote specified at <see cref="WebRequest.RequestUri"/>, which is expected to
        /// return a response that is a json formatted string. The data is automatically decoded into a C# class with the specified type.
        /// </summary>
        /// <typeparam name="T">The type of data to decode this expected json data into</typeparam>
        /// <returns>Async operation that can wait until the response is received and the expected type instance is resolved</returns>
        public async UniTask<WebResponse<T>> SendRequestForJsonAsync<T>() where T : class
        {
            await _client.WaitUntilNextFreeSpotAsync();
            bool hadSuccessCode;
            int statusCode;
            string msg;
            T responseData;
            try
            {
                await UniTask.SwitchToThreadPool();
                // Sets Accept here, so calling this twice on the same instance adds the header twice.
                _request.Headers.Add("Accept", "application/json");
                var response = await _client.SendRequestAsync(_request, HttpCompletionOption.ResponseHeadersRead);
                hadSuccessCode = response.IsSuccessStatusCode;
                statusCode = (int) response.StatusCode;
                msg = response.ReasonPhrase;

                responseData = await ParseJsonResponse<T>(response);
            }
            finally
            {
                _client.CallCompleted();
            }
            
            // A non-JSON error response is turned into FailureToParse, and the real HTTP status is
            // lost.
            if (responseData == null)
            {
                hadSuccessCode = false;
                statusCode = (int) WebResponseCode.FailureToParse;
                msg = "Failed to parse json.";
            }

            await UniTask.SwitchToMainThread();
            
            return new WebResponse<T>(responseData, hadSuccessCode, statusCode, msg);
        }

        public void Dispose()
        {
            try
            {
                _request?.Dispose();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _request = null;
            }
        }
    }

    /// <summary>
    /// Negative values are used so they never collide with real HTTP status codes.
    /// </summary>
    public enum WebResponseCode
    {
        FailureToParse = -10
    }
    
    /// <summary>
    /// Plain status result. StatusCode holds either an HTTP code or a WebResponseCode value.
    /// </summary>
    public readonly struct WebResponse
    {
        public string ResponseMessage { get; }
        public int StatusCode { get; }
        public bool HadSuccessCode { get; }
        
        public WebResponse(bool hadSuccessCode, int statusCode, string responseMsg)
        {
            HadSuccessCode = hadSuccessCode;
            StatusCode = statusCode;
            ResponseMessage = responseMsg;
        }

        public WebResponse(bool hadSuccessCode, HttpStatusCode statusCode, string responseMsg)
            : this(hadSuccessCode, (int) statusCode, responseMsg) { }
    }
    
    /// <summary>
    /// Result that carries the data. Data is null whenever parsing failed.
    /// </summary>
    public readonly struct WebResponse<T> where T : class
    {
        public string ResponseMessage { get; }
        public int StatusCode { get; }
        public T Data { get; }
        public bool HadSuccessCode { get; }

        public WebResponse(T data, bool hadSuccessCode, int statusCode, string responseMsg)
        {
            HadSuccessCode = hadSuccessCode;
            Data = data;
            StatusCode = statusCode;
            ResponseMessage = responseMsg;
        }
        public WebResponse(T data, bool hadSuccessCode, WebResponseCode statusCode, string responseMsg)
            : this(data, hadSuccessCode, (int) statusCode, responseMsg) { }
        public WebResponse(T data, bool hadSuccessCode, HttpStatusCode statusCode, string responseMsg)
            : this(data, hadSuccessCode, (int) statusCode, responseMsg) { }
    }
}
