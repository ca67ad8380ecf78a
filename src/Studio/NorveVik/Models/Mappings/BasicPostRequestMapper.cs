/*
 * Gives the key for each BasicPostRequest property, for use by BaseMapper.
 */
using Studio.NorveVik.Models.Gallery;
using System.Collections.Generic;

namespace Studio.NorveVik.Models.Mappings
{
    public class BasicPostRequestMapper : BaseMapper<BasicPostRequest>
    {
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                // A new dictionary is built on every read, so a caller that edits it cannot change
                // later reads.
                var p = new Dictionary<string, string>();
                p.Add("Name", "name");
                p.Add("Controller", "controller");
                p.Add("Method", "method");
                p.Add("Parameters", "params");
                return p;
            }
        }
    }
}
