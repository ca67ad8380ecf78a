/*
 * Holds the reference image size unit and whether the lock explanation shows. Unlike its
 * neighbours, it doesn't extend IPreferences.
 */
using Studio.DataModel.Preferences.Data;
using Studio.DataModel.Preferences.DataTypes;
using Studio.PreferencesFramework;

namespace Studio.Application.Preferences
{
    public interface IReferenceImagePreferences
    {
        IPreference<ReferenceImageSizeUnit> SizeUnit { get; }
        IPreference<bool> ShowLockExplanation { get; }
    }
}
