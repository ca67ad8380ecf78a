/*
 * Applies part revision history from StudioFileInfo to a list of submodels.
 */
using System.Collections.Generic;
using Studio.DataModel.Info;

namespace Script.Services.Mapping
{
    public interface IApplyPartRevisionService
    {
        void ApplyPartRevisionHistory(StudioFileInfo studioFileInfo, List<LDrawModel> subModels);
    }
}
