/*
 * Catalog item in one color, read from the keys dmItem, idColor and dmImg; Image is a struct, so
 * it is never null.
 */
using Newtonsoft.Json;

using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Catalog
{
    public class CatalogItemWithColor
    {
        [JsonProperty("dmItem")]
        public CatalogItemBasic ItemBasic { get; set; }

        [JsonProperty("idColor")]
        public int Color { get; set; }

        [JsonProperty("dmImg")]
        public CatalogItemImage Image { get; set; }
    }
}
