/*
 * Maps the seven UserModelPart properties to their keys and reports the type through ForType; the
 * two image properties map to imgDefault and imgLegacyLarge, and their values have the
 * UserModelPartImage type that UserModelPartImageMapper covers.
 */
using Studio.NorveVik.Models.Gallery;
using System;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class UserModelPartMapper : BaseMapper<UserModelPart>
    {
        public override Type ForType => typeof(UserModelPart);
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                var p = new Dictionary<string, string>();
                p.Add("ItemID", "idItem");
                p.Add("ItemType", "typeItem");
                p.Add("ItemNumber", "strItemNo");
                p.Add("AlternateNumbers", "strAltNo");
                p.Add("ItemName", "strItemName");
                p.Add("DefaultImage", "imgDefault");
                p.Add("LegacyLargeImage", "imgLegacyLarge");
                return p;
            }
        }
    }
}
