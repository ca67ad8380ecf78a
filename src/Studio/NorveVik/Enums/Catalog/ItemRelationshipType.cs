/*
 * Item relationship kinds, as passed in arrays to the relationship lookup, each pinned to an
 * explicit number between one and twenty-eight with gaps. Declaration order does not follow the
 * numbers, so each value has to stay as written rather than be renumbered.
 */
namespace Studio.NorveVik.Enums.Catalog
{
    public enum ItemRelationshipType
    {
        /// <summary>
        /// Listed first though its value is eighteen, so position here says nothing about the
        /// number.
        /// </summary>
        SimilarSetsWithSameNumbers = 18,

        SimilarSetsWithDifferentNumbers = 1,

        SimilarGearWithDifferentNumbers = 20,

        SimilarPartsWithSimilarMolds = 4,

        SimilarPartsWithDifferentMolds = 27,

        SimilarPartAssembliesWithDifferentColors = 28,

        SameBooksInDifferentLanguages = 19,

        SameGearInDifferentLanguages = 23,

        SameItemsWithSimilarPatterns = 5,

        SameStickersWithDifferentCatalogEntries = 15,

        MinifiguresWithInSetVariants = 17,

        MinifiguresWithStickeredNonStickeredMatches = 16,

        DoorOnDoorFrame = 14,

        GlassOnDoorFrame = 22,

        GlassOnWindow = 13,

        TireOnWheel = 3,

        PairedParts = 2,

        PartsThatBelongTogether = 21,

        GearThatBelongTogether = 26,

        UnsplitPartVariants = 24,

        SetsRedesignedDuringProduction = 25,
    }
}
