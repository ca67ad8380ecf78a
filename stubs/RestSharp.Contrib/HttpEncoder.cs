// Stand-in for RestSharp.Contrib.HttpEncoder (old RestSharp's copy of the web encoder): HTML decoding
// is handed on to System.Net.WebUtility.
using System.Net;

namespace RestSharp.Contrib
{
    public class HttpEncoder
    {
        // Turns character references (&amp;, &#39;, &#x27;, ...) back into characters; null stays null.
        public static string HtmlDecode(string s)
        {
            return WebUtility.HtmlDecode(s);
        }
    }
}
