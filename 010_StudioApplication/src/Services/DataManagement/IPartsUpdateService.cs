using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.DataModel.Info;
using Studio.DataModel.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Debug = UnityEngine.Debug;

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
