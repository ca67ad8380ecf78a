using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Studio.Common.Client
{
    /// <summary>
    /// Helpers the generated API classes call to turn parameters into strings and to choose the
    /// Content-Type and Accept headers.
    /// </summary>
    public static class ClientUtils
    {
        private static readonly Regex s_JsonMimeRegex =
            new Regex(@"(?i)^(application/json|[^;/ \t]+/[^;/ \t]+[+]json)[ \t]*(;.*)?$", RegexOptions.Compiled);

        /// <summary>
        /// Turns one parameter into query/header pairs. With the "multi" collection format each
        /// element of a collection becomes its own pair; otherwise the value is one string
        /// (collections joined with commas).
        /// </summary>
        public static Multimap<string, string> ParameterToMultiMap(string collectionFormat, string name, object value,
            IAPIClientConfiguration configuration = null)
        {
            var parameters = new Multimap<string, string>();

            if (value is ICollection collection && collectionFormat == "multi")
            {
                foreach (var item in collection)
                {
                    parameters.Add(name, ParameterToString(item, configuration));
                }
            }
            else
            {
                parameters.Add(name, ParameterToString(value, configuration));
            }

            return parameters;
        }

        /// <summary>
        /// Formats a parameter for a URL or header: dates in the configuration's format
        /// (ISO 8601 by default), booleans lower case, enums by their EnumMember value, collections
        /// comma-separated, numbers with the invariant culture.
        /// </summary>
        public static string ParameterToString(object obj, IAPIClientConfiguration configuration = null)
        {
            var dateTimeFormat = string.IsNullOrEmpty(configuration?.DateTimeFormat)
                ? "o"
                : configuration.DateTimeFormat;

            switch (obj)
            {
                case null:
                    return string.Empty;
                case string text:
                    return text;
                case DateTime dateTime:
                    return dateTime.ToString(dateTimeFormat, CultureInfo.InvariantCulture);
                case DateTimeOffset dateTimeOffset:
                    return dateTimeOffset.ToString(dateTimeFormat, CultureInfo.InvariantCulture);
                case bool boolean:
                    return boolean ? "true" : "false";
                case Enum enumValue:
                    return EnumToString(enumValue);
                case ICollection collection:
                    return string.Join(",", collection.Cast<object>().Select(item => ParameterToString(item, configuration)));
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(obj, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The EnumMember value of an enum field when it has one, its name otherwise.
        /// </summary>
        private static string EnumToString(Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            var attribute = field?.GetCustomAttribute<EnumMemberAttribute>();
            return attribute?.Value ?? name;
        }

        /// <summary>
        /// Picks the request Content-Type: null when none is offered, a JSON type when one is
        /// offered, otherwise the first.
        /// </summary>
        public static string SelectHeaderContentType(string[] contentTypes)
        {
            if (contentTypes == null || contentTypes.Length == 0)
            {
                return null;
            }

            foreach (var contentType in contentTypes)
            {
                if (IsJsonMime(contentType))
                {
                    return contentType;
                }
            }

            return contentTypes[0];
        }

        /// <summary>
        /// Picks the Accept header: null when none is offered, "application/json" when it is
        /// among them, otherwise all of them comma-separated.
        /// </summary>
        public static string SelectHeaderAccept(string[] accepts)
        {
            if (accepts == null || accepts.Length == 0)
            {
                return null;
            }

            if (accepts.Contains("application/json", StringComparer.OrdinalIgnoreCase))
            {
                return "application/json";
            }

            return string.Join(",", accepts);
        }

        /// <summary>
        /// True for application/json, any type with a +json suffix, with or without parameters.
        /// </summary>
        public static bool IsJsonMime(string mime)
        {
            if (string.IsNullOrWhiteSpace(mime))
            {
                return false;
            }

            return s_JsonMimeRegex.IsMatch(mime) || mime.Equals("application/json-patch+json", StringComparison.OrdinalIgnoreCase);
        }
    }
}
