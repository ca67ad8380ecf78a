/*
 * Carries the options used to set up a brick palette: a name, a set of feature and role flags, a
 * capacity, a file path and a sort order. Being a struct, each copy keeps its own values.
 */
namespace Script.Bucket
{
    public struct BrickPaletteInitializationData
    {
        public string PaletteName { get; set; }
        public bool EnableBrickColors { get; set; }
        public bool EnableBrickCounting { get; set; }
        public bool EnableGrouping { get; set; }
        public bool ForceToIgnoreDecorationFilter { get; set; }
        public bool IsCategory { get; set; }
        public bool IsMetaCategory { get; set; }
        public bool IsForCustomBricks { get; set; }
        public bool IsTheMainPalette { get; set; }
        public bool IsAContestPalette { get; set; }
        public bool IsMyCollectionPalette { get; set; }
        public bool IsCustomPalette { get; set; }
        public bool ForceToIgnoreSorting { get; set; }
        public bool ForceToSetLoaded { get; set; }
        public bool ForceToSetModified { get; set; }
        public int Capacity { get; set; }
        public string PaletteFilePath { get; set; }
        public BrickSortingT BrickSortingType { get; set; }
        /// <summary>
        /// Nested enum, so outside code names it BrickPaletteInitializationData.BrickSortingT;
        /// Default is the zero value, so a default struct sorts by Default.
        /// </summary>
        public enum BrickSortingT { Default, ByColor };
    }
}
