using System.Collections.Generic;
using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik.Models.Mappings
{
    /// <summary>
    /// Map of <see cref="UserModel"/>: its properties keep their own names on the wire, so the map
    /// starts empty and the detail mapper adds the detail-only names to it.
    /// </summary>
    public class UserModelMapper : BaseMapper<UserModel>
    {
        public override Dictionary<string, string> MappedProperties => new Dictionary<string, string>();
    }
}
