/*
 * Keeps the local replace-info data in step with a server copy by comparing version numbers. A
 * version is read from the first line that parses as an integer, either in the server's
 * version.txt or in the local one, skipping "//" comment lines; -1 means there is no usable
 * version. CheckNewUpdateAsync reports whether the server is newer. DownloadAndApplyNewUpdateAsync
 * fetches data.zip, extracts it into the replace-info directory and, only after a complete
 * extraction, downloads version.txt.
 */
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using System;
using System.IO;
using System.Threading;

using Debug = UnityEngine.Debug;

namespace Studio.Application.Services.DataManagement
{
    public class ReplaceInfoUpdateService : IReplaceInfoUpdateService
    {
        private string ServerURL
        {
            // This is recomputed on each read. A test-server file in the app directory redirects
            // the base URL.
            get
            {
                // Check if there is a Test Server configuration file
                string testServerFilepath = Path.Combine(_appDirectory, k_TestServerFileName);
                if (_fileSystemService.FileExists(testServerFilepath) == true)
                {
                    string customUpdateServerURL = _fileSystemService.ReadAllText(testServerFilepath);
                    customUpdateServerURL = customUpdateServerURL.Substring(0, customUpdateServerURL.LastIndexOf('/') + 1) + "ReplaceInfo/";
                    return customUpdateServerURL;
                }

                return "https://parts-updates.example/ReplaceData/";
            }
        }

        private const string _versionFilename = "version.txt";
        private const string _dataFilename = "data.zip";
        private const string k_TestServerFileName = "TestServer2.txt";

        public ReplaceInfoUpdateService(
            INetworkFileService networkFileService,
            IFileSystemService fileSystemService,
            StudioPath.ReplaceInfoDirectory replaceInfoDirectory,
            StudioPath.AppDirectory appDirectory)
        {
            _networkFileService = networkFileService;
            _fileSystemService = fileSystemService;
            _replaceInfoDirectory = replaceInfoDirectory.Path;
            _appDirectory = appDirectory.Path;
        }

        private async UniTask<int> GetVersionFromServerAsync()
        {
            var serverVersionURL = ServerURL + _versionFilename;
            string versionNumberString;
            try
            {
                versionNumberString = await _networkFileService.GetStringFromURLAsync(serverVersionURL, CancellationToken.None, 3);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to download ReplaceInfo Version from the server.");
                Debug.LogException(ex);

                // Every failure maps to -1, which CheckNewUpdateAsync reads as "no update".
                return -1;
            }

            if (string.IsNullOrEmpty(versionNumberString))
            {
                return -1;
            }

            var lines = versionNumberString.Split('\n');
            foreach (var line in lines)
            {

                // The first non-comment line that parses wins. For "// note\n7\n8" the result is
                // 7. int.TryParse tolerates surrounding whitespace such as a trailing '\r'.
                if (!line.StartsWith("//")
                    && int.TryParse(line, out var version))
                    return version;
            }

            return -1;
        }

        private int GetVersionFromLocal()
        {
            var replaceInfoVersionFile = Path.Combine(_replaceInfoDirectory, _versionFilename);

            // A missing local file gives -1, so any server version of 0 or more counts as newer.
            if (_fileSystemService.FileExists(replaceInfoVersionFile) == false)
            {
                return -1;
            }

            var lines = _fileSystemService.ReadAllLines(replaceInfoVersionFile);
            foreach (var line in lines)
            {
                if (!line.StartsWith("//")
                    && int.TryParse(line, out var version))
                    return version;
            }

            return -1;
        }

        public async UniTask<bool> CheckNewUpdateAsync()
        {
            // Check for current version
            var replaceInfoLocalVersion = GetVersionFromLocal();

            // Get Server Version
            var replaceInfoServerVersion = await GetVersionFromServerAsync();

            // An unreachable server or unreadable server version never reports an update.
            if (replaceInfoServerVersion < 0)
            {
                return false;
            }

            // Example: local 3 and server 4 give true; local 4 and server 4 give false.
            return replaceInfoServerVersion > replaceInfoLocalVersion;
        }

        public async UniTask<bool> DownloadAndApplyNewUpdateAsync(CancellationToken cancellationToken)
        {
            // The zip is downloaded into the same directory it is extracted to, so the directory
            // must exist first.
            _fileSystemService.CreateDirectory(_replaceInfoDirectory);

            var dataFilePath = Path.Combine(_replaceInfoDirectory, _dataFilename);

            // Only the downloads receive the cancellation token; extraction runs to the end once
            // started.
            if (await _networkFileService.DownloadFileASync(ServerURL + _dataFilename, dataFilePath, cancellationToken, 3600) == false)
            {
                return false;
            }

            bool isArchiveSafe;
            // This becomes false if any single entry fails, unlike the New Parts update, where
            // entry failures are only logged.
            bool isExtractionComplete = true;
            await using (var zipStream = _fileSystemService.GetFileStream(dataFilePath))
            {
                using (var zipFile = ZipFile.Read(zipStream))
                {
                    isArchiveSafe = ZipEntryPathUtility.TryResolveEntryPaths(
                        zipFile,
                        _replaceInfoDirectory,
                        out var resolvedEntries,
                        out var unsafeEntryName);
                    if (isArchiveSafe == false)
                    {
                        Debug.LogError(
                            $"Rejected ReplaceInfo update: entry '{unsafeEntryName}' " +
                            $"would be extracted outside {_replaceInfoDirectory}.");
                    }

                    foreach (var (zipEntry, fullPath) in resolvedEntries)
                    {
                        try
                        {
                            var parentDir = Path.GetDirectoryName(fullPath);
                            _fileSystemService.CreateDirectory(parentDir);

                            // Check if the zipEntry is a folder
                            if (zipEntry.IsDirectory) continue;

                            if (_fileSystemService.FileExists(fullPath)) _fileSystemService.DeleteFile(fullPath);

                            await using (var fileStream = _fileSystemService.CreateFile(fullPath))
                            {
                                zipEntry.Extract(fileStream);
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            isExtractionComplete = false;
                        }
                    }
                }
            }

            // The zip is removed whether or not extraction succeeded.
            _fileSystemService.DeleteFile(dataFilePath);
            if (isArchiveSafe == false || isExtractionComplete == false)
            {
                return false;
            }
            // version.txt is written last, so after any failure the local version stays old and
            // CheckNewUpdateAsync reports the update again next time.
            return await _networkFileService.DownloadFileASync(ServerURL + _versionFilename, Path.Combine(_replaceInfoDirectory, _versionFilename), cancellationToken, 10);
        }

        private readonly INetworkFileService _networkFileService;
        private readonly IFileSystemService _fileSystemService;
        private readonly string _replaceInfoDirectory;
        private readonly string _appDirectory;
    }
}
