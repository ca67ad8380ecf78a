/*
 * Lists official part files from a configured parts folder, finds a manifest two directories above
 * it, and keeps the installed official brick database current. The updater gets the latest
 * database link from the partner API and compares its modification time with the time stored by
 * the version checker. If the database is newer and the user confirms, it downloads a zip, deletes
 * the old bricks directory, unzips into cached application data and deletes the zip. The timestamp
 * is written only after a full install, so a failed or declined update is offered again next time.
 * Errors are logged and shown in a dialog, not thrown to the caller.
 */
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using PartnerTool.PartnerToolBackend;
using Studio.DataModel.Info;
using Studio.View.Dialogs;
using UnityEngine;

namespace PartnerTool.OfficialBricks
{
    public class OfficialPartsService : IOfficialPartsService
    {
        public const string OfficialPartsDirectoryInLDrawName = "OfficialParts";
        public const string OfficialPartsManifestFilename = "OfficialPartsManifest.json";
        
        readonly IFileSystemService _fileSystemService;
        readonly string _partsFolderPath;

        public OfficialPartsService(IFileSystemService fileSystemService, StudioPath.OfficialBrickPartsDirectory officialBrickPartsDirectory)
        {
            _fileSystemService = fileSystemService;
            _partsFolderPath = officialBrickPartsDirectory.Path;
        }

        /// <summary>
        /// Returns the configured parts folder first, then an OfficialParts folder under the Unity
        /// data path; GetPartsNameList and GetPartsPathList scan only the first of these.
        /// </summary>
        public List<string> GetFolderPathList()
        {
            return new List<string>() 
            {
                _partsFolderPath,
                Path.Combine(Application.dataPath, OfficialPartsDirectoryInLDrawName)
            };
        }

        /// <summary>
        /// Uses the same filter as GetPartsPathList but keeps bare names, so "/x/parts/3001.dat"
        /// yields "3001.dat". A missing folder gives an empty list, not an exception.
        /// </summary>
        public List<string> GetPartsNameList()
        {
            var partsFiles = new List<string>();
            if (_fileSystemService.DirectoryExists(_partsFolderPath))
            {
                var files = _fileSystemService.EnumerateFiles(_partsFolderPath);

                foreach (var file in files)
                {
                    if (AcceptableFileMask(file))
                    {
                        partsFiles.Add(Path.GetFileName(file));
                    }
                }
            }
            
            return partsFiles;
        }
        
        /// <summary>
        /// Returns full paths, in the order the file system service enumerates them.
        /// </summary>
        public List<string> GetPartsPathList()
        {
            var partsFiles = new List<string>();
            if (_fileSystemService.DirectoryExists(_partsFolderPath))
            {
                var files = _fileSystemService.EnumerateFiles(_partsFolderPath);

                foreach (var file in files)
                {
                    if (AcceptableFileMask(file))
                    {
                        partsFiles.Add(file);
                    }
                }
            }
            
            return partsFiles;
        }

        /// <summary>
        /// Climbs two levels, so a parts folder "/a/b/c" makes "/a" the folder searched. An empty
        /// string means the folder or manifest is absent, and callers have to test for it.
        /// </summary>
        public string GetOfficialPartsManifestFile()
        {
            var officialPartsDatabaseFolder = Directory.GetParent(_partsFolderPath).Parent.FullName;
            if (_fileSystemService.DirectoryExists(officialPartsDatabaseFolder))
            {
                var databaseFilePath = Path.Combine(officialPartsDatabaseFolder, OfficialPartsManifestFilename);
                if (_fileSystemService.FileExists(databaseFilePath))
                {
                    return databaseFilePath;
                }
            }

            return "";
        }
        
        /// <summary>
        /// Dot-files are rejected first, so ".x.dat" fails. The extension test is case-sensitive,
        /// so "3001.DAT" is also rejected.
        /// </summary>
        bool AcceptableFileMask(string filePath) {
            if (Path.GetFileName(filePath).StartsWith("."))
            {
                return false;
            }
            var extension = Path.GetExtension(filePath);
            return extension == ".dat" || extension == ".col" || extension == ".conn";
        }
    }
    
    public class OfficialPartsUpdater : IOfficialPartsUpdater
    {
        readonly IFileSystemService _fileSystemService;
        readonly IPartnerToolApi _partnerToolApi;
        readonly IOfficialPartsVersionChecker _officialPartsVersionChecker;
        readonly StudioPath.CachedApplicationDataDirectory _cachedApplicationDataDirectory;
        readonly StudioPath.OfficialBricksDirectory _officialBricksDirectory;
        readonly IOkayDialog.Factory _okayDialogFactory;
        readonly IConfirmationDialog.Factory _confirmationDialogFactory;

        public OfficialPartsUpdater(
            IFileSystemService fileSystemService,
            IPartnerToolApi partnerToolApi,
            StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory,
            StudioPath.OfficialBricksDirectory officialBricksDirectory,
            IOkayDialog.Factory okayDialogFactory,
            IConfirmationDialog.Factory confirmationDialogFactory,
            IOfficialPartsVersionChecker officialPartsVersionChecker)
        {
            _officialPartsVersionChecker = officialPartsVersionChecker;
            _fileSystemService = fileSystemService;
            _partnerToolApi = partnerToolApi;
            _cachedApplicationDataDirectory = cachedApplicationDataDirectory;
            _officialBricksDirectory = officialBricksDirectory;
            _okayDialogFactory = okayDialogFactory;
            _confirmationDialogFactory = confirmationDialogFactory;
        }

        /// <summary>
        /// Progress goes through the callback as (value, total, message). Any exception from the
        /// check, download or install is caught below and shown as one generic error dialog.
        /// </summary>
        public async Cysharp.Threading.Tasks.UniTask UpdateBricksAsync(System.Action<int, int, string> progressCallback)
        {
            try
            {
                progressCallback?.Invoke(10, 100, "Checking for official parts database update");
                
                var latestDatabase = await _partnerToolApi.GetBrickDatabaseFileLinkAsync();
                
                var lastUpdateTimeUtc = _officialPartsVersionChecker.GetLastUpdateTimeUtc();
                // A stored time equal to or later than the server's means no update. With no
                // stored time, the checker returns DateTime.MinValue, so the update is always
                // offered.
                if (lastUpdateTimeUtc >= latestDatabase.UtcLastModified)
                {
                    progressCallback?.Invoke(100, 100, "Official bricks is already up to date");
                    return;
                }

                // Integer division truncates: 5,767,168 bytes gives 5, and anything under 1 MB
                // shows as 0 MB.
                var packageSize = latestDatabase.Size / 1024 / 1024;
                if (!await AskUserToUpdateAsync(packageSize))
                {
                    progressCallback?.Invoke(100, 100, "Official parts database update skipped by user");
                    return;
                }

                await DownloadAndInstallNewBricks(progressCallback, latestDatabase.PresignedUrl);
                
                // Only reached if the install finished without throwing, so an interrupted install
                // leaves the old timestamp in place.
                _officialPartsVersionChecker.UpdateLastUpdateTime();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                
                await ShowUserErrorAsync("Something went wrong while checking for official parts update.");
            }
        }

        /// <summary>
        /// Order matters. The download must succeed before the old bricks are deleted; otherwise a
        /// failed download would leave no bricks at all.
        /// </summary>
        async Cysharp.Threading.Tasks.UniTask DownloadAndInstallNewBricks(System.Action<int, int, string> progressCallback, string downloadUrl)
        {
            var downloadTo = Path.Combine(_cachedApplicationDataDirectory.Path, "OfficialParts.zip");
            
            try
            {
            
                // A false result becomes an exception, and the catch wraps it again. The caller
                // therefore sees "Failed to download official bricks" with the cause as the inner
                // exception. A download fraction of 0.5 reports 50 out of 100.
                if (!await _partnerToolApi.DownloadFileAsync(downloadUrl, downloadTo, new System.Progress<float>(progress =>
                    {
                        progressCallback?.Invoke((int)(progress * 100), 100, "Downloading latest official bricks");
                    })))
                {
                    throw new System.Exception("Failed to download official bricks from the server.");
                }
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Failed to download official bricks", e);
            }
            
            // Progress falls back to 50 here after the download reached up to 100. The yield
            // returns to the player loop once before the blocking delete runs.
            progressCallback?.Invoke(50, 100, "Removing old bricks");
            await Cysharp.Threading.Tasks.UniTask.Yield();
            if (_fileSystemService.DirectoryExists(_officialBricksDirectory.Path))
            {
                _fileSystemService.DeleteDirectory(_officialBricksDirectory.Path, true);
            }
            // The archive is extracted into the cached data root, not into the bricks directory.
            // The archive's own internal paths decide where the new bricks land.
            await _fileSystemService.UnzipFileAsync(downloadTo, _cachedApplicationDataDirectory.Path, new System.Progress<BasicProgressData>(p =>
                {
                    progressCallback?.Invoke((int)p.ProgressValue, (int)p.Total, "Installing latest official bricks");
                }));
            
            // The zip is removed only after a successful unzip. If extraction throws, it stays in
            // the cache.
            _fileSystemService.DeleteFile(downloadTo);
            
            progressCallback?.Invoke(100, 100, "Official bricks updated successfully");
        }
        
        /// <summary>
        /// userResponse starts false, so closing the dialog without a Submitted event counts as
        /// declining.
        /// </summary>
        async Cysharp.Threading.Tasks.UniTask<bool> AskUserToUpdateAsync(int packageSize)
        {
            bool userResponse = false;
            var confirmationDialog = _confirmationDialogFactory.Create(new IConfirmationDialog.InitializationData()
            {
                Title = "Official parts update",
                Content = $"The brick database has been updated. Do you want to install the update? Download size is {packageSize} MB.",
                ConfirmButtonText = "Update",
                CancelButtonText = "Not now"
            });
            
            // The handler is attached before awaiting close, so a submission made while the dialog
            // is open is captured.
            confirmationDialog.Submitted += response =>
            {
                userResponse = response;
            };

            await confirmationDialog.AwaitClose();

            return userResponse;
        }
        
        async Cysharp.Threading.Tasks.UniTask ShowUserErrorAsync(string message)
        {
            await _okayDialogFactory.Create(new IOkayDialog.InitializationData()
            {
                Title = "Error",
                Content = message
            }).AwaitClose();
        }
    }

    /// <summary>
    /// Stores the time of the last successful install as text in the cached application data
    /// directory.
    /// </summary>
    public class OfficialPartsVersionChecker : IOfficialPartsVersionChecker
    {
        const string k_OfficialPartsLastUpdateFile = "OfficialPartsLastUpdate.txt";
        readonly IFileSystemService _fileSystemService;
        readonly StudioPath.CachedApplicationDataDirectory _cachedApplicationDataDirectory;

        public OfficialPartsVersionChecker(IFileSystemService fileSystemService, StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory)
        {
            _fileSystemService = fileSystemService;
            _cachedApplicationDataDirectory = cachedApplicationDataDirectory;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the file is missing or unparsable; an unparsable file is
        /// also logged. Either case makes the updater offer the update.
        /// </summary>
        public System.DateTime GetLastUpdateTimeUtc()
        {
            var lastUpdateFile = Path.Combine(_cachedApplicationDataDirectory.Path, k_OfficialPartsLastUpdateFile);
            var lastUpdateTime = System.DateTime.MinValue;
            if (_fileSystemService.FileExists(lastUpdateFile))
            {
                System.DateTime readTime;
                // Parsed with the invariant culture to match how UpdateLastUpdateTime writes it.
                // With DateTimeStyles.None the result has unspecified Kind, and it is compared
                // with the server time as a plain value.
                var parseSuccess = System.DateTime.TryParse(_fileSystemService.ReadAllText(lastUpdateFile), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out readTime);
                
                if (parseSuccess)
                {
                    lastUpdateTime = readTime;
                }
                else
                {
                    Debug.LogError($"Failed to parse last update time from file: {lastUpdateFile}");
                }
            }

            return lastUpdateTime;
        }

        public void UpdateLastUpdateTime()
        {
            var lastUpdateFile = Path.Combine(_cachedApplicationDataDirectory.Path, k_OfficialPartsLastUpdateFile);
            // Records the local clock at install time, not the server's modification time.
            // Invariant formatting keeps whole seconds only, so fractional seconds are lost on the
            // way back.
            _fileSystemService.WriteAllText(lastUpdateFile, System.DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
