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
    public struct CatalogItemImage
    {
        [JsonProperty("idImg")]
        public int ImageId { get; set; }

        [JsonIgnore]
        public string ImageUrl
        {
            get
            {
                if(ImageId > 0)
                    return $"https://img.privinex.com/ItemImage/EXTN/{ImageId}.png";
                else
                    return $"https://img.privinex.com/ItemImage/{ItemTypeStr}N/{Color}/{ItemNumberFull}.png";
            }
        }

        [JsonIgnore]
        public string ThumbnailUrl
        {
            get
            {
                if (ImageId > 0)
                    return $"https://img.privinex.com/ItemImage/EXTT/{ImageId}.t2.png";
                return $"https://img.privinex.com/ItemImage/{ItemTypeStr}T/{Color}/{ItemNumberFull}.t2.png";
            }
        }

        [JsonProperty("typeItem")]
        public string ItemTypeStr;

        [JsonProperty("strItemNoFull")]
        public string ItemNumberFull;

        [JsonProperty("idColor")]
        public int Color;
    }
}
