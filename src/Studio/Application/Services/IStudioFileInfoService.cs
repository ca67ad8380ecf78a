/*
 * Loads StudioFileInfo from a file asynchronously, and converts it to and from its string form.
 */
using Studio.DataModel.Info;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services
{
    /// <summary>
    /// ParseFileInfo and WriteFileInfoToString are the two directions of that string form.
    /// </summary>
    public interface IStudioFileInfoService
    {
        UniTask<StudioFileInfo> LoadFileInfo(string ioFilePath);
        StudioFileInfo ParseFileInfo(string infoStr);
        string WriteFileInfoToString(StudioFileInfo studioFileInfo);
    }
}
