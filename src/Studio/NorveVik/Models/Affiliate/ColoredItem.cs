#if UNITY_5_3_OR_NEWER || !NET_STANDARD_2_1
using UnityEngine;
#endif

using Newtonsoft.Json;

using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Affiliate
{
    public class ColoredItem
    {
        /// <summary>
        /// Catalog item
        /// </summary>
        public ItemBase Item { get; set; }

        /// <summary>
        /// Color ID number
        /// </summary>
        public int ColorId { get; set; }
    }
}
