/*
 * Finds parts whose stored file name maps to a different current LDraw name, then renames them in
 * place. ContainsOutdatedParts builds the old-to-new name dictionary by round-tripping each name
 * through the part info mapping (LDraw name to BLItemNo and back). ReplaceOutdatedParts applies
 * that dictionary across every step of every submodel, so the two are called in that order.
 */
using System.Collections.Generic;
using System.Linq;
using Studio.Application.Services;

namespace Script.Services.Mapping
{
    public class OutdatedLDrawPartsUpdateService : IOutdatedLDrawPartsUpdateService
    {
        private IPartInfoService _partInfoMapper;
        
        public OutdatedLDrawPartsUpdateService(IPartInfoService partInfoMapper)
        {
            _partInfoMapper = partInfoMapper;
        }

        public bool ContainsOutdatedParts(LDrawFile lDrawFile, out Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic)
        {
            outdatedPartNameToUpToDatePartNameDic = new Dictionary<string, string>();
            
            if (lDrawFile.SubModels.Count == 0)
                return false;

            foreach (var subModel in lDrawFile.SubModels)
            {
                foreach (var part in subModel.SubLDrawPartsList)
                {
                    if (!part.Model.IsBLItem)
                        continue;

                    var blItemNo = _partInfoMapper.GetFirstMappingInfoFromLDraw(part.Model.OriginalFilenameIfExist)?.BLItemNo;
                    if (blItemNo == null) continue;

                    // A name is outdated when the first LDraw entry for its BLItemNo differs from
                    // it: if A and B share a BLItemNo whose first mapping is B, A maps to B. A
                    // repeated name rewrites the same key.
                    var ldrawItemNo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(blItemNo).LDrawItemNo;

                    if (ldrawItemNo != part.Model.OriginalFilenameIfExist)
                        outdatedPartNameToUpToDatePartNameDic[part.Model.OriginalFilenameIfExist] = ldrawItemNo;
                }
            }

            return outdatedPartNameToUpToDatePartNameDic.Count != 0;
        }

        public void ReplaceOutdatedParts(LDrawFile lDrawFile, Dictionary<string, string> outdatedPartNameToUpToDatePartNameDic)
        {
            foreach (var subModel in lDrawFile.SubModels)
            {
                foreach (var step in subModel.Steps)
                {
                    foreach (var primitive in step.SubPrimitives.Where(x => x is LDrawPart))
                    {
                        var part = (LDrawPart) primitive;
                        if(!part.Model.IsBLItem || !outdatedPartNameToUpToDatePartNameDic.TryGetValue(part.Model.OriginalFilenameIfExist, out var upToDatePartName))
                            continue;
                        
                        // These parts keep their model and only have the stored original file name
                        // updated; other parts get a new PartName and their Model cleared.
                        if (part.Model.IsModifiedFlexibleOrAssemblyBrick)
                        {
                            part.Model.OriginalFilename = upToDatePartName;
                            continue;
                        }
                        
                        part.PartName = upToDatePartName;
                        part.Model = null;
                    }
                }
            }
        }
    }
}
