using System;

namespace PartnerTool.OfficialBricks
{
    /// <summary>
    /// Remembers when the official parts were last updated.
    /// </summary>
    public interface IOfficialPartsVersionChecker
    {
        DateTime GetLastUpdateTimeUtc();
        void UpdateLastUpdateTime();
    }
}
