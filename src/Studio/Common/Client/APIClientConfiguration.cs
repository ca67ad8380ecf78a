using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace Studio.Common.Client
{
    /// <summary>
    /// Settings asset shared by the API configurations: base path (the server, set per asset or at
    /// run time, never built in), token, headers, timeout in milliseconds and proxy.
    /// </summary>
    public class APIClientConfiguration : ScriptableObject, IWritableAPIClientConfiguration
    {
        /// <summary>
        /// ISO 8601 round-trip format, used for dates in query and path parameters.
        /// </summary>
        private const string k_Iso8601DateTimeFormat = "o";

        [Header("Client settings")]
        [SerializeField]
        private string _basePath = string.Empty;

        [SerializeField]
        private string _userAgent = string.Empty;

        [SerializeField]
        private int _timeout = 100000;

        [SerializeField]
        private string _dateTimeFormat = k_Iso8601DateTimeFormat;

        [SerializeField]
        private string _tempFolderPath = string.Empty;

        private readonly Dictionary<string, string> _defaultHeaders = new Dictionary<string, string>();

        public string AccessToken { get; protected set; }

        public string ApiKey { get; private set; }

        public string ApiKeyPrefix { get; private set; }

        public string BasePath => _basePath;

        public string DateTimeFormat => _dateTimeFormat;

        public IReadOnlyDictionary<string, string> DefaultHeaders => _defaultHeaders;

        public string TempFolderPath => _tempFolderPath;

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int Timeout => _timeout;

        public WebProxy Proxy { get; private set; }

        public string UserAgent => _userAgent;

        public X509CertificateCollection ClientCertificates { get; private set; }

        public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; private set; }

        public APIClientConfiguration()
        {
        }

        /// <summary>
        /// Nothing to prepare for a fixed token; configurations that wait for a token override it.
        /// </summary>
        public virtual UniTask PrepareAuthorizationAsync()
        {
            return UniTask.CompletedTask;
        }

        public virtual void SetAccessToken(string accessToken)
        {
            AccessToken = accessToken;
        }

        public void SetApiKey(string apiKey)
        {
            ApiKey = apiKey;
        }

        public void SetApiKeyPrefix(string apiKeyPrefix)
        {
            ApiKeyPrefix = apiKeyPrefix;
        }

        /// <summary>
        /// A trailing slash is dropped, because the sub-paths start with one.
        /// </summary>
        public void SetBasePath(string basePath)
        {
            _basePath = basePath?.TrimEnd('/') ?? string.Empty;
        }

        public void SetDateTimeFormat(string dateTimeFormat)
        {
            _dateTimeFormat = string.IsNullOrEmpty(dateTimeFormat) ? k_Iso8601DateTimeFormat : dateTimeFormat;
        }

        public bool AddDefaultHeader(string key, string value)
        {
            return _defaultHeaders.TryAdd(key, value);
        }

        public void SetTempFolderPath(string tempFolderPath)
        {
            _tempFolderPath = tempFolderPath;
        }

        public void SetTimeout(int timeout)
        {
            _timeout = timeout;
        }

        public void SetProxy(WebProxy proxy)
        {
            Proxy = proxy;
        }

        public void SetUserAgent(string userAgent)
        {
            _userAgent = userAgent;
        }

        public void SetClientCertificates(X509CertificateCollection clientCertificates)
        {
            ClientCertificates = clientCertificates;
        }

        public void SetRemoteCertificateValidationCallback(RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            RemoteCertificateValidationCallback = remoteCertificateValidationCallback;
        }
    }
}
