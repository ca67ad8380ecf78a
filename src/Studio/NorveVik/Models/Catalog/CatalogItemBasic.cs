#if UNITY_5_3_OR_NEWER
using UnityEngine;
#endif

using Newtonsoft.Json;

using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Catalog
{
    public class CatalogItemBasic
    {
        [JsonProperty("idItem")]
        public int ItemId { get; set; }

        [JsonProperty("typeItem")]
        public string ItemTypeStr { get; set; }
        [JsonIgnore]
        public BLItemType ItemType => BLItemTypeExtension.FromLetter(ItemTypeStr[0]);

        [JsonProperty("strItemNo")]
        public string ItemNumber { get; set; }

        [JsonProperty("strItemNoFull")]
        public string ItemNumberFull { get; set; }

        /// <summary>
        /// Alternative / older number used to catalogue the item
        /// </summary>
        [JsonProperty("strAltNo")]
        public string AltItemNumber { get; set; }

        [JsonProperty("strItemName")]
        public string ItemName { get; set; }

        [JsonProperty("strItemNameSort")]
        public string ItemNameSort { get; set; }

        [JsonProperty("strDescription")]
        public string Description { get; set; }

        [JsonProperty("statusItem")]
        public string ItemStatus { get; set; }

        [JsonProperty("strCatStr")]
        public string Category { get; set; }

        [JsonProperty("strCatExtStr")]
        public string CategoryExt { get; set; }

        [JsonProperty("strCatStrV2")]
        public string CategoryV2 { get; set; }

        [JsonProperty("nYear")]
        public int Year { get; set; }

        [JsonProperty("nYearTo")]
        public int YearTo { get; set; }

        [JsonProperty("nSalesTaxCode")]
        public int SalesTaxCode { get; set; }

        [JsonProperty("nVatCode")]
        public int VATCode { get; set; }

        [JsonProperty("nSetCnt")]
        public int ContainedSetCount { get; set; }

        [JsonProperty("nPartCnt")]
        public int ContainedPartCount { get; set; }

        [JsonProperty("nFigCnt")]
        public int ContainedFigureCount { get; set; }

        [JsonProperty("nGearCnt")]
        public int ContainedGearCount { get; set; }

        [JsonProperty("nBookCnt")]
        public int ContainedBookCount { get; set; }

        [JsonProperty("nAppearsInCnt")]
        public int AppearsInCount { get; set; }

        [JsonProperty("bColorEnabled")]
        public bool HasColor { get; set; }

        [JsonProperty("idColorDefault")]
        public int DefaultColorId { get; set; }

        [JsonProperty("imgDefault")]
        public CatalogItemImage Image { get; set; }

        [JsonProperty("idUserCredit")]
        public int UserCreditId { get; set; }

        [JsonProperty("skUsernameCredit")]
        public string UsernameCredit { get; set; }
    }
}
