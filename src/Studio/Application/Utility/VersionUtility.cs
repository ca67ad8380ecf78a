/*
 * Compares Version_Date values, including ones parsed from strings such as the constants here, and
 * returns a negative, zero or positive int. The string overload builds a Version_Date with
 * SetVersion and delegates to the private overload.
 */
using Studio.DataModel.Version;


namespace Studio.Application.Utility
{
	public static class VersionUtility
	{
		public const string Version_TextItem_UriEscape      = "2.0.1_40";
		public const string Version_Texture_DefaultScale    = "2.0.1_75";
		public const string Version_RubberColor             = "2.1.3_2";
        public const string Version_ConnectivityPackage     = "2.24.2_1";

        private static int Compare(Version_Date version1, Version_Date version2)
        {
            // Checked first so two nulls compare equal; after this check, a null sorts below any
            // version.
            if (version1 == version2)
            {
                return 0;
            }

            if (version1 == null)
            {
                return -1;
            }

            if (version2 == null)
            {
                return 1;
            }

            return version1.CompareTo(version2);
        }

		public static int Compare(Version_Date version1, string version2Str)
		{
			var version2 = new Version_Date();
			version2.SetVersion(version2Str);

			return Compare(version1, version2);
		}
    }
}
