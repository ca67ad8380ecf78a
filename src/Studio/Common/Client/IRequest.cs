/*
 * Contract for one configurable HTTP request: URL, method, an int timeout, headers and a body in
 * string, stream or multipart form, sent asynchronously or blocking; disposing it releases the
 * request.
 */
using Cysharp.Threading.Tasks;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace Studio.Common.Client
{
    public interface IRequest : IDisposable
    {
        string Url { get; set; }
        HttpMethod Method { get; set; }
        int Timeout { get; set; }

        void AddHeader(string key, string value);
        void SetBody(string content, string contentType);
        void SetBody(Stream content, string contentType);
        void SetBody(MultipartFormDataContent content);

        UniTask<IRequestResult> SendAsync(CancellationToken cancellationToken = default);

        IRequestResult SendSync(CancellationToken cancellationToken = default);
    }
}
