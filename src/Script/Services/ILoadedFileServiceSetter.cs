/*
 * Write side of the loaded-file state: set it, clear it and mark it dirty.
 */
namespace Script.Services
{
    public interface ILoadedFileServiceSetter
    {
        void SetLoadedFile(LDrawFile loadedFile);
        
        void ClearLoadedFile();
        
        void SetLoadedFileDirty(bool isDirty);
    }
}
