/*
 * Declares the part library update steps: PrepareDownloadNewUpdatesAsync yields the list of
 * pending updates that DownloadNewUpdatesAsync then takes, reporting success as a bool. Cached
 * updates can also be cleared and the index rebuilt.
 */
using Cysharp.Threading.Tasks;
using Studio.DataModel.Info;
using System.Collections.Generic;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Finds, downloads and indexes the part library updates.
    /// </summary>
    public interface IPartsUpdateService
    {
        UniTask<List<PartsUpdateInfo>> PrepareDownloadNewUpdatesAsync();
        UniTask<bool> DownloadNewUpdatesAsync(List<PartsUpdateInfo> updateList);
        void RemoveAllCachedUpdates();
        UniTask RebuildIndexAsync();
        List<string> GetOutdatedLocalUpdates();
    }
}
