/*
 * Maps UserModelList properties to nTotalCnt, nStartIdx and arrModels; the dictionary is rebuilt
 * on each read, and no ForType override is given here.
 */
using Studio.NorveVik.Models.Gallery;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class UserModelListMapper : BaseMapper<UserModelList>
    {
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                var p = new Dictionary<string, string>();
                p.Add("TotalCount", "nTotalCnt");
                p.Add("StartIndex", "nStartIdx");
                p.Add("Models", "arrModels");
                return p;
            }
        }
    }
}
