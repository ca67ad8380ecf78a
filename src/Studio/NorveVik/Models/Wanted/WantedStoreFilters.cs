using Studio.NorveVik.Enums;

namespace Studio.NorveVik.Models.Wanted
{
    /// <summary>
    /// Store filters of a wanted list search with stores.
    /// </summary>
    public struct WantedStoreFilters
    {
        public bool ShowIncompleteStores { get; set; }
        public bool ShowStoresWithSuperlots { get; set; }
        public BLRegion StoreRegion { get; set; }
        /// <summary>
        /// Not sent when null or empty.
        /// </summary>
        public string StoreCountryCode { get; set; }
    }
}
