/*
 * Supplies the list order and the user-facing labels for the two export format versions, with v5.0
 * listed first, then v9.0. An extension method turns a version into its label and returns an empty
 * string for any other value.
 */
using Studio.DataModel.Export;

namespace Studio.Presentation.UI.Configuration
{
    public static class LxfmlEnumConfiguration
    {
        public static readonly LXFMLVersion[] LxfmlVersionOrder = { LXFMLVersion.Version50, LXFMLVersion.Version90 };
        
        public const string LxfmlVersion50DisplayName = "Legacy LDD compatible (v5.0)";
        public const string LxfmlVersion90DisplayName = "All other uses (v9.0)";

        public static string ToDisplayName(this LXFMLVersion value) => value switch
        {
            LXFMLVersion.Version50 => LxfmlVersion50DisplayName,
            LXFMLVersion.Version90 => LxfmlVersion90DisplayName,
            _ => string.Empty
        };
    }
}
