using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Studio.NorveVik.Models.Wanted
{
    /// <summary>
    /// The result of a wanted list search. No caller reads single fields of it, so every field the
    /// server sends is kept by name.
    /// </summary>
    public class WantedSearchResult
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; } = new Dictionary<string, JToken>();
    }
}
