/*
 * Adjusts the placement of parts in loaded submodels according to the part revisions recorded for
 * the parts database version the file was saved with. The transform table is fetched once per
 * call. For every LDrawPart in every step of every submodel whose name has an entry in the table,
 * that matrix is multiplied onto the part's own matrix; other primitives are left untouched.
 */
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.Application.Services.DataManagement;
using Studio.DataModel.Info;

namespace Script.Services.Mapping
{
    public class ApplyPartRevisionInfoService : IApplyPartRevisionService
    {
        private readonly IStudioPartRevisionInfoService _studioPartRevisionInfoService;

        public ApplyPartRevisionInfoService(IStudioPartRevisionInfoService studioPartRevisionInfoService)
        {
            _studioPartRevisionInfoService = studioPartRevisionInfoService;
        }

        public void ApplyPartRevisionHistory(StudioFileInfo studioFileInfo, List<LDrawModel> subModels)
        {
            var transformDictionary =
                _studioPartRevisionInfoService.GetTransformDictionary(studioFileInfo.PartsDBVersion);

            // An empty table means no revision applies to this database version, so the submodels
            // are not walked at all.
            if (transformDictionary.Count <= 0)
                return;
            
            foreach (var lDrawSubModel in subModels)
            {
                foreach (var lDrawStep in lDrawSubModel.Steps)
                {
                    foreach (var lDrawPartReference in lDrawStep.SubPrimitives)
                    {
                        if(!(lDrawPartReference is LDrawPart lDrawPart))
                            continue;

                        if (transformDictionary.TryGetValue(lDrawPart.PartName, out var transform))
                        {
                            lDrawPart.TransformMatrix *= transform;
                        }
                    }
                }
            }
            
        }
    }
}
