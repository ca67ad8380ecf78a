using System;
using Cysharp.Threading.Tasks;

namespace PartnerTool.OfficialBricks
{
    public interface IOfficialPartsUpdater
    {
        /// <summary>
        /// Downloads and installs newer official parts; progress is reported as (done, total, message).
        /// </summary>
        UniTask UpdateBricksAsync(Action<int, int, string> progressCallback);
    }
}
