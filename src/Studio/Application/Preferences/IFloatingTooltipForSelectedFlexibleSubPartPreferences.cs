/*
 * Remembers whether the user dismissed the floating tooltip for a selected flexible sub-part.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IFloatingTooltipForSelectedFlexibleSubPartPreferences :
        IPreferences<FloatingTooltipForSelectedFlexibleSubPartPreferencesData>
    {
        IPreference<bool> HasDismissedTooltip { get; }
    }
}
