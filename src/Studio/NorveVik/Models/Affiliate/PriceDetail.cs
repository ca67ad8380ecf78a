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
    public class PriceDetail
    {
        public int UnitQuantity { get; set; }
        public int TotalQuantity { get; set; }
        public decimal MinPrice { get; set; }
        public decimal MaxPrice { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal TotalQuantityPrice { get; set; }
    }
}
