/*
 * Asset type for an int preference; all behaviour comes from PreferenceBase.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/" + nameof(IntPreference))]
    public class IntPreference : PreferenceBase<int>
    {
        
    }
}
