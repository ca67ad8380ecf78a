using Studio.DataModel.Version;

namespace Studio.DataModel.Info
{
    /// <summary>
    /// What a model file's info entry and preview say about it.
    /// </summary>
    public struct StudioFileInfo
    {
        public VersionInfoForClient Version { get; set; }
        public int PartCount { get; set; }
        public int PartsDBVersion { get; set; }
        public byte[] ThumbnailBytes { get; set; }
    }
}
