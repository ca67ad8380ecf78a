using Newtonsoft.Json;
using Studio.PreferencesFramework.PreferenceTypes;
using UnityEngine;

namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of AppearancePreferences, saved as one JSON text.
    /// </summary>
    public class AppearancePreferencesData
    {
        /// <summary>
        /// Saved as one "r:g:b:a" string.
        /// </summary>
        [JsonConverter(typeof(JsonColorHandler))]
        public Color BackGroundColor { get; set; }
        public bool OutlineEdge { get; set; }
        public int RenderingQuality { get; set; }
        public bool DuplexGround { get; set; }
        public bool UseMaxFrameRate60 { get; set; }
        public bool ShowOriginIndicator { get; set; }
        public bool UseLargeGizmo { get; set; }
    }
}
