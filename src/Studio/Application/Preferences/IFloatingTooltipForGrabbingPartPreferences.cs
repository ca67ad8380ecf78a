/*
 * Remembers whether the user dismissed the floating tooltip for grabbing a part.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IFloatingTooltipForGrabbingPartPreferences : IPreferences<FloatingTooltipForGrabbingPartPreferencesData>
    {
        IPreference<bool> HasDismissedTooltip { get; }
    }
}
