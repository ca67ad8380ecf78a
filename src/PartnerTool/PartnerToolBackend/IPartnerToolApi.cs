using System;
using System.Net;
using Cysharp.Threading.Tasks;
using PartnerTool.PartnerToolBackend.Models;

namespace PartnerTool.PartnerToolBackend
{
    /// <summary>
    /// Client for the partner backend at the configured endpoint.
    /// </summary>
    public interface IPartnerToolApi
    {
        UniTask<HttpStatusCode> CheckApiStatusAsync();
        UniTask<bool> DownloadFileAsync(string url, string destinationPath, IProgress<float> progress = null);
        UniTask<PartnerFileDownloadLink> GetBrickDatabaseFileLinkAsync();
    }
}
