/*
 * Declares the price guide preferences (default currency as an int, item condition, data source
 * and a data-source fallback flag), persisted together as PriceGuidePreferencesData.
 */
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using ItemCondition = Studio.NorveVik.Enums.Catalog.ItemCondition;

namespace Studio.Application.Preferences
{
	public interface IPriceGuidePreferences : IPreferences<PriceGuidePreferencesData>
	{
		public static IPriceGuidePreferences Instance { get; protected set; }

		IPreference<int> DefaultCurrency { get; }
		IPreference<ItemCondition> ItemCondition { get; }
		IPreference<PriceGuideSource> DataSource { get; }
		IPreference<bool> EnableDataSourceFallback { get; }
	}
}
