using Cysharp.Threading.Tasks;
using System.Net.Http;
using System.Threading;

namespace Studio.Common.Client
{
    /// <summary>
    /// Abstraction providing a request-response API.
    /// This type converts abstract requests configured via <see cref="RequestOptions"/> into
    /// network requests and converts their responses into their specific type.
    /// </summary>
    public interface IAPIClient
    {
        /// <summary>
        /// Converts RequestOptions into a network request at url and returns the response converted
        /// to T.
        /// </summary>
        UniTask<APIResponse<T>> RequestAsync<T>(
            string url, HttpMethod method, RequestOptions options, IAPIClientConfiguration configuration,
            CancellationToken cancellationToken = default);
    }
}
