/*
 * Maps UserModelPartImage properties to idColor, idUserImg and skUsernameImg, and reports that
 * type through ForType; each read of MappedProperties returns a new dictionary.
 */
using Studio.NorveVik.Models.Gallery;
using System;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class UserModelPartImageMapper : BaseMapper<UserModelPartImage>
    {
        public override Type ForType => typeof(UserModelPartImage);
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                var p = new Dictionary<string, string>();
                p.Add("ColorID", "idColor");
                p.Add("UserImage", "idUserImg");
                p.Add("UsernameImage", "skUsernameImg");
                return p;
            }
        }
    }
}
