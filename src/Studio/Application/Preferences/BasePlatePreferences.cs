/*
 * Holds the base-plate settings (hidden, auto-sized, and manual stud sizes along X and Z) as four
 * serialized preference assets, exposing Data and DefaultData snapshots like the other preference
 * groups. As a Zenject IInitializable and IDisposable, it hooks ValidateSize onto the
 * ValueChanging event of both size preferences in Initialize and unhooks it in Dispose. Sizes are
 * therefore adjusted only between those two calls. ValidateSize rewrites the proposed value
 * through its ref parameter, so it always ends up even and at least 2.
 */
using System;
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;
using Zenject;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "BasePlatePreferences", menuName = "Studio/Preferences/BasePlatePreferences")]
    public class BasePlatePreferences : ScriptableObject, IBasePlatePreferences, IInitializable, IDisposable
    {
        const string k_AssetSaveLocation = "/Data/Preferences/BasePlatePreferences";

        [SerializeField][Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        ScriptableObject _isHidden;
        [SerializeField][Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        ScriptableObject _isAutoSized;
        [SerializeField][Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<int>) })]
        ScriptableObject _manualStudSizeX;
        [SerializeField][Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<int>) })]
        ScriptableObject _manualStudSizeZ;

        public IPreference<bool> IsHidden => (IPreference<bool>)_isHidden;
        public IPreference<bool> IsAutoSized => (IPreference<bool>)_isAutoSized;
        public IPreference<int> ManualStudSizeX => (IPreference<int>)_manualStudSizeX;
        public IPreference<int> ManualStudSizeZ => (IPreference<int>)_manualStudSizeZ;

        public BasePlatePreferencesData Data
        {
            get => new ()
            {
                IsHidden = IsHidden.Value,
                IsAutoSized = IsAutoSized.Value,
                ManualStudSizeX = ManualStudSizeX.Value,
                ManualStudSizeZ = ManualStudSizeZ.Value,
            };
            // Each size goes through its preference's Value setter in turn, the same path that
            // ValueChanging is attached to.
            set
            {
                IsHidden.Value = value.IsHidden;
                IsAutoSized.Value = value.IsAutoSized;
                ManualStudSizeX.Value = value.ManualStudSizeX;
                ManualStudSizeZ.Value = value.ManualStudSizeZ;
            }
        }
        public BasePlatePreferencesData DefaultData => new ()
        {
            IsHidden = IsHidden.DefaultValue,
            IsAutoSized = IsAutoSized.DefaultValue,
            ManualStudSizeX = ManualStudSizeX.DefaultValue,
            ManualStudSizeZ = ManualStudSizeZ.DefaultValue,
        };
        public string Key => "Script.Preference.BasePlatePreferences";

        /// <summary>
        /// Must run before the size values are meant to be validated; the handler is static, so the
        /// same method group removed in Dispose matches the one added here.
        /// </summary>
        public void Initialize()
        {
            ManualStudSizeX.ValueChanging += ValidateSize;
            ManualStudSizeZ.ValueChanging += ValidateSize;
        }

        public void Dispose()
        {
            ManualStudSizeX.ValueChanging -= ValidateSize;
            ManualStudSizeZ.ValueChanging -= ValidateSize;
        }

        /// <summary>
        /// The ref parameter lets this handler replace the proposed new value; oldValue is not
        /// consulted. Worked through: 7 becomes 6, 4 stays 4, and 1 becomes 0 and is then raised to
        /// 2.
        /// </summary>
        static void ValidateSize(int oldValue, ref int newValue)
        {
            // In C#, a negative odd number gives -1 here rather than 1, so for example -3 skips
            // this step and is caught by the lower bound below.
            if (newValue % 2 == 1)
            {
                newValue -= 1;
            }

            // This check runs after the parity step so that its result is also even; for example,
            // 1 first drops to 0 and then becomes 2.
            if (newValue < 2)
            {
                newValue = 2;
            }
        }
    }
}
