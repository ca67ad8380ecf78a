/*
 * Exposes appearance settings stored in AppearancePreferencesData as separate typed preferences:
 * background color, edge outlines, rendering quality, duplex ground, a 60 frame-rate cap, the
 * origin indicator and gizmo size.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    public interface IAppearancePreferences : IPreferences<AppearancePreferencesData>
    {
        IPreference<Color> BackGroundColor { get; }
        IPreference<bool> OutlineEdge { get; }
        IPreference<int> RenderingQuality { get; }
        IPreference<bool> DuplexGround { get; }
        IPreference<bool> UseMaxFrameRate60 { get; }
        IPreference<bool> ShowOriginIndicator { get; }
        IPreference<bool> UseLargeGizmo { get; }
    }
}
