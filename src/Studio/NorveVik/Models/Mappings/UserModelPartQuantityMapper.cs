/*
 * Maps UserModelPartQuantity to dmItem and nQty; PartWithColor reads dmItem, the same key that
 * UserModelPartWithColorMapper uses for Part one level further in.
 */
using Studio.NorveVik.Models.Gallery;
using System;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class UserModelPartQuantityMapper : BaseMapper<UserModelPartQuantity>
    {
        public override Type ForType => typeof(UserModelPartQuantity);
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                var p = new Dictionary<string, string>();
                p.Add("PartWithColor", "dmItem");
                p.Add("Quantity", "nQty");
                return p;
            }
        }
    }
}
