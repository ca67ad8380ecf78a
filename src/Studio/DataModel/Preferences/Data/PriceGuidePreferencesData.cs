using Studio.DataModel.BackendData;
using ItemCondition = Studio.NorveVik.Enums.Catalog.ItemCondition;

namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of PriceGuidePreferences, saved as one JSON text.
    /// </summary>
    public class PriceGuidePreferencesData
    {
        public int DefaultCurrency { get; set; }
        public ItemCondition ItemCondition { get; set; }
        public PriceGuideSource DataSource { get; set; }
        public bool EnableDataSourceFallback { get; set; }
    }
}
