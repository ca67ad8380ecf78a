namespace Studio.DataModel.Info
{
    /// <summary>
    /// The operating system the application runs on. macOS and Mac name MacOS; Windows names the
    /// 64-bit Windows the system info reports for the (64-bit) player.
    /// </summary>
    public enum OSType
    {
        Windows32,
        Windows64,
        MacOS,
        Linux,
        Windows = Windows64,
        macOS = MacOS,
        Mac = MacOS,
    }
}
