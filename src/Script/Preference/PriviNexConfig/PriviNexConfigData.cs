using System;

namespace Script.Preference.PriviNexConfig
{
    /// <summary>
    /// Contains the data that has the relevant configuration variables for
    /// non-persisted singletons related to PriviNex logins.
    /// </summary>
    [Serializable]
    public class PriviNexConfigData
    {
        // current idea is that this forcibly overrides the standard login process of which
        // the studio desktop application keeps the users logged in. If false, the user has
        // to sign in deliberately again next time. 
        public bool KeepLoggedIn;
        public string UserId = "";
        /// <summary>
        /// 6190 is the default until a port has been used and saved.
        /// </summary>
        public int LastUsedPortNumberForBuildTogether = 6190;

        public PriviNexConfigData()
        {
        }

        public PriviNexConfigData(string userId = "", bool keepLoggedIn = false, int lastUsedPortNumberForBuildTogether = 6190)
        {
            UserId = userId;
            KeepLoggedIn = keepLoggedIn;
            LastUsedPortNumberForBuildTogether = lastUsedPortNumberForBuildTogether;
        }
    }

    public class PriviNexConfigPlayerPrefFormatter : BaseConfigSettingFormatter<PriviNexConfigData>
    {
        /// <summary>
        /// Expects exactly three comma-separated values in the order UserId,KeepLoggedIn,Port,
        /// matching WriteToString. A comma inside UserId breaks the count and throws.
        /// </summary>
        public override PriviNexConfigData ParseSettingsValues(string settingValues)
        {
            var splitValues = settingValues.Split(CommaChar);
            if(splitValues.Length != 3)
                throw new Exception(InvalidParsedTokensMessage);
            
            var output = new PriviNexConfigData(
                userId: splitValues[0],
                keepLoggedIn: bool.Parse(splitValues[1]),
                lastUsedPortNumberForBuildTogether: int.Parse(splitValues[2])
            );

            return output;
        }

        public override string WriteToString(PriviNexConfigData configData)
        {
            // The field order must stay aligned with ParseSettingsValues.
            return $"{configData.UserId},{configData.KeepLoggedIn},{configData.LastUsedPortNumberForBuildTogether}";
        }
    }
}
