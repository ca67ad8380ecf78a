/*
 * Maps UserModelCustomPart properties to the keys strDescription, idColor and nQty, and names that
 * type through ForType.
 */
using Studio.NorveVik.Models.Gallery;
using System;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class UserModelCustomPartMapper : BaseMapper<UserModelCustomPart>
    {
        public override Type ForType => typeof(UserModelCustomPart);
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                // The dictionary is built anew on each read, so callers may modify it freely.
                var p = new Dictionary<string, string>();
                p.Add("Description", "strDescription");
                p.Add("ColorID", "idColor");
                p.Add("Quantity", "nQty");
                return p;
            }
        }
    }
}
