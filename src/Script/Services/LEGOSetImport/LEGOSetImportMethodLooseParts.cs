/*
 * Imports a set's parts as individual bricks placed in the viewport. It first swaps in replacement
 * parts while keeping the original colour and quantity, and moves parts with no LDraw number to
 * the list of parts that were not imported. The remaining parts are sorted, model flattening is
 * requested for all of them, and each part then waits until its model is loaded before its bricks
 * are added. Bricks are laid out in a grid of roughly square columns. Cancellation, checked
 * between parts, removes every brick already added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Services.LDraw;
using Studio.Application;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Presentation.Services;
using UnityEngine;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImportMethodLooseParts : ILEGOSetImportMethodLooseParts
    {
        /// <summary>
        /// Gap in model units between consecutive bricks in a column and between columns.
        /// </summary>
        private const int k_PartSpacing = 10;
        
        private readonly BelleMexWrapper                    _belleMexWrapper;
        private readonly IBrickMetaInfoService              _brickMetaInfoManager;
        private readonly ViewportsManager                   _viewportsManager;
        private readonly IAsyncLDrawModelFlatteningService  _flatteningService;
        
        public string DisplayName => "As parts";

        public LEGOSetImportMethodLooseParts(BelleMexWrapper belleMexWrapper, IBrickMetaInfoService brickMetaInfoManager, ViewportsManager viewportsManager, IAsyncLDrawModelFlatteningService flatteningService)
        {
            _belleMexWrapper        = belleMexWrapper       ;
            _brickMetaInfoManager   = brickMetaInfoManager  ;
            _viewportsManager       = viewportsManager      ;
            _flatteningService      = flatteningService     ;
        }
        
        /// <summary>
        /// This method accepts every set.
        /// </summary>
        public UniTask<bool> CanImportSetAsync    (LEGOSetInfo setNumber)                                => UniTask.FromResult(true);

        public async UniTask<List<LEGOSetPartInfo>> ImportSetAsync(LEGOSetInfo info, IReadOnlyList<LEGOSetPartInfo> parts, Dictionary<string, LEGOSetPartInfo> replacementDict, System.Threading.CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate = null)
        {
            var notImportedParts = new System.Collections.Generic.List<LEGOSetPartInfo>();
            var partsToImport = new System.Collections.Generic.List<LEGOSetPartInfo>();

            foreach (var p in parts)
            {
                var newPart = p;
                var replaceFlag = false;
                // A replacement supplies the item numbers and description, while the colour and
                // quantity still come from the set's own entry.
                if (replacementDict != null &&
                    replacementDict.TryGetValue(p.BLItemNumber, out var replacementPart))
                {
                    replaceFlag = true;
                    newPart = new LEGOSetPartInfo
                    {
                        BLItemNumber     = replacementPart.BLItemNumber,
                        LDrawItemNumber  = replacementPart.LDrawItemNumber,
                        LDrawColorID     = p.LDrawColorID,
                        PartDescription  = replacementPart.PartDescription,
                        Quantity         = p.Quantity
                    };
                }

                // Parts with no LDraw number after replacement are returned to the caller. The
                // error is logged only when the part had no replacement entry.
                if (string.IsNullOrEmpty(newPart.LDrawItemNumber))
                {
                    if (!replaceFlag)
                    {
                        Debug.LogError($"A missing part BLItemNumber: {p.BLItemNumber}, without an LDrawItemNumber, was being imported without having a replacement part or user selecting to skip its replacement.");
                    }

                    notImportedParts.Add(newPart);
                }
                else
                {
                    partsToImport.Add(newPart);
                }
                
            }

            // Negating the weight comparison reverses Vertex.FastCompare's order; parts whose
            // weights compare equal are ordered by ascending LDraw colour ID.
            partsToImport.Sort((x, y) =>
            {
                var weightComparison = Vertex.FastCompare((float)_brickMetaInfoManager.GetWeight(x.BLItemNumber), (float)_brickMetaInfoManager.GetWeight(y.BLItemNumber), 1f);
                if (weightComparison != 0)
                    return weightComparison * -1;
                return x.LDrawColorID - y.LDrawColorID;
            });

            // The progress total counts bricks, not distinct parts, so progress matches
            // addedBrickCount.
            var totalBrickCount = partsToImport.Sum(p => p.Quantity);
            
            progressUpdate?.Report(new BasicProgressData(totalBrickCount, 0, ""));
            
            foreach (var p in partsToImport)
            {
                if (string.IsNullOrEmpty(p.LDrawItemNumber))
                {
                    notImportedParts.Add(p);
                    continue;
                }

                // Flattening is requested for every part before placement begins; the placement
                // loop below polls these same requests.
                if (_flatteningService.RequestAndCheckModelFlattening(p.LDrawItemNumber))
                {
                    var model = ModelLibrary.Instance.GetModelForFileName(p.LDrawItemNumber);
                    _ = model.IsFullyLoadedWithMetaInfo;
                }
            }
            
            List<LDrawPart> addedBricks = new List<LDrawPart>();
            // Bricks per column is the integer square root of the total, at least 1. For 50 bricks
            // this gives 7, so there are 7 full columns plus one column with a single brick.
            var columnCount = Mathf.Max(1, (int)Mathf.Sqrt(totalBrickCount));

            var addedBrickCount = 0;
            var posX   = 0;
            var posZ   = 0;
            var maxPosX = 0;

            foreach (var part in partsToImport)
            {
                // Checked only between parts, so a part's full quantity is always placed once
                // started. A cancelled import returns an empty list, not the parts that were
                // skipped.
                if (cancellationToken.IsCancellationRequested)
                {
                    //Undo changes to the brick list
                    _belleMexWrapper.removeBricks(addedBricks, false);
                    return new List<LEGOSetPartInfo>();
                }
                
                // Polls once per frame until the part's model is flattened and fully loaded with
                // meta info. Cancellation is not checked inside this loop.
                while (true)
                {
                    if (_flatteningService.RequestAndCheckModelFlattening(part.LDrawItemNumber))
                    {
                        var model = ModelLibrary.Instance.GetModelForFileName(part.LDrawItemNumber);
                        if (model.IsFullyLoadedWithMetaInfo)
                        {
                            break;
                        }
                    }

                    await UniTask.Yield();
                }

                for (var i = 0; i < part.Quantity; i++)
                {
                    var brick = new LDrawPart(part.LDrawItemNumber);
                    if (brick.Model.isNullModel)
                    {
                        brick.Model.ModelName    = part.LDrawItemNumber;
                        brick.Model.Description  = part.PartDescription;
                    }

                    brick.ColorCode = part.LDrawColorID;
                
                    // Offsets the position by the brick's corner coordinates so the brick is
                    // aligned to the current (posX, posZ) slot.
                    brick.Position = new Vector3(posX - brick.getLeftTopNearCorner().x, -brick.getRightBottomFarCorner().y, posZ - brick.getLeftTopNearCorner().z);
                
                    // Tracks the widest X extent in the current column so the next column starts
                    // beyond it.
                    if (maxPosX < brick.getRightBottomFarCorner().x)
                        maxPosX = (int)brick.getRightBottomFarCorner().x;
                
                    // The next brick in the column starts k_PartSpacing past this brick's far Z
                    // edge.
                    posZ = ((int)brick.getRightBottomFarCorner().z) + k_PartSpacing;
                
                    _belleMexWrapper.addBrick(brick);               // Add brick to viewport
                    addedBricks.Add(brick);
                    addedBrickCount++;
                    // After every columnCount bricks, Z resets to 0 and X moves past the widest
                    // brick of the finished column plus spacing.
                    if (addedBrickCount != 0 && (addedBrickCount % columnCount) == 0)
                    {
                        posZ = 0;
                        posX = maxPosX + k_PartSpacing;
                        maxPosX = 0;
                    }
                }
                
                // Reported once per part, after all of that part's bricks have been added.
                progressUpdate?.Report(new BasicProgressData(totalBrickCount, addedBrickCount, ""));
            }

            // Frames every brick added so far once placement has finished.
            _viewportsManager.CurrentViewport.zoomToFit();

            return notImportedParts;
        }
    }
}
