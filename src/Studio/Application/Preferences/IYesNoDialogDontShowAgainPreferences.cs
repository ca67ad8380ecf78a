/*
 * Holds one don't-show-again flag per yes/no dialog. The dialogs are instruction step generation,
 * the instruction reorder sort option, the set palette message, the first-time sign-in message,
 * and DontShowAcceptNewSoftwareLicense218.
 */
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IYesNoDialogDontShowAgainPreferences : IPreferences<YesNoDialogDontShowAgainPreferencesData>
    {
        IPreference<bool> DontShowInstGeneratingSteps { get; }
        IPreference<bool> DontShowInstReorderSortByOption { get; }
        IPreference<bool> DontShowLEGOSetPaletteMessage { get; }
        IPreference<bool> DontShowFirstTimeSignInMessage { get; }
        IPreference<bool> DontShowAcceptNewSoftwareLicense218 { get; }
    }
}
