using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Backend;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using Studio.Utility;
using UnityEngine;

namespace Studio.Application.Services.LEGOSetImport
{
    /// <summary>
    /// A serivce that handles the missing part replacement logic.
    /// </summary>
    /// <param name="itemInfoAPI">API that allows access to mold and pattern data</param>
    /// <param name="partInfoMapper">The service that gives access to the mapping from BL item number to LDraw file name</param>
    /// <param name="modelHeaderService">The service that reads information from the model header</param>
    /// <param name="customPartPathService">The service that collects all paths to custom parts</param>
    /// <param name="brickMetaInfoManager">Service that gives access to brick meta information</param>
    /// <param name="colorLibrary">Services that gives access to LDraw to PriviNex color code mappings</param>
    public class PartReplacementService : IPartReplacementService
    {
        /// <summary>
        /// Maps an item number, compared case-insensitively, to an index into _customPartsData.
        /// Both fields are assigned together at the end of LoadCustomParts.
        /// </summary>
        private Dictionary<string, int> _blItemNumberToCustomPartDataIndex;
        private List<PartReplacementOption> _customPartsData = default;
        private readonly IItemInfoAPI _itemInfoAPI;
        private readonly IPartInfoService _partInfoMapper;
        private readonly ILDrawModelHeaderService _modelHeaderService;

        private readonly ICustomPartPathService _customPartPathService;
        private readonly IBrickMetaInfoService _brickMetaInfoManager;
        private readonly IColorLibrary _colorLibrary;
        /// <summary>
        /// Holds the single in-flight load, so callers that arrive while loading await the same
        /// task instead of starting a second one.
        /// </summary>
        private Task _loadCustomPartsTask = default;

        /// <summary>
        /// Color value Id to be used by default for missing parts in sets that are neither available officially or on PriviNex
        /// </summary>
        public int DefaultFallbackColor { get; }

        /// <summary>
        /// Color value Id to be used by default for additional/custom parts
        /// </summary>
        public int DefaultCustomPartColor { get; } = 1; //value "1" corresponds to white in the color palette. Not to be confused with BLColorIDs

        public PartReplacementService(IItemInfoAPI itemInfoAPI, 
            IPartInfoService partInfoMapper, 
            ILDrawModelHeaderService modelHeaderService, 
            ICustomPartPathService customPartPathService, 
            IBrickMetaInfoService brickMetaInfoManager, 
            IColorLibrary colorLibrary)
        {
            _itemInfoAPI = itemInfoAPI;
            _partInfoMapper = partInfoMapper;
            _modelHeaderService = modelHeaderService;
            _customPartPathService = customPartPathService;
            _brickMetaInfoManager = brickMetaInfoManager;
            _colorLibrary = colorLibrary;
        }

        /// <summary>
        /// Gets all potential replacements for the missing items using the BFF.
        /// </summary>
        /// <param name="missingItems">The missing items</param>
        /// <param name="cancellationToken">A token that allows cancelling the operation</param>
        /// <returns>A list with the same size as missingItems. Each entry in the list contains the potential replacements that can be used in place of the missing item with the same index.</returns>
        public async UniTask<PartReplacementList[]> GetPartReplacementOptionsAsync(IReadOnlyList<LEGOSetPartInfo> missingItems, CancellationToken cancellationToken)
        {
            
            // Throws if any missing item has no BLItemNumber, so one bad entry fails the whole
            // batch before any network call.
            var request = GetItemRequestArray(missingItems); //get request
            var response = await _itemInfoAPI.PostBatchSimilarItemsQueryAsync(request, cancellationToken); //make request
            // A failed status is only logged. The method goes on with an empty similar-items list,
            // so custom and pattern-based options are still produced.
            if(!response.StatusCodeIsOk)
            {
                Debug.LogError($"Failed to get similar items: Status code {response.StatusCode}");
            }
            var similarItems = response.Data?.Items ?? new List<SimilarItemsDTO>();

            //Initializing result buffers
            var results = new PartReplacementList[missingItems.Count]; //Store all processing results in this array
            // Must finish before the loop, because TryGetCustomPartForBLItemNo and
            // GetCustomPartsDataForMissingPart read the custom-part dictionary and list without
            // loading them.
            await GetCachedCustomPartsList();

            var outTasks = new List<UniTask>();

            // Request items are built one per missing item, so index i matches in all three
            // collections. The second bound only guards against a length mismatch.
            for (int i = 0; i < request.Items.Count && i < results.Length; i++)
            {
                var originalRequest = missingItems[i];
                var mappedRequest = request.Items[i];
                // Returns the list at once, but the tasks added to outTasks keep appending to it
                // until they are awaited below.
                var resultOptions = GetSuggestedReplacementOptions(originalRequest, similarItems, mappedRequest, outTasks, cancellationToken);
                results[i].SuggestedParts = resultOptions;
                results[i].AllCustomParts = GetCustomPartsDataForMissingPart(originalRequest);
            }

            // Only after this are the SuggestedParts lists complete. Returning earlier would hand
            // out lists that are still being filled.
            await UniTask.WhenAll(outTasks);

            // Cancellation is checked only after every task has completed, so partly filled
            // results are never returned on cancel.
            cancellationToken.ThrowIfCancellationRequested();

            return results;

        }

        /// <summary>
        /// Assigns color information to custom parts which allows the missing part matching algorithm to take them into consideration for the given color.
        /// </summary>
        /// <param name="missingItem">The missing part to obtain custom parts information for. These parts should be working for the given color ID.</param>
        /// <returns>A list of all custom parts. The color of each item is set to the color code of the missing part.</returns>
        private List<PartReplacementOption> GetCustomPartsDataForMissingPart(LEGOSetPartInfo missingItem)
        {
            List<PartReplacementOption> results = new List<PartReplacementOption>();
            // The preview colours are set on each copied element, so this assumes
            // PartReplacementOption is a struct. With a class, every missing part would overwrite
            // the shared cached entries.
            for (int i = 0; i < _customPartsData.Count; i++)
            {
                var part = _customPartsData[i];
                part.BLColorIDForPreview = missingItem.BLColorID;
                part.LDrawColorCodeForPreview = missingItem.LDrawColorID;
                results.Add(part);
            }
            return results;
        }

        private static ItemIDsBatchQueryDTO GetItemRequestArray(IReadOnlyList<LEGOSetPartInfo> missingItems)
        {
            //Get request for similar items
            List<ItemIDDTO> itemRequests = new List<ItemIDDTO>();
            foreach (var missingItem in missingItems)
            {
                if(string.IsNullOrEmpty(missingItem.BLItemNumber))
                {
                    throw new StudioWebServiceException($"Item {missingItem} has no BLItemNumber.");
                }
                itemRequests.Add(new ItemIDDTO(missingItem.ItemType.ToBFFItemType(), missingItem.BLItemNumber));
            }
            return new ItemIDsBatchQueryDTO(itemRequests);
        }

        /// <summary>
        /// Combines the different potential replacements that can be used to replace the missing part from different sources
        /// such as from the BFF and the custom parts.
        /// </summary>
        /// <param name="missingItem">The missing item to find replacement options for.</param>
        /// <param name="relationshipLists">The list of BFF relationships.</param>
        /// <param name="itemRequest">The BFF item ID that is used to access the matching relationship entry.</param>
        /// <param name="outTasks">A list of tasks that all have to be completed before the replacement options are available. The function will add new tasks to this as required.</param>
        /// <param name="cancellationToken">Cancellation support</param>
        /// <returns>A list of possible replacement options for the missing item.</returns>
        private List<PartReplacementOption> GetSuggestedReplacementOptions(
            LEGOSetPartInfo missingItem, 
            List<SimilarItemsDTO> relationshipLists,
            ItemIDDTO itemRequest,
            List<UniTask> outTasks,
            CancellationToken cancellationToken)
        {
            var result = new List<PartReplacementOption>();
            // A custom part registered under the missing item's own number is added first, ahead
            // of every asynchronous result.
            if (TryGetCustomPartForBLItemNo(missingItem.BLItemNumber, out var customPart, missingItem.BLColorID))
            {
                result.Add(customPart);
            }

            if (TryGetSimilarItems(relationshipLists, itemRequest, out var similarItems))
            {
                outTasks.Add(GetReplacementOptionsFromRelationshipList(missingItem, similarItems, result, cancellationToken));
            }
            // Always queued, even when the batch held no relationships for this item.
            outTasks.Add(GetReplacementOptionFromPatternPart(missingItem, result, cancellationToken));

            return result;
        }

        /// <summary>
        /// Obtains the replacement option for a pattern part by making sure that the non-pattern is part of the official parts list.
        /// </summary>
        /// <param name="missingItem">The item to find the official part for.</param>
        /// <param name="results">Replacement options get appended to this list. This operation is thread safe.</param>
        /// <param name="cancellationToken">Cancellationsupport</param>
        /// <returns>The task that is used to asynchronously fetch the mapping information</returns>
        private async UniTask GetReplacementOptionFromPatternPart(LEGOSetPartInfo missingItem, List<PartReplacementOption> results, CancellationToken cancellationToken)
        {
            // Non-pattern items end here and get no option from this path.
            if (!LEGOSetUtility.TryGetNonPatternBLItemNo(missingItem.BLItemNumber, out string nonPatternBLNo))
            {
                return;
            }

            // Falls back only when the base number has no mapping or maps to an unofficial part.
            if (_partInfoMapper.GetFirstMappingInfoFromBLItemNo(nonPatternBLNo) is not { IsOfficialPart: true } partInfo)
            {
                switch (nonPatternBLNo)
                {
                    // These variants of 3626 are looked up under the plain number "3626". No check
                    // is made that this mapping is official.
                    case "3626a" or "3626b" or "3626c":
                    {
                        partInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo("3626");
                        if (partInfo == null)
                        {
                            Debug.LogException(new Exception("Failed to find partInfo for 3626"));
                            return;
                        }
                        break;
                    }
                    default:
                    {
                        // Any other non-official base part is offered only if it exists as a
                        // custom part, and then this path adds nothing else.
                        if (TryGetCustomPartForBLItemNo(nonPatternBLNo, out PartReplacementOption customPart, missingItem.BLColorID))
                        {
                            lock (results)
                            {
                                results.Add(customPart);
                            }
                        }
                        return;
                    }
                }
            }

            // Results are locked because other tasks of the same missing item append to the same
            // list.
            lock (results)
            {
                results.Add(new PartReplacementOption
                {
                    PriviNexItemNumber = partInfo.BLItemNo,
                    LDrawFileName = partInfo.LDrawItemNo,
                    Description = partInfo.Description,
                    BLColorIDForPreview = missingItem.BLColorID,
                    LDrawColorCodeForPreview = missingItem.LDrawColorID,
                    IsCustomPart = false
                });
            }
        }

        /// <summary>
        /// Transforms the BFF API response into PartReplacementOptions
        /// </summary>
        /// <param name="missingItem">The missing part the replacement options are for.</param>
        /// <param name="relationshipList">The list of relationships that the BFF returned.</param>
        /// <param name="results">The current list of replacement options. The relationship items will be added to this list. This operation is thread safe.</param>
        /// <param name="cancellationToken">Cancellation support</param>
        /// <returns></returns>
        private async UniTask GetReplacementOptionsFromRelationshipList(LEGOSetPartInfo missingItem,
            SimilarItemsDTO relationshipList,
            List<PartReplacementOption> results, CancellationToken cancellationToken)
        {
            // Awaited one after another, so options keep this category order: similar molds,
            // different molds, assemblies in other colours, then similar patterns.
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SimilarPartsWithSimilarMolds, results, cancellationToken);
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SimilarPartsWithDifferentMolds, results, cancellationToken);
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SimilarAssembliesWithDifferentColors, results, cancellationToken);
            await GetReplacementOptionsFromRelationshipTypeList(missingItem, relationshipList.SameItemsWithSimilarPatterns, results, cancellationToken);
        }

        /// <summary>
        /// Obtains the replacement option LDraw file names from the ID mapping service, and allows custom parts to contribute too and appends them to the results.
        /// </summary>
        /// <param name="missingItem">The item to find the official part for.</param>
        /// <param name="typeList">The item list to find replacements for.</param>
        /// <param name="results">Replacement options get appended to this list. This operation is thread safe.</param>
        /// <param name="cancellationToken">Cancellationsupport</param>
        /// <returns>A task that represents the operation to find the replacement options.</returns>
        private async UniTask GetReplacementOptionsFromRelationshipTypeList(
            LEGOSetPartInfo missingItem,
            List<SimilarItemEntryDTO> typeList,
            List<PartReplacementOption> results,
            CancellationToken cancellationToken)
        {
            if (typeList == null)
            {
                return;
            }

            foreach (var item in typeList)
            {
                var partMappingInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(item.ItemNumber);
                // An unofficial mapping is treated the same as a missing one, which leads to the
                // custom-part lookup below.
                string ldrawItemNumber = partMappingInfo is { IsOfficialPart: true } ? partMappingInfo.LDrawItemNo : null;
                bool isCustomPart = false;

                if (string.IsNullOrEmpty(ldrawItemNumber))
                {
                    //The current entry isn't part of the official LDraw part list.
                    //We need to add it to our custom parts list
                    if (TryGetCustomPartForBLItemNo(item.ItemNumber, out var customPart))
                    {
                        ldrawItemNumber = customPart.LDrawFileName;
                        isCustomPart = true;
                    }
                    else
                    {
                        //Skipping this item. It is neither an official nor custom part.
                        continue;
                    }
                }

                lock (results)
                {
                    results.Add(new PartReplacementOption
                    {
                        PriviNexItemNumber = item.ItemNumber,
                        LDrawFileName = ldrawItemNumber,
                        Description = item.Name,
                        BLColorIDForPreview = missingItem.BLColorID,
                        LDrawColorCodeForPreview = missingItem.LDrawColorID,
                        IsCustomPart = isCustomPart
                    });
                }
            }

        }

        /// <summary>
        /// Attempts to get a list of similar items for the specified item within a batch retrieval operation.
        /// </summary>
        /// <param name="resultLists">The array of results returned by the batch retrieval operation</param>
        /// <param name="request">The specific item for which retrieve results</param>
        /// <param name="result">The retrieved results if successful, otherwise zero</param>
        /// <returns>True if the similar results was found in the batch, otherwise false</returns>
        private static bool TryGetSimilarItems(List<SimilarItemsDTO> resultLists, ItemIDDTO request, out SimilarItemsDTO result)
        {
            // Matches on both item number and item type. Only the first match is used if the
            // response repeats an entry.
            for (int i = 0; i < resultLists.Count; i++)
            {
                var list = resultLists[i];
                if(list.ItemNumber != request.ItemNumber) continue;
                if (list.ItemType != request.ItemType) continue;
                result = list;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Gets a custom part definition for the given BL item Number.
        /// </summary>
        /// <param name="blItemNo">The PriviNex item number to find the data for.</param>
        /// <param name="customPart">Gets set to custom part information. Default if item is not a custom part.</param>
        /// <param name="color">The color the part shall have when displayed. Default is 0</param>
        /// <returns>True if the PriviNex item number is row in the custom parts list. If this return false, 
        /// the method was not able to match the item number with a custom part.</returns>
        private bool TryGetCustomPartForBLItemNo(string blItemNo, out PartReplacementOption customPart, int color = 0)
        {
            // Throws if the custom parts have not been loaded yet, because the dictionary is still
            // null.
            if (_blItemNumberToCustomPartDataIndex.TryGetValue(blItemNo, out var position))
            {
                customPart = _customPartsData[position];
                customPart.BLColorIDForPreview = color;
                // The LDraw code is derived from the given BL colour, so the two preview colours
                // always match each other.
                customPart.LDrawColorCodeForPreview = _colorLibrary.GetLDrawColorCodeFromBLId(color);
                return true;
            }

            customPart = default;
            return false;
        }

        /// <summary>
        /// Gets a list of the descriptions, LDraw and BL item numbers of all custom parts installed.
        /// </summary>
        /// <returns></returns>
        private async UniTask<List<PartReplacementOption>> GetCachedCustomPartsList()
        {
            // Once loaded, the list is cached for the lifetime of the service and never reloaded.
            if(_customPartsData == null)
            {
                _loadCustomPartsTask ??= LoadCustomParts();
                await _loadCustomPartsTask;
            }
            return _customPartsData;
        }

        /// <summary>
        /// Initializes the list of custom parts. This parts can be used as substitutions for missing parts
        /// </summary>
        private async Task LoadCustomParts()
        {
            //get custom part file paths
            List<PartReplacementOption> customPartsData = new List<PartReplacementOption>();
            Dictionary<string, int> blItemNumberToCustomPartIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var customPartPathList = _customPartPathService.GetCustomPartsPathList();

            //read headers from all file paths
            var modelsWithHeaderInformation = new LDrawModelHeader[customPartPathList.Count];
            for (int i = 0; i < customPartPathList.Count; i++)
            {
                modelsWithHeaderInformation[i] = _modelHeaderService.ReadModelHeader(customPartPathList[i]);
            }

            //Wait for all parts to be loaded. As this isn't done during startup, that should be relatively fast.
            var partLoadTasks = new List<UniTask>();
            foreach (var modelHeader in modelsWithHeaderInformation)
            {
                var blItemNo = modelHeader.CustomBLItemNo;
                if (string.IsNullOrEmpty(blItemNo))
                {
                    // Without a header item number, the file name is used instead. For example,
                    // "abc.dat" becomes "abc".
                    blItemNo = System.IO.Path.GetFileNameWithoutExtension(modelHeader.FileName);
                }
                // This polls each frame until the metadata is loaded, with no timeout, so a part
                // that never loads blocks the whole load forever.
                partLoadTasks.Add(UniTask.WaitUntil(() =>
                {
                    return _brickMetaInfoManager.IsBrickMetaInfoLoaded(blItemNo);
                }));
            }
            await UniTask.WhenAll(partLoadTasks);

            //Now add all parts to the list.
            for (int i = 0; i < modelsWithHeaderInformation.Length; i++)
            {
                var modelHeader = modelsWithHeaderInformation[i];
                var blItemNo = modelHeader.CustomBLItemNo; //if this is set it was correctly downloaded from BL and is valid
                if (string.IsNullOrEmpty(blItemNo))
                {
                    blItemNo = System.IO.Path.GetFileNameWithoutExtension(modelHeader.FileName);
                }

                // The first file wins a fallback number. A header-declared number always takes the
                // slot, overwriting any earlier file with that key.
                if (!blItemNumberToCustomPartIndex.ContainsKey(blItemNo) || !string.IsNullOrEmpty(modelHeader.CustomBLItemNo))
                {
                    blItemNumberToCustomPartIndex[blItemNo] = customPartsData.Count;
                }

                // A part with no metadata is still listed, but with an empty item number.
                bool isValidBlItem = (_brickMetaInfoManager.GetMetaInfo(blItemNo) != null);
                int color = DefaultCustomPartColor;
                int blColorCode = _colorLibrary.GetLDrawColorCodeFromBLId(color);
                var data = new PartReplacementOption()
                {
                    LDrawFileName = System.IO.Path.GetFileName(customPartPathList[i]),
                    Description = modelHeader.Description,
                    PriviNexItemNumber = isValidBlItem ? blItemNo : string.Empty,
                    BLColorIDForPreview = color,
                    LDrawColorCodeForPreview = blColorCode,
                    IsCustomPart = true
                };
                //Data for preview is initiated at the part based on the missing part we want to replace
                customPartsData.Add(data);
            }
            // The dictionary is assigned after the list. _customPartsData being non-null is what
            // tells callers the load is done.
            _customPartsData = customPartsData;
            _blItemNumberToCustomPartDataIndex = blItemNumberToCustomPartIndex;
        }
    }
}
