/*
 * Extends the read-only client configuration with a setter for each of its properties, so one
 * object can be filled in and then handed out as IAPIClientConfiguration.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Studio.Common.Client
{
    public interface IWritableAPIClientConfiguration : IAPIClientConfiguration
    {
        void SetAccessToken(string accessToken);
        void SetApiKey(string apiKey);
        void SetApiKeyPrefix(string apiKeyPrefix);
        void SetBasePath(string basePath);
        void SetDateTimeFormat(string dateTimeFormat);
        /// <summary>
        /// Unlike the other setters it returns a bool, reporting the outcome of adding the header.
        /// </summary>
        bool AddDefaultHeader(string key, string value);
        void SetTempFolderPath(string tempFolderPath);
        void SetTimeout(int timeout);
        void SetProxy(WebProxy proxy);
        void SetUserAgent(string userAgent);
        void SetClientCertificates(X509CertificateCollection clientCertificates);
        void SetRemoteCertificateValidationCallback(RemoteCertificateValidationCallback remoteCertificateValidationCallback);
    }
}
