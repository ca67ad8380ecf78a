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
    public class ItemKnownColors
    {
        /// <summary>
        /// The identifier for an item - component part, minifigure, etc. (e.g. 3001a)
        /// </summary>
        public string Id { get; set; }
        public Color[] Colors { get; set; }
    }
}
