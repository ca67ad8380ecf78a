/*
 * Assembles set and part information from the item-info and sets web APIs and from the configured
 * external links. Set image URLs are formatted from a configured base URL without any network
 * call, box dimensions come from one batch query, and building instructions come from the sets
 * API, where not-found gives an empty result. Inventory flattening walks the entries yielded by
 * LEGOSetUtility.EnumerateInventory and merges those sharing item number, item type and final
 * color. It adds to each the LDraw mapping, color name, image URL and catalog URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using HttpEncoder = System.Net.WebUtility;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.Application.Services.Backend;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using ItemType = Script.DataModels.ItemType;

namespace Studio.Application.Services.LEGOSetImport
{
    public class LEGOSetInfoService : ILEGOSetInfoService
    {
        private readonly IItemInfoAPI _itemInfoAPI;
        private readonly ILEGOSetsAPI _setsAPI;
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoService _partInfoMapper;
        private readonly IExternalLinksService _externalLinksService;

        /// <summary>
        /// Placeholders are the base URL from external links and then the item number, so a base of
        /// B and item sw0001 gives B/MN/0/sw0001.png for the image.
        /// </summary>
        public const string MinifigureCatalogURLTemplate = "{0}?M={1}";
        public const string MinifigureImageURLTemplate = "{0}/MN/0/{1}.png";

        /// <summary>
        /// The catalog template takes the item number before the color, while the image template
        /// takes the color first: base B, color 11 and item 3001 give B/PN/11/3001.png.
        /// </summary>
        public const string PartCatalogURLTemplate = "{0}?P={1}&C={2}";
        public const string PartImageURLTemplate = "{0}/PN/{1}/{2}.png";

        public const string SetImageURLTemplate = "{0}/SN/0/{1}.png";
        public const string BoxImageURLTemplate = "{0}/ON/0/{1}.png";
        public const string InstructionImageURLTemplate = "{0}/IN/0/{1}.png";


        /// <summary>
        /// Matched with a case-sensitive string.Contains against the raw item name, before HTML
        /// decoding.
        /// </summary>
        public const string UndeterminedPartSubString = "Undetermined Type";


        public LEGOSetInfoService(IItemInfoAPI itemInfoAPI, ILEGOSetsAPI setsAPI, IColorLibrary colorLibrary, IPartInfoService partInfoMapper, IExternalLinksService externalLinksService)
        {
            _itemInfoAPI = itemInfoAPI;
            _setsAPI = setsAPI;
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
            _externalLinksService = externalLinksService;
        }
        
        /// <summary>
        /// Returns an already completed task; a missing item image link throws
        /// StudioWebServiceException instead. For set 10294-1 and base B the main image is
        /// B/SN/0/10294-1.png.
        /// </summary>
        public UniTask<LEGOSetImages> GetSetImagesAsync(string setNumber, CancellationToken cancellationToken)
        {
            if (!_externalLinksService.TryGetExternalLink(
                    ExternalLinkKeyEnum.PriviNex_ItemImageURL,
                    out var itemImageURL))
            {
                throw new StudioWebServiceException("PriviNex Item Image URL not found in external links.");
            }
            
            return UniTask.FromResult(new LEGOSetImages
            {
                SetNumber = setNumber,
                MainImageURL = string.Format(SetImageURLTemplate, itemImageURL, setNumber),
                InstructionImageURL = string.Format(InstructionImageURLTemplate, itemImageURL, setNumber),
                BoxImageURL = string.Format(BoxImageURLTemplate, itemImageURL, setNumber)
            });
        }

        /// <summary>
        /// Sends every set number as one SET item in a single batch request, so one missing set
        /// fails the whole call.
        /// </summary>
        public async UniTask<LEGOSetPhysicalInfo[]> GetSetPhysicalInfoAsync(string[] setNumbers, CancellationToken cancellationToken)
        {
            var itemIdsQuery = new List<ItemIDDTO>();
            foreach (var setNumber in setNumbers)
            {
                itemIdsQuery.Add(new ItemIDDTO(ItemTypeDTO.SET, setNumber));
            }
            
            var response = await _itemInfoAPI.PostBatchMetaInfoQueryAsync(new ItemIDsBatchQueryDTO(itemIdsQuery), cancellationToken);

            // Throw if cancellation requested or response failed
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            
            // The status check comes first, so Data is only read on success. The message's
            // null-conditional lookups list each requested number that is absent from the
            // response.
            if (!response.StatusCodeIsOk || response.Data.Items.Count != setNumbers.Length)
            {
                throw new StudioWebServiceException($"Physical info for sets {string.Join(",", setNumbers.Where(s => response.Data?.Items?.Any(i => i.ItemNumber == s) != true))} not found in PriviNex database.");
            }

            // Output order follows the response items, not setNumbers; read each entry's SetNumber
            // to match them up.
            var setPhysicalInfoArray = new LEGOSetPhysicalInfo[response.Data.Items.Count];
            for (int i = 0; i < response.Data.Items.Count; ++i)
            {
                var data = response.Data.Items[i];
                setPhysicalInfoArray[i] = new LEGOSetPhysicalInfo
                {
                    SetNumber = data.ItemNumber,
                    BoxWeight = data.Weight,
                    BoxWidth = data.BoxWidth,
                    BoxHeight = data.BoxHeight,
                    BoxLength = data.BoxLength
                };
            }
            
            return setPhysicalInfoArray;
        }

        public async UniTask<IReadOnlyList<LEGOSetInstructionFile>> GetBuildingInstructionsAsync(string setNumber, CancellationToken cancellationToken)
        {
            // Only the first part of the split set number is sent to the API, and the rest is
            // discarded.
            if (!LEGOSetUtility.SplitSetNumber(setNumber, out var setNumberPart, out _))
            {
                throw new ArgumentException("Invalid set number", nameof(setNumber));
            }
            
            var errorMessage = "Failed to get building instructions for set " + setNumber + ".";
            APIResponse<LEGOSetInstructionsResponseDTO> response;
            try
            {
                response = await _setsAPI.GetLEGOSetInstructionsAsync(setNumberPart, cancellationToken);
            }
            catch (APIException e)
            {
                // Checked before the status code, so a cancelled request surfaces as
                // TaskCanceledException rather than as a service error.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
                else if (e.ErrorCode == 404)
                {
                    // A 404 means the set has no instructions, not a failure, so callers get an
                    // empty list.
                    return Array.Empty<LEGOSetInstructionFile>();
                }
                throw new StudioWebServiceException(errorMessage, (HttpStatusCode) e.ErrorCode, e.Message);
            }
            
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return Array.Empty<LEGOSetInstructionFile>();
            }
            else if (!response.StatusCodeIsOk)
            {
                throw new StudioWebServiceException(errorMessage, response.StatusCode, response.ErrorText);
            }
            
            return response.Data.Files.Select(file => file.MapToDataModel()).ToArray();
        }

        public IReadOnlyList<LEGOSetPartInfo> FlattenInventory(InventoryItem inventory, LEGOSetPartOutOptions options)
        {
            var partDictionary = new Dictionary<string, LEGOSetPartInfo>();

            foreach (var partInfo in LEGOSetUtility.EnumerateInventory(inventory, options, _partInfoMapper))
            {
                var inventoryEntryVariant = partInfo.Item;
                var blColorId = partInfo.FinalColorId;

                // Merge parts with same color into one entry in the returned list.
                var key =
                    $"{inventoryEntryVariant.Item.ItemNumber}:{inventoryEntryVariant.Item.ItemType.Letter()}:{blColorId}";
                // A repeat of the same item, type and color adds its TotalQuantity to the first
                // entry, so two entries of 3001 in color 11 with 4 and 2 give one entry with 6.
                if (partDictionary.TryGetValue(key, out var existingPart))
                {
                    existingPart.Quantity += partInfo.TotalQuantity;
                }
                else
                {
                    // The LDraw number is filled only when the first mapping is flagged official;
                    // otherwise it stays null.
                    var modelMappingInfo = _partInfoMapper.GetFirstMappingInfoFromBLItemNo(inventoryEntryVariant.Item.ItemNumber);
                    var ldrawName = (modelMappingInfo is { IsOfficialPart: true })
                        ? modelMappingInfo.LDrawItemNo
                        : null;
                    // A negative LDraw code means the BL color has no mapping, so no Studio color
                    // is looked up and ColorName ends up null.
                    var ldrawColorId = _colorLibrary.GetLDrawColorCodeFromBLId(blColorId);
                    var studioColor = (ldrawColorId >= 0) ? _colorLibrary.GetStudioColorForLDrawCode(ldrawColorId) : null;
                    var quantity = partInfo.TotalQuantity;
                    // The result of the lookup is ignored, and the URL is formatted from whatever
                    // value comes back.
                    _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL,
                        out var itemImageURL);
                    // Minifigures use a template without a color, so every color of a minifigure
                    // shares one image.
                    var imageURL = inventoryEntryVariant.Item.ItemType == ItemType.MINIFIG
                        ? string.Format(MinifigureImageURLTemplate, itemImageURL,
                            inventoryEntryVariant.Item.ItemNumber)
                        : string.Format(PartImageURLTemplate, itemImageURL, blColorId,
                            inventoryEntryVariant.Item.ItemNumber);
                    
                    _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL, out var partCatalogURL);
                    var catalogURL = inventoryEntryVariant.Item.ItemType == ItemType.MINIFIG ? string.Format(MinifigureCatalogURLTemplate, partCatalogURL, inventoryEntryVariant.Item.ItemNumber) : string.Format(PartCatalogURLTemplate, partCatalogURL, inventoryEntryVariant.Item.ItemNumber, blColorId);
                    var isUndetermined = (inventoryEntryVariant.Item.ItemName.Contains(UndeterminedPartSubString));
                    // Only the description is HTML-decoded; the undetermined check above uses the
                    // raw name.
                    var partDescription = HttpEncoder.HtmlDecode(inventoryEntryVariant.Item.ItemName);
                    
                    partDictionary.Add(key, new LEGOSetPartInfo
                    {
                        BLItemNumber = inventoryEntryVariant.Item.ItemNumber,
                        LDrawItemNumber = ldrawName,
                        PartDescription = partDescription,
                        ItemType = inventoryEntryVariant.Item.ItemType,
                        IsSticker = partInfo.IsSticker,
                        ColorName = studioColor?.ColorName,
                        BLColorID = blColorId,
                        LDrawColorID = ldrawColorId,
                        Quantity = quantity,
                        ImageURL = imageURL,
                        CatalogURL = catalogURL,
                        IsUndetermined = isUndetermined
                    });
                }
            }

            return partDictionary.Values.ToArray();
        }

        /// <summary>
        /// Sums TotalQuantity over the same enumeration that FlattenInventory merges, so for the
        /// same inputs it equals the total Quantity of that method's result, without building the
        /// entries.
        /// </summary>
        public int GetFlattenedPartCountForInventory(InventoryItem inventory, LEGOSetPartOutOptions options)
        {
            var count = 0;
            foreach (var partInfo in LEGOSetUtility.EnumerateInventory(inventory, options, _partInfoMapper))
            {
                count += partInfo.TotalQuantity;
            }
            
            return count;
        }
    }
}
