/*
 * Builds an OAuth 1.0a Authorization header for each request. The public method draws a random
 * nonce and the current Unix time in seconds, then passes them to the private overload. That
 * overload collects the fixed oauth parameters, adds the request's query pairs, sorts and joins
 * them, and signs the base string with HMAC-SHA1 keyed by both secrets. It then lists the oauth
 * parameters plus the signature in the header. The four credentials are fixed at construction, so
 * one instance serves one token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Studio.NorveVik.OAuth
{
    /// <summary>
    /// Signs requests with OAuth 1.0a (HMAC-SHA1, RFC 5849) from the consumer key and secret and
    /// the access token and secret.
    /// </summary>
    public class Manager
    {
        private const string k_SignatureMethod = "HMAC-SHA1";
        private const string k_Version = "1.0";

        private readonly string _consumerKey;
        private readonly string _consumerSecret;
        private readonly string _token;
        private readonly string _tokenSecret;

        public Manager(string consumerKey, string consumerSecret, string token, string tokenSecret)
        {
            // Null credentials become empty strings, so every parameter holds a string.
            _consumerKey = consumerKey ?? string.Empty;
            _consumerSecret = consumerSecret ?? string.Empty;
            _token = token ?? string.Empty;
            _tokenSecret = tokenSecret ?? string.Empty;
        }

        /// <summary>
        /// The value of the Authorization header for one request: a fresh nonce and timestamp, and
        /// the signature over the method, the URL without query and all oauth and query parameters.
        /// </summary>
        public string GenerateAuthorizationHeader(string url, string httpMethod)
        {
            // The "N" format gives 32 hex digits without hyphens, so the nonce needs no encoding.
            var nonce = Guid.NewGuid().ToString("N");
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            return GenerateAuthorizationHeader(url, httpMethod, nonce, timestamp);
        }

        private string GenerateAuthorizationHeader(string url, string httpMethod, string nonce, string timestamp)
        {
            // A relative or malformed URL throws UriFormatException here, before anything is
            // signed.
            var uri = new Uri(url);
            // Ordinal ordering keeps the header's parameters in the byte order of their names.
            var oauthParameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "oauth_consumer_key", _consumerKey },
                { "oauth_nonce", nonce },
                { "oauth_signature_method", k_SignatureMethod },
                { "oauth_timestamp", timestamp },
                { "oauth_token", _token },
                { "oauth_version", k_Version }
            };

            // Pairs are encoded before sorting, so the order is that of the encoded text. Equal
            // names are ordered by value, e.g. ?x=b&x=a is signed as x=a&x=b.
            var signatureParameters = oauthParameters
                .Select(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)))
                .Concat(ParseQuery(uri.Query))
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value);

            var baseUrl = uri.GetLeftPart(UriPartial.Path);
            // The joined parameters are encoded a second time, so each "=" and "&" inside them
            // appears as %3D and %26 in the base string.
            var signatureBase = httpMethod.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" +
                                Encode(string.Join("&", signatureParameters));
            // Both encoded secrets are joined by "&"; with no token secret the key ends in "&".
            var key = Encode(_consumerSecret) + "&" + Encode(_tokenSecret);

            string signature;
            // ASCII suffices because, apart from the method name, both strings hold only
            // percent-encoded characters.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }

            // Added only after signing, so the signature is not part of its own base string. The
            // sorted dictionary places it between oauth_nonce and oauth_signature_method.
            oauthParameters.Add("oauth_signature", signature);
            // Query parameters are signed but never put in the header. Each name and value is
            // encoded and quoted, and the pairs are joined by commas without spaces.
            return "OAuth " + string.Join(",", oauthParameters.Select(p => $"{Encode(p.Key)}=\"{Encode(p.Value)}\""));
        }

        /// <summary>
        /// Query pairs of the URL, decoded and encoded again the OAuth way.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, string>> ParseQuery(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                yield break;
            }

            // A '+' is read as a space before unescaping, so a=b+c is signed as a=b%20c.
            foreach (var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                // A pair without "=" becomes a name with an empty value, e.g. ?flag is signed as
                // flag=.
                var name = separator < 0 ? pair : pair.Substring(0, separator);
                var value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                yield return new KeyValuePair<string, string>(
                    Encode(Uri.UnescapeDataString(name.Replace('+', ' '))),
                    Encode(Uri.UnescapeDataString(value.Replace('+', ' '))));
            }
        }

        /// <summary>
        /// Percent-encoding of RFC 3986: everything but letters, digits and "-._~".
        /// </summary>
        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
