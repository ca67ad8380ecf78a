/*
 * Maps MultiPostRequest.FetchList to the key fetch_list; the getter builds a new dictionary each
 * time it is read.
 */
using Studio.NorveVik.Models.Gallery;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class MultiPostRequestMapper: BaseMapper<MultiPostRequest>
    {
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                var p = new Dictionary<string, string>();
                p.Add("FetchList", "fetch_list");
                return p;
            }
        }
    }
}
