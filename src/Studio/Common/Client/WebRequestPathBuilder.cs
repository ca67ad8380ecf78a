using System;
using System.Collections.Generic;

namespace Studio.Common.Client
{
    /// <summary>
    /// Builds a URL by filling path placeholders and appending query pairs to a base URL.
    /// </summary>
    public class WebRequestPathBuilder
    {
        private string _url;
        private string _query = string.Empty;

        /// <param name="url">Base url.</param>
        public WebRequestPathBuilder(string url)
        {
            _url = url;
        }

        /// <summary>
        /// Add path parameters. They replace the path section "/pet/{petId}" with "/pet/5".
        /// </summary>
        /// <param name="parameters">Parameters where the key is the section to be replaced (in the example above: petId) and the value its replacement.</param>
        public void AddPathParameters(Dictionary<string, string> parameters)
        {
            foreach (var path in parameters)
            {
                // Replace swaps every occurrence, and the value is escaped. For example, {"petId":
                // "a b"} turns "/pet/{petId}" into "/pet/a%20b". Placeholders with no matching key
                // stay in the URL.
                _url = _url.Replace($"{{{path.Key}}}", Uri.EscapeDataString(path.Value));
            }
        }

        /// <summary>
        /// Add query parameters.
        /// </summary>
        /// <param name="parameters">The parameters to add.</param>
        public void AddQueryParameters(Multimap<string, string> parameters)
        {
            // Only values are escaped, not keys. Each value of a key becomes its own pair, so
            // "tag" with "x" and "y" gives "?tag=x&tag=y". A second call appends to the existing
            // query.
            foreach (var query in parameters)
            {
                foreach (var value in query.Value)
                {
                    var divider = _query.Length == 0 ? '?' : '&';

                    // first addition should start with '?', all subsequent additions should instead use '&' since it's already begun with '?'
                    _query = $"{_query}{divider}"+query.Key+"="+Uri.EscapeDataString(value);
                }
            }
        }

        /// <summary>
        /// Get the full url.
        /// </summary>
        /// <returns>The full path with all replaced parameters and query parameters.</returns>
        public string GetFullUri()
        {
            return _url + _query;
        }
    }
}
