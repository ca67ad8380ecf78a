using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Studio.Common.Client
{
    /// <summary>
    /// A container for generalized request inputs.
    /// This type allows consumers to extend the request functionality
    /// when making API calls.
    /// </summary>
    public class RequestOptions
    {
        /// <summary>
        /// Parameters to be placed into the Path.
        /// </summary>
        public Dictionary<string, string> PathParameters { get; set; }

        /// <summary>
        /// Parameters to be sent as Query.
        /// Note that query parameters are an un-ordered set and
        /// are sorted using their string value.
        /// </summary>
        public Multimap<string, string> QueryParameters { get; set; }

        /// <summary>
        /// Header parameters to be applied to to the request.
        /// Keys may have 1 or more values associated.
        /// </summary>
        public Multimap<string, string> HeaderParameters { get; set; }

        /// <summary>
        /// Parameters to be applied as Form content.
        /// </summary>
        public Dictionary<string, string> FormParameters { get; set; }

        /// <summary>
        /// File parameters to be sent as multipart/form-data fields.
        /// </summary>
        public Dictionary<string, Stream> FileParameters { get; set; }

        /// <summary>
        /// Cookie parameters, not to be confused with header parameters with the scheme "Cookie".
        /// Cookie parameters may have a single value, but can be multi-valued when supported by the server.
        /// </summary>
        public List<Cookie> Cookies { get; set; }

        /// <summary>
        /// Data detected to be transferred in the body.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Every collection starts empty rather than null, so callers can add entries straight away
        /// and builders can iterate them without null checks.
        /// </summary>
        public RequestOptions()
        {
            // Keys are placeholder names without braces, as WebRequestPathBuilder expects.
            PathParameters = new Dictionary<string, string>();
            QueryParameters = new Multimap<string, string>();
            HeaderParameters = new Multimap<string, string>();
            FormParameters = new Dictionary<string, string>();
            FileParameters = new Dictionary<string, Stream>();
            // The client handler turns off automatic cookies, so cookies reach the server only if
            // a header is built from this list.
            Cookies = new List<Cookie>();
        }
    }
}
