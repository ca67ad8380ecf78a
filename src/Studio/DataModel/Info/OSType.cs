namespace Studio.DataModel.Info
{
    /// <summary>
    /// The operating system the application runs on. macOS and Mac name MacOS.
    /// </summary>
    public enum OSType
    {
        Windows32,
        Windows64,
        MacOS,
        Linux,
        Windows,
        macOS = MacOS,
        Mac = MacOS,
    }
}
