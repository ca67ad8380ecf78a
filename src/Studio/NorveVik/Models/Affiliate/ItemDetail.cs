using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Studio.NorveVik.Models.Affiliate
{
    /// <summary>
    /// A catalog item as the store API describes it. No caller reads single fields of it, so every
    /// field the server sends is kept by name.
    /// </summary>
    public class ItemDetail
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
