/*
 * Maps each set sort option to the text shown for it, and fixes the order in which those options
 * are listed. Any value without a mapping gets an empty display name.
 */
using Studio.DataModel.BackendData;

namespace Studio.Presentation.UI.Configuration
{
    public static class LEGOSetEnumConfiguration
    {
        public static readonly LEGOSetSortType[] LEGOSetSortTypeOrder =
        {
            LEGOSetSortType.Name,
            LEGOSetSortType.ReleaseYear,
            LEGOSetSortType.PartCount,
        };
        
        public const string SortTypeSetNameDisplayName = "Set name";
        public const string SortTypePartCountDisplayName = "Part count";
        public const string SortTypeReleaseYearDisplayName = "Release year";

        /// <summary>
        /// Name, part count and release year each map to their constant; any other value falls
        /// through to an empty string.
        /// </summary>
        public static string ToDisplayName(this LEGOSetSortType value) => value switch
        {
            LEGOSetSortType.Name => SortTypeSetNameDisplayName,
            LEGOSetSortType.PartCount => SortTypePartCountDisplayName,
            LEGOSetSortType.ReleaseYear => SortTypeReleaseYearDisplayName,
            _ => string.Empty
        };
    }
}
