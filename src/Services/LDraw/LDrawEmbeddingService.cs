using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Utility;
using Script.Supports;
using System;
using System.Collections.Generic;

namespace Services.LDraw
{
    /// <summary>
    /// Collects the parts and sub-files that must be embedded when a model file is exported, and
    /// the names they should be given.
    /// </summary>
    public class LDrawEmbeddingService : ILDrawEmbeddingService
    {
        private readonly IPartInfoService _partInfoService;
        private readonly IAppearancePreferences _appearancePreferences;
        private readonly IModelLibrary _modelLibrary;
        private readonly ILDrawPathLibrary _pathLibrary;

        public LDrawEmbeddingService(IPartInfoService partInfoService, IAppearancePreferences appearancePreferences,
            IModelLibrary modelLibrary, ILDrawPathLibrary pathLibrary)
        {
            _partInfoService = partInfoService;
            _appearancePreferences = appearancePreferences;
            _modelLibrary = modelLibrary;
            _pathLibrary = pathLibrary;
        }

        /// <summary>
        /// Gets the File Name that will apply to a file after an embedding.
        /// ex. "3001.dat" to "{BLItemNo}.dat"
        /// </summary>
        /// <param name="model">Model to get the name for</param>
        /// <returns>New LDraw Name</returns>
        public string GetEmbeddingFileName(LDrawModel model)
        {
            string fileName = model.FileNameLower;
            if (!fileName.EndsWith(".dat"))
            {
                return fileName;
            }
            // Unmapped files use their own name minus ".dat" as the item number, e.g. "3001.dat"
            // gives "3001".
            string blItemNo = _partInfoService.GetFirstMappingInfoFromLDraw(fileName)?.BLItemNo;
            if (blItemNo == null)
            {
                if (model.IsBLItem && String.IsNullOrEmpty(model.CustomBLItemNo))
                {
                    return model.ModelName + ".dat";
                }
                // Drops the last four characters, ".dat".
                blItemNo = fileName[0..^4];
            }
            string ldrawNo = _partInfoService.GetFirstMappingInfoFromBLItemNo(blItemNo)?.LDrawItemNo;
            if (ldrawNo == null)
            {
                return fileName;
            }
            if (ldrawNo == fileName || CanBeRemovedInEmbeddingFile(model))
            {
                return blItemNo + ".dat";
            }
            // The mapped LDraw name differs and the file can't be dropped, so it is prefixed to
            // avoid clashing with the mapped part.
            return "rename_" + fileName;
        }

        /// <summary>
        /// Checks to see if the model belongs to another BL item, meaning it is completely unused in an embedded file.
        /// </summary>
        /// <param name="model">Model to check</param>
        /// <returns>True if it can be fully removed for the embedding.</returns>
        private bool CanBeRemovedInEmbeddingFile(LDrawModel model)
        {
            string fileName = model.FileNameLower;
            if (!fileName.EndsWith(".dat"))
            {
                return false;
            }
            string blItemNo = _partInfoService.GetFirstMappingInfoFromLDraw(fileName)?.BLItemNo;
            if (blItemNo == null)
            {
                blItemNo = fileName[0..^4];
            }
            string ldrawNo = _partInfoService.GetFirstMappingInfoFromBLItemNo(blItemNo)?.LDrawItemNo;
            // An unmapped item, or one that already maps back to this file, is never removed.
            if (ldrawNo == null || ldrawNo == fileName || model.Steps == null)
            {
                return false;
            }
            string embeddedPart = null;

            //Check to see if one of the file's LDraw parts mismatch
            foreach (LDrawStep step in model.Steps)
            {
                foreach (LDrawPrimitive primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawComment)
                    {
                        continue;
                    }
                    if (primitive is LDrawPart part)
                    {
                        if (!String.IsNullOrEmpty(embeddedPart))
                        {
                            //Part is directly used in model and can't be removed
                            return false;
                        }
                        embeddedPart = _partInfoService.GetFirstMappingInfoFromLDraw(part.PartName.ToLower())?.BLItemNo;
                        if (embeddedPart == null)
                        {
                            return false;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    // Any line, triangle or other geometry means the file has real content.
                    return false;
                }
            }
            return embeddedPart == blItemNo;
        }

        /// <summary>
        /// Gets a model of proper quality for the web. Will check if the model is savedAsSubModel and if not will get the model as if connectivity rendering is off.
        /// </summary>
        /// <param name="model">Model to get new rendering of</param>
        /// <returns>Proper model for web</returns>
        private LDrawModel GetModelForWeb(LDrawModel model)
        {
            if (model == null)
            {
                return null;
            }
            // High quality, a value of 3 or more, or a saved submodel is returned unchanged;
            // otherwise a "8/" low-resolution primitive is reloaded as a normal one.
            if (_appearancePreferences.RenderingQuality.Value >= 3 || model.IsSavedAsSubModel)
            {
                return model;
            }
            string fileName = model.ldrawModelName.ToLower();
            if (!fileName.EndsWith(".dat") || !fileName.StartsWith("8/"))
            {
                return model;
            }
            fileName = LDrawPathUtility.ExtractFileNameFromPath(fileName);
            return _modelLibrary.GetModelForFileNameReload(fileName, false);
        }

        private LDrawModel GetModelForPart(LDrawPart part)
        {
            LDrawModel model = part.Model;
            if (model != null)
            {
                model = GetModelForWeb(model);
                if (model != null)
                {
                    return model;
                }
            }
            model = _modelLibrary.GetModelForFileNameReload(part.PartName, false);
            // Falls back to the part's own model when the library has nothing.
            return model ?? part.Model;
        }

        /// <summary>
        /// Takes in a file from an embedding, and returns a copy of it with only the subparts and custom instruction files included.
        /// </summary>
        /// <param name="original">The file to find the parts in</param>
        /// <param name="nameMapping">A dictionary of all the pieces that should be renamed, with the keys being the original name, and the values being {BLItemNo}.dat</param>
        public LDrawFile CreateLDrawFileWithEmbeddedParts(LDrawFile original, out Dictionary<string, string> nameMapping)
        {
            HashSet<string> searchedFiles = new();
            HashSet<LDrawModel> completedModels = new();
            List<LDrawModel> modelsToSearch = new();
            nameMapping = new Dictionary<string, string>();

            // The search starts from the file's first submodel, the main model.
            modelsToSearch.Add(original.SubModels[0]);

            if (_appearancePreferences.RenderingQuality.Value < 2)
            {
                // Library mode is switched for the search so parts resolve to embeddable models,
                // and restored afterwards.
                _pathLibrary.LibraryMode = 2;
            }

            while (modelsToSearch.Count != 0)
            {
                LDrawModel model = modelsToSearch[0];
                // Breadth-first search over referenced files; searchedFiles keeps each part file
                // from being queued twice.
                modelsToSearch.RemoveAt(0);
                if (!string.IsNullOrEmpty(model.OriginalFilename))
                {
                    LDrawModel originalModel = _modelLibrary.GetModelForFileName(model.OriginalFilename, false);
                    // Models copied from another file pull in that original file too, and record
                    // its rename to the mapped item number.
                    if (!completedModels.Contains(originalModel) && !modelsToSearch.Contains(originalModel))
                    {
                        modelsToSearch.Add(originalModel);
                        // An unmapped original keeps its own name, and Add throws if
                        // the same FileName is already in the mapping.
                        string originalItemNo = _partInfoService.GetFirstMappingInfoFromLDraw(originalModel.FileName)?.BLItemNo;
                        nameMapping.Add(originalModel.FileName, originalItemNo != null ? originalItemNo + ".dat" : originalModel.FileName);
                    }
                }
                // A model can be queued more than once through its original file, so a finished
                // model is skipped here.
                if (completedModels.Contains(model))
                {
                    continue;
                }
                foreach (LDrawStep step in model.Steps)
                {
                    foreach (LDrawPrimitive primitive in step.SubPrimitives)
                    {
                        if (primitive is LDrawPart part)
                        {
                            string partFileName = part.PartName.ToLower();
                            if (partFileName.EndsWith(".dat"))
                            {
                                partFileName = LDrawPathUtility.ExtractFileNameFromPath(partFileName);
                            }
                            if (searchedFiles.Add(partFileName))
                            {
                                LDrawModel partModel = GetModelForPart(part);
                                if (partModel != null)
                                {
                                    modelsToSearch.Add(partModel);
                                }
                            }
                        }
                    }
                }
                completedModels.Add(model);
            }

            if (_appearancePreferences.RenderingQuality.Value < 2)
            {
                // Restored only when it was changed above.
                _pathLibrary.LibraryMode = _appearancePreferences.RenderingQuality.Value;
            }

            LDrawFile returnFile = new LDrawFile();
            // HashSet order, so submodel order in the result is not guaranteed, and the main model
            // can also be dropped if it passes the removal check.
            foreach (LDrawModel model in completedModels)
            {
                if (!CanBeRemovedInEmbeddingFile(model))
                {
                    returnFile.AddSubModel(model);
                }
            }
            return returnFile;
        }
    }
}
