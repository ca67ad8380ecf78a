/*
 * Fetches text and files over HTTP through IRequestClient, either from a full URL or from a base
 * server address plus a file name. The base address comes from a TestServer2.txt file in the app
 * folder when that file exists, otherwise from a fixed default. The async string fetch turns
 * failures into FailToResolveURLException or DownloadFailureException and lets cancellation
 * through, the file download reports HttpRequestException as false, and the synchronous string
 * fetch returns null on any error. ReadVersionInfoAsync uses the server fetch to read and parse
 * the version file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.Application.Exceptions;
using Studio.Common.Client;
using Studio.DataModel.Version;
using UnityEngine;

namespace Studio.Application.Services.DataManagement
{
    public class NetworkFileService : INetworkFileService
    {
        private const string k_RelayServiceInfoFilePath = "/RelayServiceInfo.txt";
        private const string k_VersionInfoFilePath = "/version_Patch_OpenBeta.txt";
        private const string k_NoSuchHostIsKnownErrorMessage = "No such host is known";
        private readonly string _appFolderPath;
        private readonly IRequestClient _requestClient;
        private readonly IFileSystemService _fileSystemService;
        /// <summary>
        /// Evaluated on every access, so the override file is checked again for each server
        /// request; its whole text, including any trailing newline, becomes the base address.
        /// </summary>
        private string ServerURL
        {
            get
            {
                if (_fileSystemService.FileExists(_appFolderPath + "/TestServer2.txt"))
                {
                    return _fileSystemService.ReadAllText(_appFolderPath + "/TestServer2.txt");
                }
                
                return "https://downloads.example/Studio2.0";
            }
        }
        
        /// <summary>
        /// Set by each constructor call, so it refers to the most recently constructed instance and
        /// stays null until one exists.
        /// </summary>
        public static NetworkFileService Instance;

        public NetworkFileService(
            StudioPath.AppDirectory appDirectoryPath,
            IRequestClient requestClient,
            IFileSystemService fileSystemService)
        {
            _appFolderPath = appDirectoryPath.Path;
            _requestClient = requestClient;
            _fileSystemService = fileSystemService;
            Instance = this;
        }

        /// <summary>
        /// Downloads a file by the designated URL and stores it in designated path
        /// </summary>
        /// <param name="url">Link to download file</param>
        /// <param name="filepath">Local path to save the downloaded file</param>
        public async Task<bool> DownloadFileASync(string url, string filepath, CancellationToken cancellationToken, int timeoutInSeconds = 3600)
        {
            // Only HttpRequestException becomes false; cancellation and errors from creating or
            // writing the file propagate to the caller.
            try
            {
                using IRequest request = _requestClient.CreateRequest(HttpMethod.Get, url);
                request.Timeout = timeoutInSeconds;

                using IRequestResult response = await request.SendAsync(cancellationToken);
                response.EnsureSuccessStatusCode();

                // The output file is opened before the body is read, so a failure while copying
                // can leave a partial file at filepath.
                await using Stream fileStream = _fileSystemService.CreateFile(filepath);
                await using Stream responseStream = await response.ReadContentAsStreamAsync(cancellationToken);
                await responseStream.CopyToAsync(fileStream, cancellationToken);
                return true;
            }
            catch (HttpRequestException e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        public string GetStringFromServer(string fileName)
        {
            string serverAddress = ServerURL;
            string fileUrl = serverAddress + fileName;

            // Blocks the calling thread for the whole request and returns null on failure instead
            // of throwing.
            return GetStringFromURL(fileUrl);
        }

        public Task<string> GetStringFromServerAsync(string fileName, CancellationToken cancellationToken, int timeoutInSeconds = 5)
        {
            string serverAddress = ServerURL;
            string fileUrl = serverAddress + fileName;

            return GetStringFromURLAsync(fileUrl, cancellationToken, timeoutInSeconds);
        }
        
        /// <summary>
        /// Request creation sits outside the try, so its exceptions propagate unwrapped; failures
        /// inside are rethrown either as cancellation or as one of two wrapped exceptions.
        /// </summary>
        public async Task<string> GetStringFromURLAsync(string url, CancellationToken cancellationToken, int timeoutInSeconds = 5)
        {
            using IRequest request = _requestClient.CreateRequest(HttpMethod.Get, url);
            request.Timeout = timeoutInSeconds;

            try
            {
                using IRequestResult response = await request.SendAsync(cancellationToken);

                // Turns a cancellation that the send did not throw itself into a
                // TaskCanceledException, which the first catch lets through unchanged.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }

                response.EnsureSuccessStatusCode();

                string dataStr = await response.ReadContentAsStringAsync(cancellationToken);

                return dataStr;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Compares the whole message exactly, so any other wording of a lookup failure
                // becomes a DownloadFailureException.
                if (e.Message == k_NoSuchHostIsKnownErrorMessage)
                {
                    throw new FailToResolveURLException(url);
                }
                else
                {
                    throw new DownloadFailureException(e.Message, url);
                }
            }
        }
        
        public string GetStringFromURL(string urlAddr, int timeoutInSeconds = 5)
        {
            using IRequest request = _requestClient.CreateRequest(HttpMethod.Get, urlAddr);
            request.Timeout = timeoutInSeconds;

            try
            {
                using IRequestResult response = request.SendSync(CancellationToken.None);
                response.EnsureSuccessStatusCode();

                string dataStr = response.ReadContentAsStringSync();

                return dataStr;
            }
            catch
            {
                // Every error is swallowed, so null is the only failure signal callers get.
                return null;
            }
        }
        

        /// <summary>
        /// Returns null when the download fails, when the body is null, or when parseString rejects
        /// it; the fetch uses the default 5-second timeout and no cancellation.
        /// </summary>
        public async Task<VersionInfoForServer> ReadVersionInfoAsync()
        {
            string versionInfoStr;

            try
            {
                versionInfoStr = await GetStringFromServerAsync(k_VersionInfoFilePath, CancellationToken.None);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to download version info from the server.");
                Debug.LogException(e);
                versionInfoStr = null;
            }
            
            if (versionInfoStr == null)
            {
                return null;
            }
            
            VersionInfoForServer VersionInfoForServer = new VersionInfoForServer();

            if (!VersionInfoForServer.parseString(versionInfoStr))
            {
                return null;
            }

            return VersionInfoForServer;
        }
        
    }
}
