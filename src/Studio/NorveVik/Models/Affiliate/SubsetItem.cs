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
    public struct SubsetItem
    {
        public Item Item { get; set; }

        /// <summary>
        /// Color ID
        /// </summary>
        public int ColorId { get; set; }

        /// <summary>
        /// Quantity specified in one set
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Extra quantity. Extra parts are parts that inventory creator specified as extra parts that may not be included with the set
        /// </summary>
        public int ExtraQuantity { get; set; }

        /// <summary>
        /// Indicates if the part is an alternate match to the main part (Alternate Parts) or not (Matching Parts)
        /// </summary>
        public bool IsAlternate { get; set; }

        /// <summary>
        /// Indicates if the part is a counter-part or not
        /// </summary>
        public bool IsCounterpart { get; set; }

        public SubsetItem[] SubParts { get; set; }
    }
}
