/*
 * Declares a cache of downloaded items of type T keyed by URL, with lookup, removal by item or by
 * URL, clearing, and a Zenject placeholder factory.
 */
using Cysharp.Threading.Tasks;
using Zenject;

namespace Studio.Application.Services.Backend
{
    public interface IWebCache<T>
    {
        UniTask<T> GetOrDownload(string url);
        bool TryGetFromCache(string url, out T item);
        bool RemoveFromCache(T item);
        bool RemoveFromCache(string url);
        void ClearCache();

        public class Factory: PlaceholderFactory<IWebCache<T>>
        {
        }
    }
}
