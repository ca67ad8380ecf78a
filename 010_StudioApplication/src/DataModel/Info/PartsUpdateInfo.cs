namespace Studio.DataModel.Info
{
    /// <summary>
    /// One new-parts package: its version number and whether it installs silently or with a popup.
    /// </summary>
    public class PartsUpdateInfo
    {
        public int VersionNo { get; }
        public UpdateModeT Mode { get; }

        public PartsUpdateInfo(int versionNo, UpdateModeT mode)
        {
            VersionNo = versionNo;
            Mode = mode;
        }
    }
}
