/*
 * Asset type for a bool preference; all behaviour comes from PreferenceBase.
 */
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    [CreateAssetMenu(menuName = "Studio/Preferences/" + nameof(BoolPreference))]
    public class BoolPreference : PreferenceBase<bool>
    {
        
    }
}
