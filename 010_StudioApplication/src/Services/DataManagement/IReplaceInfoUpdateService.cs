using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.DataModel.Utility;
using System;
using System.IO;
using System.Threading;
using Debug = UnityEngine.Debug;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Checks for and applies new part replacement info.
    /// </summary>
    public interface IReplaceInfoUpdateService
    {
        UniTask<bool> CheckNewUpdateAsync();
        UniTask<bool> DownloadAndApplyNewUpdateAsync(CancellationToken cancellationToken);
    }
}
