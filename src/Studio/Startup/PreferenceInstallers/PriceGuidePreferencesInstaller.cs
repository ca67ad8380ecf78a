/*
 * Registers the price guide preference object and a non-lazy PreferenceManager whose migrator can
 * fill PriceGuidePreferencesData from a legacy setting. The migrator reads a JSON form of that
 * setting first and falls back to a comma-separated form only when no JSON is stored. The nested
 * classes mirror the legacy JSON layout, so Newtonsoft can populate them before their values are
 * mapped onto the preference data.
 */
namespace Studio.Startup.PreferenceInstallers
{
    using System;
    using Application.Preferences;
    using Common;
    using DataModel.BackendData;
    using DataModel.Preferences.Data;
    using PreferencesFramework;
    using PreferencesFramework.Migration;
    using Newtonsoft.Json;
    using UnityEngine;
    using Zenject;
using ItemCondition = Studio.NorveVik.Enums.Catalog.ItemCondition;

    public class PriceGuidePreferencesInstaller : Installer<IPriceGuidePreferences, PriceGuidePreferencesInstaller>
    {
        private readonly IPriceGuidePreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        public PriceGuidePreferencesInstaller(IPriceGuidePreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            if (!Container.HasBinding<IPriceGuidePreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType())
                         .FromInstance(_preferenceObject)
                         .AsSingle();
            }

            IPreferenceMigrator<PriceGuidePreferencesData> migrator = new Migrator(_preferenceReader);
            Container.BindInterfacesTo<PreferenceManager<PriceGuidePreferencesData>>()
                     .AsSingle()
                     .WithArguments(_preferenceObject, migrator)
                     .NonLazy();
        }

        private class Migrator : IPreferenceMigrator<PriceGuidePreferencesData>
        {
            private readonly IPreferenceReader _preferenceReader;

            public Migrator(IPreferenceReader preferenceReader)
            {
                _preferenceReader = preferenceReader;
            }

            /// <summary>
            /// Returns true only when a legacy value was found and applied. When neither key holds
            /// text, migratedData equals the input and the result is false.
            /// </summary>
            public bool TryMigrate(in PriceGuidePreferencesData data, out PriceGuidePreferencesData migratedData)
            {
                migratedData = data;

                // The JSON key wins: if it holds any text, its result is returned even when
                // parsing fails, and the separated-values key is not read.
                string json = _preferenceReader.Read("BelleMexConfig_Json");
                if (!string.IsNullOrEmpty(json))
                {
                    return TryLoadFromJson(json, ref migratedData);
                }

                string str = _preferenceReader.Read("BelleMexConfig");
                if (!string.IsNullOrEmpty(str))
                {
                    return TryLoadFromSeparatedValues(str, ref migratedData);
                }

                migratedData = data;
                return false;
            }

            private bool TryLoadFromJson(string json, ref PriceGuidePreferencesData data)
            {
                try
                {
                    // Seeding with the current values means any property missing from the JSON
                    // keeps that value, because PopulateObject overwrites only the properties it
                    // finds.
                    var jsonData = new LegacyConfigJsonData
                    {
                        DefaultCurrency = new LegacyCurrencyInfoJsonData
                        {
                            Id = data.DefaultCurrency,
                        },
                        PriceGuideIsUsingNew = data.ItemCondition == ItemCondition.New,
                        PriceGuideIsUsingStock = data.DataSource == PriceGuideSource.Stock,
                        IsEnabledPriceGuideFallBackOption = data.EnableDataSourceFallback,
                    };

                    JsonConvert.PopulateObject(json, jsonData);

                    // A new data object is built, so any member not named here takes its default
                    // instead of the incoming value. If the JSON sets DefaultCurrency to null, the
                    // currency becomes 1.
                    data = new PriceGuidePreferencesData
                    {
                        ItemCondition = jsonData.PriceGuideIsUsingNew ? ItemCondition.New : ItemCondition.Used,
                        DataSource = jsonData.PriceGuideIsUsingStock ? PriceGuideSource.Stock : PriceGuideSource.LastSales,
                        DefaultCurrency = jsonData.DefaultCurrency?.Id ?? 1,
                        EnableDataSourceFallback = jsonData.IsEnabledPriceGuideFallBackOption,
                    };

                    return true;
                }
                catch (Exception e)
                {
                    // Malformed JSON or a type mismatch ends here. Data keeps its earlier value
                    // because it is only assigned after PopulateObject succeeds.
                    Debug.LogWarning(e);
                }

                return false;
            }

            private bool TryLoadFromSeparatedValues(string str, ref PriceGuidePreferencesData data)
            {
                ReadOnlySpan<char> span = str.AsSpan();
                Span<Range> ranges = stackalloc Range[64];
                int count = StringUtility.Split(span, ',', StringSplitOptions.None, ranges);

                int intOut;
                bool boolOut;

                // Default currency
                if (count > 7)
                {
                    // Field 7 is the currency id. For "a,b,c,d,e,f,g,42" the count is 8, so 42
                    // becomes DefaultCurrency. A field that does not parse as an int leaves the
                    // value unchanged.
                    ReadOnlySpan<char> slice = span[ranges[7]];
                    if (int.TryParse(slice, out intOut))
                    {
                        data.DefaultCurrency = intOut;
                    }
                }

                // Field 9 is a bool where True selects Stock and False selects LastSales.
                // bool.TryParse ignores case, so "true" matches too.
                if (count > 9)
                {
                    ReadOnlySpan<char> slice = span[ranges[9]];
                    if (bool.TryParse(slice, out boolOut))
                    {
                        data.DataSource = boolOut ? PriceGuideSource.Stock : PriceGuideSource.LastSales;
                    }
                }

                // Field 31 is a bool where True selects New and False selects Used. A string with
                // 31 or fewer fields leaves ItemCondition unchanged.
                if (count > 31)
                {
                    ReadOnlySpan<char> slice = span[ranges[31]];
                    if (bool.TryParse(slice, out boolOut))
                    {
                        data.ItemCondition = boolOut ? ItemCondition.New : ItemCondition.Used;
                    }
                }

                // The result is true even when no field was applied, for example on a three-field
                // string.
                return true;
            }

            /// <summary>
            /// Explicit implementation that forwards to the public TryMigrate with the same
            /// arguments.
            /// </summary>
            bool IPreferenceMigrator<PriceGuidePreferencesData>.TryMigrate(in PriceGuidePreferencesData data, out PriceGuidePreferencesData migratedData)
            {
                return TryMigrate(data, out migratedData);
            }

            private class LegacyConfigJsonData
            {
                /// <summary>
                /// Properties are matched to the legacy JSON by name, and only Id is read from the
                /// nested currency object.
                /// </summary>
                public LegacyCurrencyInfoJsonData DefaultCurrency { get; set; }
                public bool PriceGuideIsUsingNew { get; set; }
                public bool PriceGuideIsUsingStock { get; set; }
                public bool IsEnabledPriceGuideFallBackOption { get; set; }
            }

            private class LegacyCurrencyInfoJsonData
            {
                [JsonProperty("id")] public int Id { get; set; }
                [JsonProperty("code")] public string Code { get; set; }
                [JsonProperty("name")] public string Name { get; set; }
                [JsonProperty("exRate")] public float ExRate { get; set; }
            }
        }
    }
}
