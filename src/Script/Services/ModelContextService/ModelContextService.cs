/*
 * Summarizes the active model of the loaded file for analytics: whether it is a submodel, the
 * total collider and connectivity entries of its parts, its brick count and its step count. With
 * no loaded file it returns the default ModelContext. While the model is still loading, or if
 * counting throws, the four counts are reported as -1 but the submodel flag is still filled in.
 */
using JetBrains.Annotations;
using Studio.Application.Analytics.Context;
using Studio.DataModel.Contexts;
using UnityEngine;

namespace Script.Services.ModelContextService
{
    [UsedImplicitly]
    public class ModelContextService : IModelContextService
    {
        private readonly ILoadedFileService _loadedFileService;

        public ModelContextService(ILoadedFileService loadedFileService)
        {
            _loadedFileService = loadedFileService;
        }
        
        public ModelContext GetLoadedModelContext()
        {
            var loadedFile = _loadedFileService.LoadedFile;
            
            if (loadedFile == null)
            {
                return default;
            }
            
            var activeModel = loadedFile.ActiveModel;
            // The active model counts as a submodel whenever it is not the first entry of
            // SubModels.
            var isSubModel = activeModel != loadedFile.SubModels[0];
            
            if (!activeModel.IsFullyLoaded)
            {
                Debug.LogWarning("Model is still loading");
                
                // return default with submodel value
                return new ModelContext(isSubModel, -1, -1, -1, -1);
            }
            
            try
            {
                var colliderCount = 0;
                var connectivityCount = 0;
                
                foreach (var part in activeModel.RecursiveSubLDrawPartsList)
                {
                    var model = part.Model;
                    
                    // Null models and submodel references are skipped, and a null collider or
                    // connectivity list adds zero; two parts with 3 and 2 colliders give a
                    // colliderCount of 5.
                    if(model == null || model.isSubModel) continue;

                    colliderCount += model.ColliderList?.Count ?? 0;
                    connectivityCount += model.ConnectivityList?.Count ?? 0;
                }

                
                return new ModelContext(isSubModel, colliderCount, connectivityCount, activeModel.TotalBricks, activeModel.Steps.Count);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Failed to get the context of the loaded model:\n {e.Message}");
                return new ModelContext(isSubModel, -1, -1, -1, -1);
            }
        }
    }
}
