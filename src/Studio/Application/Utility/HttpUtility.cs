/*
 * Parses a query string such as a=1&b=2 into a NameValueCollection. It splits on '&' into span
 * ranges, then splits each pair at its first '=' and URL-unescapes both sides.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Studio.Common;
using UnityEngine.Networking;

namespace Studio.Application.Utility
{
    public static class HttpUtility
    {
        public static NameValueCollection ParseQueryString(string query)
        {
            var nameValueCollection = new NameValueCollection();

            ReadOnlySpan<char> q = query;
            // The ranges live on the stack, with room for 20 pairs.
            Span<Range> results = stackalloc Range[20];

            var count = StringUtility.Split(q, '&', StringSplitOptions.None, results);

            for (var i = 0; i < count; i++)
            {
                var range = results[i];
                var kvSpan = q[range.Start..range.End];
                var pos = kvSpan.IndexOf('=');
                // pos > 0 drops pairs with no '=' or an empty name such as '=x'. 'a=' is kept with
                // an empty value, and 'a=b=c' gives the value 'b=c'.
                if (pos > 0)
                {
                    var key = UnityWebRequest.UnEscapeURL(kvSpan[0..pos].ToString());
                    var value = UnityWebRequest.UnEscapeURL(kvSpan[(pos + 1)..].ToString());
                    nameValueCollection.Add(key, value);
                }
            }
            return nameValueCollection;
        }
    }
}
