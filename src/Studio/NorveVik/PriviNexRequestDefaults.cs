/*
 * Configures the two shared RequestClient instances once. Both get the same User-Agent header,
 * made from the app version. DefaultClient gets a 30-second timeout and AlternateClient a 2-second
 * timeout.
 */
using UnityEngine;

namespace Studio.NorveVik
{
    public static class PriviNexRequestDefaults
    {
        private static readonly string s_UserAgentHeader = "LEGO.PriviNex.Studio/" + UnityEngine.Application.version;
        private static bool s_Initialized = false;

        public static void SetupDefaults()
        {
            // Later calls return here, so the User-Agent header is not added a second time.
            // StoreAPI and StudioServerStatusAPI both call this from their constructors.
            if (s_Initialized)
            {
                return;
            }

            // The flag is set before configuring, so if a later line throws, every later call
            // still returns early.
            s_Initialized = true;

            RequestClient.DefaultClient.DefaultRequestHeaders.Add("User-Agent", s_UserAgentHeader);
            RequestClient.DefaultClient.TimeoutSeconds = 30;

            RequestClient.AlternateClient.DefaultRequestHeaders.Add("User-Agent", s_UserAgentHeader);
            RequestClient.AlternateClient.TimeoutSeconds = 2;
        }
    }
}
