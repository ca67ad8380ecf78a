/*
 * Maps Visitor.Id to the key VisitorId, so the property and its key differ; the dictionary is
 * rebuilt on each read.
 */
using System.Collections.Generic;
using Studio.NorveVik.Models.NPS;

namespace Studio.NorveVik.Models.Mappings
{
    public class VisitorMapper : BaseMapper<Visitor>
    {
        public override Dictionary<string, string> MappedProperties
        {
            get
            {
                var p = new Dictionary<string, string>();
                p.Add("Id", "VisitorId");
                return p;
            }
        }
    }
}
