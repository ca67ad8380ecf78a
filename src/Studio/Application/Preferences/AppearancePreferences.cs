/*
 * Groups seven appearance settings behind one preferences object, each setting held in its own
 * ScriptableObject asset that must implement IPreference of the matching value type. The typed
 * properties cast the serialized assets on every access. Data snapshots all current values into an
 * AppearancePreferencesData, and its setter writes them back one setting at a time. DefaultData
 * builds the same shape from each preference's DefaultValue, and Key returns a fixed identifying
 * string.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    [CreateAssetMenu(fileName = "AppearancePreferences", menuName = "Studio/Preferences/AppearancePreferences")]
    public class AppearancePreferences : ScriptableObject, IAppearancePreferences
    {
        /// <summary>
        /// Shared by every Expandable attribute below; the type array in each attribute names the
        /// IPreference type that the matching property later casts the asset to.
        /// </summary>
        const string k_AssetSaveLocation = "/Data/Preferences/AppearancePreferences";

        /// <summary>
        /// Typed as ScriptableObject because Unity cannot serialize interface-typed fields; the
        /// interface is recovered by the casts in the properties further down.
        /// </summary>
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<Color>) })]
        private ScriptableObject _backGroundColor;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _outlineEdge;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<int>) })]
        private ScriptableObject _renderingQuality;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _duplexGround;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _useMaxFrameRate60;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _showOriginIndicator;
        [SerializeField, Expandable(false, k_AssetSaveLocation, true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _useLargeGizmo;

        /// <summary>
        /// A direct cast rather than 'as': a null field gives a null preference, while an asset
        /// that does not implement IPreference&lt;Color&gt; throws InvalidCastException here.
        /// </summary>
        public IPreference<Color> BackGroundColor => (IPreference<Color>) _backGroundColor;
        public IPreference<bool> OutlineEdge => (IPreference<bool>)_outlineEdge;
        public IPreference<int> RenderingQuality => (IPreference<int>)_renderingQuality;
        public IPreference<bool> DuplexGround => (IPreference<bool>)_duplexGround;
        public IPreference<bool> UseMaxFrameRate60 => (IPreference<bool>) _useMaxFrameRate60;
        public IPreference<bool> ShowOriginIndicator => (IPreference<bool>)_showOriginIndicator;
        public IPreference<bool> UseLargeGizmo => (IPreference<bool>)_useLargeGizmo;

        public AppearancePreferencesData Data
        {
            // Builds a new data object on each read from the live Value of every preference, so a
            // field left unassigned throws a NullReferenceException here.
            get => new ()
            {
                BackGroundColor = BackGroundColor.Value,
                OutlineEdge = OutlineEdge.Value,
                RenderingQuality = RenderingQuality.Value,
                DuplexGround = DuplexGround.Value,
                UseMaxFrameRate60 = UseMaxFrameRate60.Value,
                ShowOriginIndicator = ShowOriginIndicator.Value,
                UseLargeGizmo = UseLargeGizmo.Value,
            };
            // Values are written one by one in this order, so if a later assignment throws, the
            // earlier settings have already been changed.
            set
            {
                BackGroundColor.Value = value.BackGroundColor;
                OutlineEdge.Value = value.OutlineEdge;
                RenderingQuality.Value = value.RenderingQuality;
                DuplexGround.Value = value.DuplexGround;
                UseMaxFrameRate60.Value = value.UseMaxFrameRate60;
                ShowOriginIndicator.Value = value.ShowOriginIndicator;
                UseLargeGizmo.Value = value.UseLargeGizmo;
            }
        }

        /// <summary>
        /// Built fresh on each read from DefaultValue, so it reflects whatever defaults the
        /// assigned assets hold at that moment.
        /// </summary>
        public AppearancePreferencesData DefaultData => new ()
        {
            BackGroundColor = BackGroundColor.DefaultValue,
            OutlineEdge = OutlineEdge.DefaultValue,
            RenderingQuality = RenderingQuality.DefaultValue,
            DuplexGround = DuplexGround.DefaultValue,
            UseMaxFrameRate60 = UseMaxFrameRate60.DefaultValue,
            ShowOriginIndicator = ShowOriginIndicator.DefaultValue,
            UseLargeGizmo = UseLargeGizmo.DefaultValue,
        };
        public string Key => "Script.Preference.AppearancePreferences";
    }
}
