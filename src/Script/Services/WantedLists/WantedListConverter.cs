/*
 * Turns a part-quantity map into a WantedList of PriviNex part items. Each part's item number
 * comes from its model's part info, or from the part info service by part name when the part has
 * no model, and otherwise from the model's custom number. Parts with none of these are counted as
 * unknown and left out of the items.
 */
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using UnityEngine;
using ItemType = Script.DataModels.ItemType;

namespace Script.Services.WantedLists
{
    public class WantedListConverter : IWantedListConverter
    {
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoService _partInfoMapper;

        public WantedListConverter(IColorLibrary colorLibrary, IPartInfoService partInfoMapper)
        {
            _colorLibrary = colorLibrary;
            _partInfoMapper = partInfoMapper;
        }

        /// <summary>
        /// Parts with no PriviNex item number are left out and counted in NumberOfUnknownItems.
        /// </summary>
        public WantedList ConvertToWantedList(Dictionary<LDrawPart, int> partQuantities, string name)
        {
            var wantedItems = GenerateWantedItems(partQuantities, out var unknownPartCount);

            return new WantedList() {Name = name, NumberOfUnknownItems = unknownPartCount, Items = wantedItems};
        }

        // Populate the WantedItems DTOs
        private List<WantedItem> GenerateWantedItems(Dictionary<LDrawPart, int> modelPartsMapping, out int unknownPartCount)
        {
            var wantedItems = new List<WantedItem>();
            unknownPartCount = 0;
            foreach (var (part, quantity) in modelPartsMapping)
            {
                // A part without a model is looked up by its part name, and the first mapping
                // found is used.
                var mappingInfo = part.Model != null
                    ? part.Model.PartInfo
                    : _partInfoMapper.GetFirstMappingInfoFromLDraw(part.PartName);
                string itemNo = null;

                if (mappingInfo != null && !string.IsNullOrEmpty(mappingInfo.BLItemNo))
                {
                    itemNo = mappingInfo.BLItemNo;
                }
                else if (!string.IsNullOrEmpty(part.Model?.CustomBLItemNo))
                {
                    // This is needed for the case when user uses model templates
                    itemNo = part.Model.CustomBLItemNo;
                }
                else
                {
                    // Unknown parts add nothing to the items, but their count is reported so the
                    // list can show how many were left out.
                    unknownPartCount++;
                    continue;
                }

                // The color is converted from the part's LDraw color code. Each map entry becomes
                // its own item, so two entries with the same number and color produce two items.
                var colorId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
                var itemDto = new WantedItem()
                {
                    ItemType = ItemType.Part,

                    ItemNumber = itemNo,
                    ColorId = colorId,
                    Quantity = quantity
                };

                wantedItems.Add(itemDto);
            }

            return wantedItems;
        }
    }
}
