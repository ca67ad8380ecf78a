using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Studio.NorveVik.Models.MyCollection
{
    /// <summary>
    /// An item of the user's collection. No caller reads single fields of it, so every field the
    /// server sends is kept by name.
    /// </summary>
    public class MyCollectionItem
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
