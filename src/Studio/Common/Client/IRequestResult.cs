/*
 * Read side of an HTTP response: status, reason phrase, length and media type, header lookup by
 * key or as key/value pairs, reading the body as a string or stream either asynchronously or
 * blocking, and EnsureSuccessStatusCode; disposing it releases the response.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Studio.Common.Client
{
    public interface IRequestResult : IDisposable
    {
        HttpStatusCode StatusCode { get; }
        string ReasonPhrase { get; }
        long ContentLength { get; }
        string ContentType { get; }

        bool TryGetHeader(string key, out string value);

        bool TryGetHeaderMultiple(string key, out IEnumerable<string> values);

        IEnumerable<KeyValuePair<string, string>> GetHeaders();

        UniTask<string> ReadContentAsStringAsync(CancellationToken cancellationToken = default);

        string ReadContentAsStringSync();

        UniTask<Stream> ReadContentAsStreamAsync(CancellationToken cancellationToken = default);

        Stream ReadContentAsStreamSync();

        void EnsureSuccessStatusCode();
    }
}
