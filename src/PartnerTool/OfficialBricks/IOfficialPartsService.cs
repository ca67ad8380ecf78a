using System.Collections.Generic;

namespace PartnerTool.OfficialBricks
{
    /// <summary>
    /// Lists the official parts shipped in the LDraw library's official parts folder.
    /// </summary>
    public interface IOfficialPartsService
    {
        List<string> GetFolderPathList();
        List<string> GetPartsNameList();
        List<string> GetPartsPathList();
        string GetOfficialPartsManifestFile();
    }
}
