using Studio.PreferencesFramework.PreferenceTypes;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    /// <summary>
    /// Convenience operations on typed preferences.
    /// </summary>
    public static class PreferenceTypeExtensions
    {
        /// <summary>
        /// Toggle the value of a <see cref="IPreference{Boolean}"/>
        /// </summary>
        /// <param name="preference"> The preference to toggle. </param>
        public static void Toggle(this IPreference<bool> preference)
        {
            // Goes through the Value setter, so change handlers may adjust or veto the toggle.
            preference.Value = !preference.Value;
        }
    }
}
