/*
 * Factory for IRequest objects with a shared default timeout and a host-rewriting map.
 */
using System.Net.Http;

namespace Studio.Common.Client
{
    public interface IRequestClient
    {
        int Timeout { get; set; }

        IRequest CreateRequest(HttpMethod method, string url);

        void AddHostResolver(string originalHost, string destinationHost);

        void RemoveHostResolver(string originalHost);
    }
}
