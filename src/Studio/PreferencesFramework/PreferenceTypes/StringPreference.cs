/*
 * Asset type for a string preference; all behaviour comes from PreferenceBase.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/" + nameof(StringPreference))]
    public class StringPreference : PreferenceBase<string>
    {
        
    }
}
