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

        /// <summary>
        /// Equal version and mode are the same update, so the local history finds a package it holds.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PartsUpdateInfo other && VersionNo == other.VersionNo && Mode == other.Mode;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(VersionNo, Mode);
        }
    }
}
