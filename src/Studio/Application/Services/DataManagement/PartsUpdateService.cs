/*
 * Finds and installs New Parts updates by comparing a server history list with the local part
 * database version and the local history file. LocalDBVersion is read once from version.txt in the
 * constructor, and every selection step filters against it. PrepareDownloadNewUpdatesAsync picks
 * the versions to fetch, DownloadNewUpdatesAsync downloads each one as a zip and extracts it into
 * the updates directory, and RebuildIndexAsync rewrites the local history. Where the server is
 * reached through ServerURL, a test-server file in the app directory can redirect it. A failed
 * history download is logged and treated as an empty list rather than thrown.
 */
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.DataModel.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Debug = UnityEngine.Debug;

namespace Studio.Application.Services.DataManagement
{
    public class PartsUpdateService : IPartsUpdateService
    {
        public int LocalDBVersion { get; private set; }
        public bool IsNeedToShowNewPartsNotification { get; private set; }
        /// <summary>
        /// This is recomputed on every read, so creating, editing or deleting the test-server file
        /// takes effect without a restart.
        /// </summary>
        public string ServerURL
        {
            get
            {
                // Default URL
                string updateServerURL = DefaultServerURL;

                // Check if there is a Test Server configuration file
                string testServerFilepath = Path.Combine(_appDirectory, TestServerFileName);
                // With no test-server file, the default repository URL is used.
                if (_fileSystemService.FileExists(testServerFilepath) == false)
                {
                    return updateServerURL;
                }
                string customUpdateServerURL = _fileSystemService.ReadAllText(testServerFilepath);
                // An empty or whitespace-only file also falls back to the default.
                if (string.IsNullOrWhiteSpace(customUpdateServerURL))
                {
                    return updateServerURL;
                }

                customUpdateServerURL = customUpdateServerURL.Substring(0, customUpdateServerURL.LastIndexOf('/') + 1) + NewPartsRepositoryFolder;
                return customUpdateServerURL;
            }
        }

        public const string TestServerFileName = "TestServer2.txt";
        public const string NewPartsRepositoryFolder = "NewPartsRepository/";
        public const string HistoryFileName = "history.txt";
        public const string DefaultServerURL = "https://parts-updates.example/NewPartsRepository/";

        public PartsUpdateService(
            StudioPath.LDrawHomeDirectory lDrawHomeDirectory,
            StudioPath.AppDirectory appDirectory,
            INewPartsUpdatePathList newPartsUpdatePathList,
            IFileSystemService fileSystemService,
            StudioPath.NewPartsDirectory newPartsDirectory,
            StudioPath.NewPartsUpdatesDirectory newPartsUpdatesDirectory,
            INetworkFileService networkFileService)
        {
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _appDirectory = appDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _newPartsDirectory = newPartsDirectory.Path;
            _newPartsUpdatesDirectory = newPartsUpdatesDirectory.Path;
            _networkFileService = networkFileService;

            // LocalDBVersion is read once here and is never reloaded by this class.
            LoadLocalVersionInfo();
        }

        private void LoadLocalVersionInfo()
        {
            try
            {
                var versionTxtFile = Path.Combine(_lDrawHomeDirectory, "version.txt");
                if (_fileSystemService.FileExists(versionTxtFile))
                {
                    // Int32.Parse accepts leading and trailing whitespace, so a trailing newline
                    // in the file still parses.
                    LocalDBVersion = Int32.Parse(_fileSystemService.ReadAllText(versionTxtFile));
                }
            }
            catch (Exception ex)
            {
                // On a read or parse failure the exception is only logged, and LocalDBVersion
                // stays 0.
                Debug.LogException(ex);
            }
        }

        private List<PartsUpdateInfo> ParseUpdateInfoLines(string[] lines)
        {
            // Lines starting with "//" are comments. Lines that ParseLine returns null for are
            // dropped rather than failing the whole list.
            return lines
                .Where(l => l.StartsWith("//") == false)
                .Select(PartsUpdateInfoUtility.ParseLine)
                .Where(u => u != null)
                .ToList();
        }

        private async UniTask<List<PartsUpdateInfo>> GetUpdatesHistoryServerAsync()
        {
            var historyServerUrl = ServerURL + HistoryFileName;
            string updateHistoryText;
            try
            {
                updateHistoryText = await _networkFileService.GetStringFromURLAsync(historyServerUrl, CancellationToken.None, 3);
            }
            catch (Exception ex)
            {
                // Any download failure yields an empty list, so callers see the same result for
                // "server unreachable" and "no updates".
                Debug.LogException(new Exception("Failed to download New Parts Update History from the server. " + ex.Message));
                return new List<PartsUpdateInfo>();
            }
            if (string.IsNullOrEmpty(updateHistoryText))
            {
                return new List<PartsUpdateInfo>();
            }

            // The text is split on '\n' only, so any '\r' stays at the end of each line when
            // ParseLine receives it.
            var lines = updateHistoryText.Split('\n');
            return ParseUpdateInfoLines(lines);
        }

        private List<PartsUpdateInfo> GetUpdatesHistoryLocal()
        {
            var historyLocalFile = Path.Combine(_newPartsDirectory, HistoryFileName);

            if (_fileSystemService.FileExists(historyLocalFile))
            {
                var lines = _fileSystemService.ReadAllLines(historyLocalFile);
                return ParseUpdateInfoLines(lines);
            }

            return new List<PartsUpdateInfo>();
        }

        public async UniTask<List<PartsUpdateInfo>> PrepareDownloadNewUpdatesAsync()
        {
            Debug.Log("Prepare Download of New Updates");
            List<PartsUpdateInfo> results = new List<PartsUpdateInfo>();

            List<PartsUpdateInfo> updatesLocal;
            var updatesServer = await GetUpdatesHistoryServerAsync();
            updatesLocal = GetUpdatesHistoryLocal();

            // An update is kept if it is newer than LocalDBVersion and not already in the local
            // history, as decided by List.Contains on PartsUpdateInfo. Example: with
            // LocalDBVersion 10, server entries 9, 11 and 12, and 11 in the local history, only 12
            // is returned.
            foreach (var updateInfo in updatesServer)
            {
                if (updateInfo.VersionNo > LocalDBVersion && updatesLocal.Contains(updateInfo) == false)
                {
                    if (updateInfo.Mode != UpdateModeT.Silent)
                    {
                        // Only a non-silent update raises the flag, and nothing in this class
                        // clears it again.
                        IsNeedToShowNewPartsNotification = true;
                    }
                    results.Add(updateInfo);
                }
            }

            return results;
        }

        public async UniTask<bool> DownloadNewUpdatesAsync(List<PartsUpdateInfo> updateList)
        {
            // Updates directory must be created before starting to install new updates
            if(_fileSystemService.DirectoryExists(_newPartsUpdatesDirectory) == false)
            {
                // The directory is created first so the zip files and the extracted entries have
                // somewhere to go.
                _fileSystemService.CreateDirectory(_newPartsUpdatesDirectory);
            }

            // Updates are processed in list order, and each zip is extracted straight into the
            // updates directory.
            foreach (var updateInfo in updateList)
            {
                // Updates will be stored in order. Update packages will use the version number as the names of
                // each sub-folder.
                var updateZipPath = Path.Combine(_newPartsUpdatesDirectory, $"{updateInfo.VersionNo}.zip");

                // A failed download returns false at once, and updates already extracted earlier
                // in the loop stay on disk.
                if (await _networkFileService.DownloadFileASync(ServerURL + $"Updates/{updateInfo.VersionNo}.zip", updateZipPath, CancellationToken.None, 3600) == false) return false;

                bool isArchiveSafe;
                await using (var zipStream = _fileSystemService.GetFileStream(updateZipPath))
                {
                    using (var zipFile = ZipFile.Read(zipStream))
                    {
                        // Each entry's target path is resolved against the updates directory. The
                        // result is false, with the entry's name, when an entry would land outside
                        // it.
                        isArchiveSafe = ZipEntryPathUtility.TryResolveEntryPaths(
                            zipFile,
                            _newPartsUpdatesDirectory,
                            out var resolvedEntries,
                            out var unsafeEntryName);
                        if (isArchiveSafe == false)
                        {
                            Debug.LogError(
                                $"Rejected New Parts update {updateInfo.VersionNo}: entry '{unsafeEntryName}' " +
                                $"would be extracted outside {_newPartsUpdatesDirectory}.");
                        }

                        // Only entries returned in resolvedEntries are written.
                        foreach (var (zipEntry, fullPath) in resolvedEntries)
                        {
                            try
                            {
                                var parentDir = Path.GetDirectoryName(fullPath);
                                _fileSystemService.CreateDirectory(parentDir);

                                // Check if the zipEntry is a folder
                                if (zipEntry.IsDirectory) continue;

                                // An existing file is deleted first, so a later version overwrites
                                // an earlier one.
                                if (_fileSystemService.FileExists(fullPath)) _fileSystemService.DeleteFile(fullPath);

                                await using (var fileStream = _fileSystemService.CreateFile(fullPath))
                                {
                                    zipEntry.Extract(fileStream);
                                    fileStream.Close();
                                }
                            }
                            catch (Exception e)
                            {
                                // A failed entry is logged and skipped, and it does not make the
                                // method return false.
                                Debug.LogException(e);
                            }
                        }
                    }
                }

                // The zip is deleted whether or not the archive passed the path check. An unsafe
                // archive then stops the loop with false.
                _fileSystemService.DeleteFile(updateZipPath);
                if (isArchiveSafe == false) return false;
            }

            return true;
        }

        public void RemoveAllCachedUpdates()
        {
            // Removes the updates directory and everything under it.
            if (_fileSystemService.DirectoryExists(_newPartsUpdatesDirectory))
                _fileSystemService.DeleteDirectory(_newPartsUpdatesDirectory, true);
        }

        public async UniTask RebuildIndexAsync()
        {
            var filename = Path.Combine(_newPartsDirectory, HistoryFileName);
            if (_fileSystemService.FileExists(filename))
            {
                // The old history is deleted before the server is asked, so a failed download (an
                // empty list) leaves an empty file.
                _fileSystemService.DeleteFile(filename);
            }

            var indexServer = await GetUpdatesHistoryServerAsync();
            // Only versions newer than LocalDBVersion are kept. They are written one per line as
            // "VersionNo<TAB>Mode", using the enum's name for the mode.
            indexServer.RemoveAll(s => s.VersionNo <= LocalDBVersion);

            _fileSystemService.CreateDirectory(_newPartsDirectory);
            _fileSystemService.WriteAllLines(filename, indexServer.Select(i => $"{i.VersionNo}\t{i.Mode}"));
        }

        public List<string> GetOutdatedLocalUpdates()
        {
            // Returns the update folders, in their sorted order, whose name is an integer no
            // greater than LocalDBVersion; other names are skipped. Example: with LocalDBVersion
            // 12, folders "11", "12", "13" and "tmp" give "11" and "12".
            return _newPartsUpdatePathList
                   .GetSortedNewPartsSubFolders()
                   .Where(dir =>
                   {
                       var versionInDir = Path.GetFileName(dir);
                       return Int32.TryParse(versionInDir, out var versionNo) && versionNo<=LocalDBVersion;
                   })
                   .ToList();
        }

        private readonly string _lDrawHomeDirectory;
        private readonly string _appDirectory;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly IFileSystemService _fileSystemService;
        private readonly string _newPartsDirectory;
        private readonly string _newPartsUpdatesDirectory;
        private readonly INetworkFileService _networkFileService;
    }
}
