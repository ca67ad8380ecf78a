using Cysharp.Threading.Tasks;
using System.Threading;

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
