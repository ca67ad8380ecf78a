namespace Studio.DataModel.Version
{
    /// <summary>
    /// The version of the installed application (or of the program that saved a file). Its text
    /// form is the version string on one line.
    /// </summary>
    public class VersionInfoForClient
    {
        public Version_Date version = new Version_Date();

        /// <summary>
        /// Reads the text written by write(); false when it holds no version.
        /// </summary>
        public bool parseString(string contents)
        {
            if (string.IsNullOrWhiteSpace(contents))
                return false;

            var firstLine = contents.Trim().Split('\n')[0].Trim();
            version = new Version_Date(firstLine);
            return true;
        }

        public string write()
        {
            return version.VersionString;
        }
    }
}
