#if UNITY_5_3_OR_NEWER
using UnityEngine;
#endif

using Newtonsoft.Json;

using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Affiliate
{
    public class PriceGuide
    {
        public Item item { get; set; }
        public int ColorId { get; set; }
        public PriceDetail InventoryNew { get; set; }
        public PriceDetail InventoryUsed { get; set; }
        public PriceDetail OrderedNew { get; set; }
        public PriceDetail OrderedUsed { get; set; }
    }
}
