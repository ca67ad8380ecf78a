using Studio.DataModel.BackendData;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of LEGOSetSearchPreferences, saved as one JSON text.
    /// </summary>
    public class LEGOSetSearchPreferencesData
    {
        public string CategoryFilter { get; set; }
        public LEGOSetSortType SetSortType { get; set; }
        public SortOrder SetSortOrder { get; set; }
        public bool CompleteSetFilter { get; set; }
        public string SearchText { get; set; }
    }
}
