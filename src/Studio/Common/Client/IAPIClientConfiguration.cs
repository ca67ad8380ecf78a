/*
 * Read-only settings for an API client: access token and API key values, base path, date format,
 * default headers, temp folder, timeout, proxy, user agent, client certificates and a server
 * certificate validation callback, plus PrepareAuthorizationAsync as an asynchronous hook for
 * authorization.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Studio.Common.Client
{
    public interface IAPIClientConfiguration
    {
        string AccessToken { get; }
        string ApiKey { get; }
        string ApiKeyPrefix { get; }
        string BasePath { get; }
        string DateTimeFormat { get; }
        IReadOnlyDictionary<string, string> DefaultHeaders { get; }
        string TempFolderPath { get; }
        int Timeout { get; }
        WebProxy Proxy { get; }
        string UserAgent { get; }
        X509CertificateCollection ClientCertificates { get; }
        RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; }

        UniTask PrepareAuthorizationAsync();
    }
}
