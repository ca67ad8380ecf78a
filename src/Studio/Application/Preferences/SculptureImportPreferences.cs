/*
 * Groups eighteen sculpture-import settings: a result size and two thicknesses, an up direction
 * stored as an int, merge and fill-colour flags, ten Use flags, and flags for step and sub-model
 * generation. Each lives in its own serialized preference asset, exposed through a property that
 * casts it to IPreference<int> or IPreference<bool> on every read. Data converts all eighteen live
 * values to or from one SculptureImportPreferencesData. DefaultData fills the same type from each
 * DefaultValue. Adding a setting means touching its field, its property, and the member lists in
 * Data's getter, Data's setter and DefaultData.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "SculptureImportPreferences", menuName = "Studio/Preferences/SculptureImportPreferences")]
    public class SculptureImportPreferences : ScriptableObject, ISculptureImportPreferences
    {
        private const string k_AssetSaveLocation = "/Data/Preferences/SculptureImportPreferences";

        /// <summary>
        /// The asset assigned here must implement IPreference&lt;int&gt;, otherwise the ResultSize
        /// property throws InvalidCastException. The same pairing of declared type and cast applies
        /// to every field below.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _resultSize;

        /// <summary>
        /// SkinThickness and BaseThickness are separate ints with no check against ResultSize here,
        /// so a thickness larger than the result size is stored as given.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _skinThickness;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _baseThickness;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _mergeBricks;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _fillColorsForLayers;

        /// <summary>
        /// UpDirection is kept as a raw int. Nothing in this class limits or interprets its range,
        /// so any int in the preference passes through unchanged in both directions of Data.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _upDirection;

        /// <summary>
        /// Each of the ten Use flags has its own preference asset and is copied independently, so
        /// any combination, including all false, is stored as given.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use1x2;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use1x3;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use1x4;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use1x6;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use1x8;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use2x2;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use2x3;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use2x4;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use2x6;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _use2x8;

        /// <summary>
        /// Like the Use flags, GenerateSteps and GenerateSubModel are only stored and copied; this
        /// class applies no rule between them.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _generateSteps;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/SculptureImportPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _generateSubModel;

        /// <summary>
        /// Every property performs the cast on each access rather than caching it, so a serialized
        /// field reassigned in the inspector is seen on the next read.
        /// </summary>
        public IPreference<int> ResultSize => (IPreference<int>)_resultSize;

        public IPreference<int> SkinThickness => (IPreference<int>)_skinThickness;

        public IPreference<int> BaseThickness => (IPreference<int>)_baseThickness;

        public IPreference<bool> MergeBricks => (IPreference<bool>)_mergeBricks;

        public IPreference<bool> FillColorsForLayers => (IPreference<bool>)_fillColorsForLayers;

        public IPreference<int> UpDirection => (IPreference<int>)_upDirection;

        public IPreference<bool> Use1x2 => (IPreference<bool>)_use1x2;

        public IPreference<bool> Use1x3 => (IPreference<bool>)_use1x3;

        public IPreference<bool> Use1x4 => (IPreference<bool>)_use1x4;

        public IPreference<bool> Use1x6 => (IPreference<bool>)_use1x6;

        public IPreference<bool> Use1x8 => (IPreference<bool>)_use1x8;

        public IPreference<bool> Use2x2 => (IPreference<bool>)_use2x2;

        public IPreference<bool> Use2x3 => (IPreference<bool>)_use2x3;

        public IPreference<bool> Use2x4 => (IPreference<bool>)_use2x4;

        public IPreference<bool> Use2x6 => (IPreference<bool>)_use2x6;

        public IPreference<bool> Use2x8 => (IPreference<bool>)_use2x8;

        public IPreference<bool> GenerateSteps => (IPreference<bool>)_generateSteps;

        public IPreference<bool> GenerateSubModel => (IPreference<bool>)_generateSubModel;

        public SculptureImportPreferencesData Data
        {
            get
            {
                // Returns a fresh snapshot on each call, reading the preferences in field order.
                // The caller may modify it freely; the preferences stay unchanged until the object
                // is assigned back.
                return new SculptureImportPreferencesData
                {
                    ResultSize = ResultSize.Value,
                    SkinThickness = SkinThickness.Value,
                    BaseThickness = BaseThickness.Value,
                    MergeBricks = MergeBricks.Value,
                    FillColorsForLayers = FillColorsForLayers.Value,
                    UpDirection = UpDirection.Value,
                    Use1x2 = Use1x2.Value,
                    Use1x3 = Use1x3.Value,
                    Use1x4 = Use1x4.Value,
                    Use1x6 = Use1x6.Value,
                    Use1x8 = Use1x8.Value,
                    Use2x2 = Use2x2.Value,
                    Use2x3 = Use2x3.Value,
                    Use2x4 = Use2x4.Value,
                    Use2x6 = Use2x6.Value,
                    Use2x8 = Use2x8.Value,
                    GenerateSteps = GenerateSteps.Value,
                    GenerateSubModel = GenerateSubModel.Value
                };
            }
            set
            {
                // Applies values in the same order the getter reads them, without rollback. If the
                // UpDirection write throws, for example, the first five preferences already hold
                // the new values while Use1x2 through GenerateSubModel keep the old ones.
                ResultSize.Value = value.ResultSize;
                SkinThickness.Value = value.SkinThickness;
                BaseThickness.Value = value.BaseThickness;
                MergeBricks.Value = value.MergeBricks;
                FillColorsForLayers.Value = value.FillColorsForLayers;
                UpDirection.Value = value.UpDirection;
                Use1x2.Value = value.Use1x2;
                Use1x3.Value = value.Use1x3;
                Use1x4.Value = value.Use1x4;
                Use1x6.Value = value.Use1x6;
                Use1x8.Value = value.Use1x8;
                Use2x2.Value = value.Use2x2;
                Use2x3.Value = value.Use2x3;
                Use2x4.Value = value.Use2x4;
                Use2x6.Value = value.Use2x6;
                Use2x8.Value = value.Use2x8;
                GenerateSteps.Value = value.GenerateSteps;
                GenerateSubModel.Value = value.GenerateSubModel;
            }
        }

        public SculptureImportPreferencesData DefaultData
        {
            get
            {
                // Assigning this result to Data sets every one of the eighteen preferences to its
                // own DefaultValue.
                return new SculptureImportPreferencesData
                {
                    ResultSize = ResultSize.DefaultValue,
                    SkinThickness = SkinThickness.DefaultValue,
                    BaseThickness = BaseThickness.DefaultValue,
                    MergeBricks = MergeBricks.DefaultValue,
                    FillColorsForLayers = FillColorsForLayers.DefaultValue,
                    UpDirection = UpDirection.DefaultValue,
                    Use1x2 = Use1x2.DefaultValue,
                    Use1x3 = Use1x3.DefaultValue,
                    Use1x4 = Use1x4.DefaultValue,
                    Use1x6 = Use1x6.DefaultValue,
                    Use1x8 = Use1x8.DefaultValue,
                    Use2x2 = Use2x2.DefaultValue,
                    Use2x3 = Use2x3.DefaultValue,
                    Use2x4 = Use2x4.DefaultValue,
                    Use2x6 = Use2x6.DefaultValue,
                    Use2x8 = Use2x8.DefaultValue,
                    GenerateSteps = GenerateSteps.DefaultValue,
                    GenerateSubModel = GenerateSubModel.DefaultValue
                };
            }
        }

        /// <summary>
        /// Key is a fixed literal and does not depend on the asset's file name or on the field
        /// values.
        /// </summary>
        public string Key => "Script.Preference.SculptureImportPreferences";
    }
}
