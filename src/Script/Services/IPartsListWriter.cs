/*
 * Writes a parts list to a path asynchronously; the target model is optional.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface IPartsListWriter
    {
        UniTask WriteAsync(string newFilePath, LDrawModel targetModel = null);
    }
}
