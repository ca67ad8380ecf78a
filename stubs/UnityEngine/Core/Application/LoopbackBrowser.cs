// Stand-in for the system browser that the engine's Application.OpenURL hands an address to, for
// addresses on this machine only: it follows the address as a browser would (GET, redirects, and a
// page that submits its form on load posts that form) and logs each page. Other addresses are only logged.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class LoopbackBrowser
    {
        private static readonly Regex s_Form = new Regex("<body[^>]*onload=\"document\\.forms\\[0\\]\\.submit\\(\\)\"[^>]*>\\s*<form[^>]*method=\"post\"[^>]*action=\"([^\"]*)\"[^>]*>(.*?)</form>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_Input = new Regex("<input[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\"", RegexOptions.IgnoreCase);

        public static void Open(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback && (uri.Scheme == "http" || uri.Scheme == "https"))
            {
                Task.Run(() => FollowAsync(uri));
            }
        }

        private static async Task FollowAsync(Uri uri)
        {
            try
            {
                using var client = new HttpClient();
                using var response = await client.GetAsync(uri);
                var page = await response.Content.ReadAsStringAsync();
                Debug.Log($"[browser] GET {uri} -> {(int)response.StatusCode} {response.RequestMessage.RequestUri}");
                var form = s_Form.Match(page);
                if (!form.Success)
                {
                    return;
                }
                var action = new Uri(response.RequestMessage.RequestUri, WebUtility.HtmlDecode(form.Groups[1].Value));
                var fields = new List<KeyValuePair<string, string>>();
                foreach (Match input in s_Input.Matches(form.Groups[2].Value))
                {
                    fields.Add(new KeyValuePair<string, string>(WebUtility.HtmlDecode(input.Groups[1].Value), WebUtility.HtmlDecode(input.Groups[2].Value)));
                }
                if (!action.IsLoopback)
                {
                    return;
                }
                using var posted = await client.PostAsync(action, new FormUrlEncodedContent(fields));
                Debug.Log($"[browser] POST {action} -> {(int)posted.StatusCode} {posted.RequestMessage.RequestUri}");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[browser] {uri}: {e.Message}");
            }
        }
    }
}
