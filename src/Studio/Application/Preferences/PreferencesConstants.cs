/*
 * Shared strings for preferences: the asset menu path, and the save paths for preference and
 * installer data.
 */
namespace Studio.Application.Preferences
{
    public static class PreferencesConstants
    {
        public const string CreateAssetMenuPath = "Studio/Preferences";
        public const string DataSavePath = "/Data/Preferences";
        public const string InstallerSavePath = "/Data/Installers";   
    }
}
