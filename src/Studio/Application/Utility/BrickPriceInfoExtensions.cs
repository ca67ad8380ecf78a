/*
 * Picks a brick's price using the item condition, data source and fallback switch stored in the
 * price guide preferences.
 */
using Studio.Application.Preferences;
using Studio.DataModel.BackendData;

namespace Studio.Application.Utility
{
    /// <summary>
    /// Extension methods for BrickPriceInfo based on selections in Price Guide Preference
    /// </summary>
    public static class BrickPriceInfoExtensions
    {
        public static double GetPriceWithConfig(this BrickPriceInfo priceInfo, IPriceGuidePreferences preferences)
        {
            if (preferences == null)
            {
                // Without preferences no price lookup happens and -1.0 comes back instead of a
                // price.
                return -1.0;
            }

            // Each setting is read through .Value at call time, so the current selection is always
            // the one used.
            return priceInfo.GetPrice(preferences.ItemCondition.Value, preferences.DataSource.Value, preferences.EnableDataSourceFallback.Value);
        }
    }
}
