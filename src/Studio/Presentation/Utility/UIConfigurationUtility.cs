/*
 * Sets up an enum selection control from a preference: the options are the display names of
 * `values`, and the selected index is the position of the preference's current value.
 */
using System;
using System.Linq;
using Studio.PreferencesFramework;
using Studio.View.Utility;

namespace Studio.Presentation.Utility
{
    public static class UIConfigurationUtility
    {
        public static void ConfigureSelectionFromPreference<T>(this IObservableEnumSelection selection,
            IPreference<T> preference, T[] values, Func<T, string> valueToDisplayName)
        {
            var index = Array.IndexOf(values, preference.Value);
            // A value not found in the list resets the preference to the first entry and selects
            // it; an empty array throws at values[0].
            if (index < 0)
            {
                preference.Value = values[0];
                index = 0;
            }

            selection.Setup(values.Select(valueToDisplayName).ToArray(), index, false);
        }
    }
}
