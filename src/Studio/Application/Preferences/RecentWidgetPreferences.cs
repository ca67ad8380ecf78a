/*
 * Groups five window-widget settings (size, position and hidden flag), each backed by its own
 * serialized preference asset and cast to IPreference<T> when read. Data snapshots the current
 * values into a new RecentWidgetPreferencesData or applies one back. DefaultData assembles the
 * per-preference defaults in the same shape.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "RecentWidgetPreferences", menuName = "Studio/Preferences/RecentWidgetPreferences")]
    public class RecentWidgetPreferences : ScriptableObject, IRecentWidgetPreferences
    {
        private const string k_AssetSaveLocation = "/Data/Preferences/RecentWidgetPreferences";

        /// <summary>
        /// The four size and position fields must reference assets implementing
        /// IPreference&lt;int&gt;. Otherwise the casting properties below throw
        /// InvalidCastException, and a missing reference surfaces as NullReferenceException when
        /// .Value is read.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/RecentWidgetPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _width;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/RecentWidgetPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _height;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/RecentWidgetPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _posX;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/RecentWidgetPreferences", true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _posY;

        [SerializeField]
        [Expandable(false, "/Data/Preferences/RecentWidgetPreferences", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _isHidden;

        public IPreference<int> Width => (IPreference<int>)_width;

        public IPreference<int> Height => (IPreference<int>)_height;

        public IPreference<int> PosX => (IPreference<int>)_posX;

        public IPreference<int> PosY => (IPreference<int>)_posY;

        public IPreference<bool> IsHidden => (IPreference<bool>)_isHidden;

        public RecentWidgetPreferencesData Data
        {
            get
            {
                // Each call returns a new object, so changing the returned data does not change
                // the preferences until it is assigned back through the setter.
                return new RecentWidgetPreferencesData
                {
                    Width = Width.Value,
                    Height = Height.Value,
                    PosX = PosX.Value,
                    PosY = PosY.Value,
                    IsHidden = IsHidden.Value
                };
            }
            set
            {
                // Writes go in field order with no rollback. If the PosX write throws, for
                // example, Width and Height are already updated but PosX, PosY and IsHidden keep
                // their old values.
                Width.Value = value.Width;
                Height.Value = value.Height;
                PosX.Value = value.PosX;
                PosY.Value = value.PosY;
                IsHidden.Value = value.IsHidden;
            }
        }

        public RecentWidgetPreferencesData DefaultData
        {
            get
            {
                return new RecentWidgetPreferencesData
                {
                    Width = Width.DefaultValue,
                    Height = Height.DefaultValue,
                    PosX = PosX.DefaultValue,
                    PosY = PosY.DefaultValue,
                    IsHidden = IsHidden.DefaultValue
                };
            }
        }

        public string Key => "Script.Preference.RecentWidgetPreferences";
    }
}
