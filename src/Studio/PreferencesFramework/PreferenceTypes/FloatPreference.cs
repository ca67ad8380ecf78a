/*
 * Asset type for a float preference; all behaviour comes from PreferenceBase.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/" + nameof(FloatPreference))]
    public class FloatPreference : PreferenceBase<float>
    {
        
    }
}
