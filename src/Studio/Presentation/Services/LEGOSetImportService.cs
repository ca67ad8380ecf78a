using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Presentation.UI.Presenters;
using Studio.Presentation.UI.Presenters.LEGOSetImporter;
using UnityEngine;
using Zenject;
using ItemType = Script.DataModels.ItemType;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// Imports LEGO Sets for use in LDraw.
    ///
    /// When Doing a LEGO Set Import:
    /// -Call GetImportMethodsAsync, create a list of import methods to present to the user
    /// -If the user wants to choose their own import method, call ImportInteractivelyAsync and optionally pass in the
    /// import method they chose
    ///
    /// You can also use ImportInteractivelyAsync without calling GetImportMethodsAsync first
    /// GetImportMethodsAsync will fire requests to LEGO Set Import Methods and return which methods indicated that they
    /// could process the set
    /// </summary>
    public class LEGOSetImportService : ILEGOSetImportService
    {
        /// <summary>
        /// Struct to return to share replaced parts
        /// </summary>
        private readonly struct PartReplacementResult
        {
            public readonly bool IsCompleted;
            public readonly Dictionary<string, LEGOSetPartInfo> ReplacementParts;

            public PartReplacementResult(bool isCompleted, Dictionary<string, LEGOSetPartInfo> replacementParts)
            {
                IsCompleted = isCompleted;
                ReplacementParts = replacementParts;
            }
        }
        
        /// <summary>
        /// Stickers stay in the flattened list so their IDs can be handed to the replacement step;
        /// they are removed from the parts that get imported.
        /// </summary>
        public static readonly LEGOSetPartOutOptions DefaultSetPartOutOptions = new LEGOSetPartOutOptions
        {
            IncludeStickers = true,
            IncludeExtraParts = false,
            MinifigHandling = LEGOSetPartOutHandling.Ignore,
            SetHandling = LEGOSetPartOutHandling.Ignore,
            MissingPartsHandling = LEGOSetPartOutHandling.Ignore,
            SpruePartHandling = LEGOSetPartOutHandling.Ignore,
            IncludeStickerVariants = true
        };

        private readonly ILEGOSetPartReplacePresenter.Factory _partReplaceControllerFactory;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly IInventoryService _inventoryService;
        private readonly List<ILEGOSetImportMethod> _importMethods;
        private readonly ILEGOSetImportSuccessPresenter.Factory _importSuccessPresenterFactory;
        private readonly IProgressBox.Factory _progressBoxFactory;

        private const string k_ProgressBoxKey = "LEGOSetImportService";

        public LEGOSetImportService(ILEGOSetPartReplacePresenter.Factory partReplaceControllerFactory,
                                    ILEGOSetInfoService setInfoService,
                                    IInventoryService inventoryService,
                                    List<ILEGOSetImportMethod> importMethods,
                                    ILEGOSetImportSuccessPresenter.Factory importSuccessPresenterFactory,
                                    IProgressBox.Factory progressBoxFactory)
        {
            _partReplaceControllerFactory = partReplaceControllerFactory;
            _setInfoService = setInfoService;
            _inventoryService = inventoryService;
            _importMethods = importMethods;
            _importSuccessPresenterFactory = importSuccessPresenterFactory;
            _progressBoxFactory = progressBoxFactory;
        }

        // used to see what user's options are for importing the requested set
        public async UniTask<List<ILEGOSetImportMethod>> GetImportMethodsAsync(LEGOSetInfo setInfo)
        {
            var tasks = new List<UniTask>();
            var result = new List<ILEGOSetImportMethod>();

            foreach (var method in _importMethods)
            {
                // All method checks run concurrently, so the order of the returned list follows
                // completion order, not the order of the injected methods.
                tasks.Add(CheckImportMethodAsync(method, setInfo, result));
            }

            await UniTask.WhenAll(tasks);
            return result;
        }

        private async UniTask CheckImportMethodAsync(ILEGOSetImportMethod method,
                                                     LEGOSetInfo setInfo,
                                                     List<ILEGOSetImportMethod> result)
        {
            if (await method.CanImportSetAsync(setInfo))
            {
                // The lock guards the shared list in case completions run on different threads; on
                // a single thread it costs nothing.
                lock (result)
                {
                    result.Add(method);
                }
            }
        }

        /// <summary>
        /// If importMethod is not specified, imports with first available method </summary>
        /// <returns>
        /// Returns true if the process completed
        /// False if the process was abandoned (either entered, or ignored)
        /// </returns>
        public async UniTask<bool> ImportInteractivelyAsync(LEGOSetInfo setInfo,
                                                            ILEGOSetImportMethod importMethod,
                                                            LEGOSetPartOutOptions? setPartOutOptions = null,
                                                            Func<UniTask> confirmCallback = null)
        {
            // check setPartOut options
            setPartOutOptions ??= DefaultSetPartOutOptions;

            // Get the inventory
            var inventoryItem = await _inventoryService.GetInventoryAsync(setInfo.SetNumber, ItemType.Set);

            // The flattened list keeps stickers; they are split out below into the part list and
            // the sticker ID list.
            var flattenedParts = _setInfoService.FlattenInventory(inventoryItem, setPartOutOptions.Value);

            var parts = new List<LEGOSetPartInfo>(flattenedParts);
            parts.RemoveAll(p => p.IsSticker);

            var stickerIds = flattenedParts.Where(p => p.IsSticker).Select(p => p.BLItemNumber).ToList();

            // attempt to remap parts that don't have a valid LDraw ID or are labeled as Undetermined
            var errorPartList = new List<LEGOSetPartInfo>();

            foreach (var part in parts)
            {
                // A part with no LDraw number, or one marked undetermined, cannot be imported
                // directly and needs a user-chosen replacement.
                if (string.IsNullOrEmpty(part.LDrawItemNumber) || part.IsUndetermined)
                {
                    errorPartList.Add(part);
                }
            }

            // if there's invalid parts, fix them
            if (errorPartList.Count != 0)
            {
                // When any part is unresolved the replacement dialog decides the result, and the
                // confirm callback runs only if the user submits.
                return await ImportWithMissingPartsAsync(setInfo,
                                                         importMethod,
                                                         parts,
                                                         errorPartList,
                                                         stickerIds,
                                                         confirmCallback);
            }
            
            if (confirmCallback != null)
            {
                // The callback is awaited before the import starts, so it finishes before the
                // progress box appears.
                await confirmCallback();
            }

            // if all items are accounted for, import without issue
            ImportSetAsync(setInfo, importMethod, parts).Forget();
            // True means the import was started, not that it finished; ImportSetAsync runs
            // detached and its errors are not observed here.
            return true;
        }

        private async UniTask<bool> ImportWithMissingPartsAsync(LEGOSetInfo setInfo,
                                                                ILEGOSetImportMethod importMethod,
                                                                IReadOnlyList<LEGOSetPartInfo> parts,
                                                                List<LEGOSetPartInfo> errorPartList,
                                                                IReadOnlyList<string> stickers,
                                                                Func<UniTask> confirmCallback)
        {
            // find the parts that have the same part BL ID and order the unresolved ones by BL ID
            var unresolvedPartsGroupedByID = errorPartList
                                             .GroupBy(part => part.BLItemNumber)
                                             .Where(group => group.Count() > 1);
            
            // Only BL IDs that occur two or more times among the unresolved parts are merged;
            // single entries stay as they are.
            var partGroupsSortedByID = unresolvedPartsGroupedByID.ToArray();
            
            // combine and re-order the unresolved parts if the list of errors was updated
            if (partGroupsSortedByID.Length > 0)
            {
                // The updated full part list is discarded, so the imported parts still contain
                // every original duplicate; only the dialog's error list is merged.
                CombinePartsByIDUsingFirstValues(partGroupsSortedByID,
                                                 errorPartList,
                                                 parts,
                                                 out var updatedErrorPartList, out _);
                errorPartList = updatedErrorPartList;
            }

            // Blocks until the user submits or cancels the replacement dialog.
            var replacement = await HandleMissingParts(errorPartList, stickers);

            if (replacement.IsCompleted)
            {
                if (confirmCallback != null)
                {
                    await confirmCallback();
                }
                
                // remap parts
                ImportSetAsync(setInfo, importMethod, parts, replacement.ReplacementParts).Forget();
            }

            // False means the user cancelled, in which case neither the confirm callback nor the
            // import runs.
            return replacement.IsCompleted;
        }

        /// <summary>
        /// Combines missing parts that share a BL ID into a single error. Resolving the missing part error will
        /// resolve all other missing parts that have the same BL ID
        /// </summary>
        private static void CombinePartsByIDUsingFirstValues(
            IEnumerable<IGrouping<string, LEGOSetPartInfo>> groupedByIDToCombine,
            List<LEGOSetPartInfo> originalErrorPartsList,
            IEnumerable<LEGOSetPartInfo> originalPartsList,
            out List<LEGOSetPartInfo> updatedErrorPartsList, 
            out List<LEGOSetPartInfo> updatedPartsList)
        {
            // combine parts with same BL ID
            var combinedParts = groupedByIDToCombine.Select(x => new LEGOSetPartInfo
                                                    {
                                                        BLItemNumber = x.Key, PartDescription = x.First().PartDescription,
                                                        ImageURL = x.First().ImageURL,
                                                        ItemType = x.First().ItemType,
                                                        Quantity = x.Sum(part => part.Quantity), ColorName = x.First().ColorName,
                                                        BLColorID = x.First().BLColorID,
                                                        LDrawColorID = x.First().LDrawColorID, LDrawItemNumber = x.First().LDrawItemNumber,
                                                        CatalogURL = x.First().CatalogURL
                                                    })
                                                    .ToList();
            
            // Set of merged BL IDs, used to drop every original entry that was folded into a
            // combined part.
            var partsCombined = combinedParts.Select(part => part.BLItemNumber).ToHashSet();
            
            // handles and re-orders updated parts list
            updatedPartsList = originalPartsList
                               .Where(part => !partsCombined.Contains(part.BLItemNumber)).ToList();
            // Merged parts go at the end, so the order changes: for errors A, B1, C, B2 the result
            // is A, C, B.
            updatedPartsList.AddRange(combinedParts);
            
            
            // handles and re-orders updated error list
            updatedErrorPartsList = originalErrorPartsList.Where(missingPart => !partsCombined.Contains(missingPart.BLItemNumber)).ToList();
            // Quantities are summed while every other field comes from the first entry; two
            // entries of 3 and 2 give a single entry of 5.
            updatedErrorPartsList.AddRange(combinedParts);
        }

        private async System.Threading.Tasks.Task<PartReplacementResult> HandleMissingParts(
            IReadOnlyList<LEGOSetPartInfo> errorPartList, IReadOnlyList<string> stickers)
        {
            var replacementPartsDictionary = new Dictionary<string, LEGOSetPartInfo>();
            var replaceController = _partReplaceControllerFactory.Create(errorPartList, stickers);

            var replaceTaskCompletionSource = new UniTaskCompletionSource<bool>();
            var replaceTask = replaceTaskCompletionSource.Task;

            // TrySetResult ignores any later signal, so only the first of cancel or submit decides
            // the result.
            replaceController.Cancelled += () => {
                                               replaceTaskCompletionSource.TrySetResult(false);
                                           };
            
            replaceController.Submitted += replacementDict => {
                                               // The dictionary comes from the dialog; on cancel an
                                               // empty dictionary is returned instead.
                                               replacementPartsDictionary = replacementDict;
                                               replaceTaskCompletionSource.TrySetResult(true);
                                           };
            
            var replaceResult = await replaceTask;
            
            return new PartReplacementResult(replaceResult, replacementPartsDictionary);
        }
        
        private async UniTask ImportSetAsync(LEGOSetInfo setInfo,
                                             ILEGOSetImportMethod method,
                                             IReadOnlyList<LEGOSetPartInfo> parts,
                                             Dictionary<string, LEGOSetPartInfo> replacementDict = null)
        {
            var progressBox = _progressBoxFactory.Create(new IProgressBox.InitializationData(true, false));
            progressBox.SetInitiatorKey(k_ProgressBoxKey);
            
            // progress
            IProgress<BasicProgressData> progressUpdate = new Progress<BasicProgressData>(progressBox.SetProgressInfo);
            
            // wait because this is a progress bar for future tasks
            await UniTask.NextFrame();
            
            // Progress starts at zero out of the full part count, stickers excluded.
            progressBox.SetProgressInfo(new BasicProgressData(parts.Count, 0, "Importing LEGO Set: " + setInfo.SetNumber));
            
            var cts = new System.Threading.CancellationTokenSource();

            // Aborting the progress box cancels the import method's token; a cancelled run skips
            // the success presenter.
            progressBox.Aborted += cts.Cancel;

            try
            {
                await method.ImportSetAsync(setInfo, parts, replacementDict, cts.Token, progressUpdate);
                
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                
                // Reached only when the import returned without cancellation; if it throws, the
                // finally still closes the progress box.
                _importSuccessPresenterFactory.Create(setInfo.SetNumber);
            }
            finally
            {
                progressBox.Complete(k_ProgressBoxKey);
            }
        }
    }
}
