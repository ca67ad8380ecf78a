/*
 * Appends the entries of a dictionary to a URL as a query string. The separator depends on whether
 * the URL already has a query, and each value is escaped.
 */
using System.Collections.Generic;
using System.Text;

namespace Studio.NorveVik
{
    public static class UrlHelper
    {
        public static string AddQueryParamsToURL(string url, Dictionary<string, string> parameters)
        {
            // An empty dictionary returns the URL unchanged. A null one throws
            // NullReferenceException here.
            if (parameters.Count == 0)
            {
                return url;
            }

            var urlBuilder = new StringBuilder(url.Length + (parameters.Count * 4));

            urlBuilder.Append(url);
            // Uses '?' if the URL has no query yet, or '&' to extend an existing one.
            urlBuilder.Append(url.IndexOf('?') == -1 ? '?' : '&');

            foreach (string param in parameters.Keys)
            {
                urlBuilder.Append(param);
                urlBuilder.Append('=');
                // Only values are escaped with Uri.EscapeUriString; keys are appended as given.
                urlBuilder.Append(System.Uri.EscapeUriString(parameters[param]));
                urlBuilder.Append('&');
            }

            // Drops the trailing '&', so "u" with {a:1, b:2} becomes "u?a=1&b=2".
            urlBuilder.Length--;

            return urlBuilder.ToString();
        }
    }
}
