/*
 * Maps UserModelPartWithColor to dmItem, idColor, dmImg and nMatchedColorCnt, and reports the type
 * through ForType; dmItem and dmImg hold nested objects, a UserModelPart and a UserModelPartImage.
 */
using Studio.NorveVik.Models.Gallery;
using System;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class UserModelPartWithColorMapper : BaseMapper<UserModelPartWithColor>
    {
        public override Type ForType => typeof(UserModelPartWithColor);
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                var p = new Dictionary<string, string>();
                p.Add("Part", "dmItem");
                p.Add("ColorID", "idColor");
                p.Add("Image", "dmImg");
                p.Add("MatchedColorCount", "nMatchedColorCnt");
                return p;
            }
        }
    }
}
