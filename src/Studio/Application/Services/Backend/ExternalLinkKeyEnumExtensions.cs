/*
 * Reads the DescriptionAttribute text on an ExternalLinkKeyEnum member by reflection on its field,
 * and returns an empty string when the member has no such attribute.
 */
using System.ComponentModel;

namespace Studio.Application.Services.Backend
{
    public static class ExternalLinkKeyEnumExtensions
    {
        public static string ToDescriptionString(this ExternalLinkKeyEnum val)
        {
            var attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
                return string.Empty;
            
            return attributes[0].Description;
        }
    }
}
