using System.Collections.Generic;

namespace PartnerTool.RedData
{
    /// <summary>
    /// Resolves the red data folders under the LDraw home directory and lists their part files.
    /// </summary>
    public interface IRedDataPartsService
    {
        List<string> GetRedDataFolderPathList();
        string GetRedDataRootFolder();
        List<string> GetRedDataPartsNameList();
        List<string> GetRedDataPartsPathList();
    }
}
