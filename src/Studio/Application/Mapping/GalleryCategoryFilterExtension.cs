/*
 * Gives each gallery category filter its English display label. The labels are also public
 * constants, so other code can use the same text without calling the mapper.
 */
using Studio.DataModel.BackendData;

namespace Studio.Application.Mapping
{
    public static class GalleryCategoryFilterExtension
    {
        /// <summary>
        /// These are compile-time constants, so any assembly that references them copies the text
        /// when it is built. Changing one means rebuilding those callers, or they keep the old
        /// text.
        /// </summary>
        public const string CategoryFilterStaffPicksDisplayName = "Staff Picks";
        public const string CategoryFilterPopularDisplayName = "Popular";
        public const string CategoryFilterVehicleDisplayName = "Vehicle";
        public const string CategoryFilterSpaceDisplayName = "Space";
        public const string CategoryFilterMechaDisplayName = "Mecha";
        public const string CategoryFilterBuildingDisplayName = "Building";
        public const string CategoryFilterAnimalDisplayName = "Animal";
        public const string CategoryFilterCharacterDisplayName = "Character";
        public const string CategoryFilterSeasonalDisplayName = "Seasonal";
        public const string CategoryFilterLifeDisplayName = "Life";
        public const string CategoryFilterMiscDisplayName = "Misc";

        public static string GetDisplayName(this GalleryCategoryFilter categoryFilter)
        {
            // A filter value not listed, including an undefined number cast to the enum, gives an
            // empty string instead of throwing. This differs from the connectivity mappers, which
            // throw on unknown values.
            return categoryFilter switch
            {
                GalleryCategoryFilter.Popular => CategoryFilterPopularDisplayName,
                GalleryCategoryFilter.Vehicle => CategoryFilterVehicleDisplayName,
                GalleryCategoryFilter.Space => CategoryFilterSpaceDisplayName,
                GalleryCategoryFilter.Mecha => CategoryFilterMechaDisplayName,
                GalleryCategoryFilter.Building => CategoryFilterBuildingDisplayName,
                GalleryCategoryFilter.Animal => CategoryFilterAnimalDisplayName,
                GalleryCategoryFilter.Character => CategoryFilterCharacterDisplayName,
                GalleryCategoryFilter.Seasonal => CategoryFilterSeasonalDisplayName,
                GalleryCategoryFilter.Life => CategoryFilterLifeDisplayName,
                GalleryCategoryFilter.Misc => CategoryFilterMiscDisplayName,
                GalleryCategoryFilter.StaffPicks => CategoryFilterStaffPicksDisplayName,
                _ => string.Empty
            };
        }
    }
}
