/*
 * Looks up PartInfo from either an LDraw file name or a BL item number, and lists the BL item
 * numbers it knows.
 */
using System.Collections.Generic;

namespace Script.Services.Mapping {
    public interface IPartInfoMapper {
        IEnumerable<string> GetKnownBLItemNos();
        PartInfo GetFirstMappingInfoFromLDraw(string ldrawFileName);
        PartInfo GetFirstMappingInfoFromBLItemNo(string blItemNo);
    }
}
