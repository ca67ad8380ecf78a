/*
 * Declares network reads: a file download to a local path, text fetched from a URL in synchronous
 * and asynchronous forms, and the server's version information.
 */
using System.Threading;
using System.Threading.Tasks;
using Studio.DataModel.Version;
using UnityEngine;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Downloads files and text from the update server or any URL.
    /// </summary>
    public interface INetworkFileService
    {
        /// <summary>
        /// The default timeout is 3600 seconds, one hour, against 5 seconds for the text reads.
        /// </summary>
        Task<bool> DownloadFileASync(string url, string filepath, CancellationToken cancellationToken, int timeoutInSeconds = 3600);
        /// <summary>
        /// Takes only a file name, not a URL; the server part of the address is left to the
        /// implementation.
        /// </summary>
        string GetStringFromServer(string fileName);
        Task<string> GetStringFromURLAsync(string url, CancellationToken cancellationToken, int timeoutInSeconds = 5);
        string GetStringFromURL(string urlAddr, int timeoutInSeconds = 5);
        Task<VersionInfoForServer> ReadVersionInfoAsync();
    }
}
