/*
 * Looks up part information across several numbering schemes: LDraw file names and item numbers,
 * BL item numbers, and studio ids. The LDraw lookups come as a first match or as a full list.
 */
using Studio.DataModel.Info;
using System.Collections.Generic;
using Ionic.Zip;

namespace Studio.Application.Services
{
    public interface IPartInfoService
    {
        IEnumerable<string> GetKnownBLItemNos();
        PartInfo GetFirstMappingInfoFromLDraw(string ldrawFileName);
        List<PartInfo> GetMappingInfoFromLDraw(string ldrawItemNo);
        PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo);
        PartInfo GetMappingInfoFromStudioItemNo(string studioId);
        void LoadNewPartsUpdates();
        string GetBLItemNoFromLDraw(string ldrawItemNo);
        /// <summary>
        /// Try pattern: it returns false when no color info exists for that BL item and color id.
        /// </summary>
        bool TryGetPartColorInfo(string blItemNo, int blColorId, out PartColorInfo partColorInfo);
    }
}
