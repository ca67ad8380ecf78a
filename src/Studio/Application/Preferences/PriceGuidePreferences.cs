/*
 * Exposes four price-guide settings, each held by a separately serialized ScriptableObject that is
 * cast to a typed IPreference on every property read. Data copies all four current values into a
 * new PriceGuidePreferencesData, or writes one back field by field. DefaultData builds the same
 * shape from each preference's DefaultValue. When Zenject runs Initialize, the asset publishes
 * itself through the static IPriceGuidePreferences.Instance. Dispose withdraws it only if it is
 * still the published one.
 */
using System;
using Beltarel.Core;
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;
using Zenject;
using ItemCondition = Studio.NorveVik.Enums.Catalog.ItemCondition;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "PriceGuidePreferences", menuName = "Studio/Preferences/PriceGuidePreferences")]
    public class PriceGuidePreferences : ScriptableObject, IPriceGuidePreferences, IInitializable, IDisposable
    {
        /// <summary>
        /// Declared as a plain ScriptableObject, and the DefaultCurrency property casts it. An
        /// asset that does not implement IPreference&lt;int&gt; fails with InvalidCastException on
        /// first use. An unassigned field casts to null and then throws NullReferenceException when
        /// .Value is read.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/PriceGuidePreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _defaultCurrency;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/PriceGuidePreferences", true, false, new[] { typeof(IPreference<ItemCondition>) })]
        private ScriptableObject _itemCondition;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/PriceGuidePreferences", true, false, new[] { typeof(IPreference<PriceGuideSource>) })]
        private ScriptableObject _dataSource;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/PriceGuidePreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _enableDataSourceFallback;

        private const string k_AssetSaveLocation = "/Data/Preferences/PriceGuidePreferences";

        public IPreference<int> DefaultCurrency => (IPreference<int>)_defaultCurrency;

        public IPreference<ItemCondition> ItemCondition => (IPreference<ItemCondition>)_itemCondition;

        public IPreference<PriceGuideSource> DataSource => (IPreference<PriceGuideSource>)_dataSource;

        public IPreference<bool> EnableDataSourceFallback => (IPreference<bool>)_enableDataSourceFallback;

        public PriceGuidePreferencesData Data
        {
            get
            {
                return new PriceGuidePreferencesData
                {
                    DefaultCurrency = DefaultCurrency.Value,
                    ItemCondition = ItemCondition.Value,
                    DataSource = DataSource.Value,
                    EnableDataSourceFallback = EnableDataSourceFallback.Value
                };
            }
            set
            {
                // Values are written one at a time in this order with no rollback, so if a later
                // write throws, the earlier preferences keep their new values.
                DefaultCurrency.Value = value.DefaultCurrency;
                ItemCondition.Value = value.ItemCondition;
                DataSource.Value = value.DataSource;
                EnableDataSourceFallback.Value = value.EnableDataSourceFallback;
            }
        }

        public PriceGuidePreferencesData DefaultData
        {
            get
            {
                return new PriceGuidePreferencesData
                {
                    DefaultCurrency = DefaultCurrency.DefaultValue,
                    ItemCondition = ItemCondition.DefaultValue,
                    DataSource = DataSource.DefaultValue,
                    EnableDataSourceFallback = EnableDataSourceFallback.DefaultValue
                };
            }
        }

        public string Key => "Preferences/PriceGuidePreferences";

        public void Initialize()
        {
            IPriceGuidePreferences.Instance = this;
        }

        public void Dispose()
        {
            // The object cast makes this a plain reference test. Disposing an older asset after
            // another one has called Initialize therefore leaves the newer Instance in place.
            if ((object)IPriceGuidePreferences.Instance == this)
            {
                IPriceGuidePreferences.Instance = null;
            }
        }
    }
}
