/*
 * Declares an async lookup that returns a key string for a part id.
 */
using Cysharp.Threading.Tasks;

namespace Studio.NorveVik
{
    public interface IPartKeyRetriever
    {
        UniTask<string> GetKeyForId(string partId);
    }
}
