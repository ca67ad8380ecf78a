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
    public class ItemPhysicalInfo
    {
        public string ItemNumber { get; set; }
        public string Name { get; set; }
        public decimal Weight { get; set; }
        public decimal DimensionX { get; set; }
        public decimal DimensionY { get; set; }
        public decimal DimensionZ { get; set; }
    }
}
