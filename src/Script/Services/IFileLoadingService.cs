/*
 * Opens models by path or from an LDrawFile, creates an empty model asynchronously and cancels a
 * load in progress.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface IFileLoadingService
    {
        void OpenModelByPath(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true);
        
        void OpenModelByLDrawFile(LDrawFile ldrawFile);
        
        UniTask CreateEmptyModel();
        
        void CancelFileLoading();
    }
}
