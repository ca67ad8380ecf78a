/*
 * Asset type for a Color preference; all behaviour comes from PreferenceBase.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/" + nameof(ColorPreference))]
    public class ColorPreference : PreferenceBase<Color>
    {
        
    }
}
