/*
 * Applies a patch archive left on disk, if one exists, by extracting it over the current directory
 * at startup. ExecuteAsync retries only on zip read errors. TryApplyPatchAsync asks
 * TryResolvePatch to check every entry path and the optional deletion list against the current
 * directory. It then checks write permission on existing target files before anything is deleted
 * or extracted. After a successful apply, the archive is deleted and the executable permission is
 * adjusted on OSX. The window is brought to the front when the loop ends.
 */
using ApplicationUtility = Script.Supports.Utils.ApplicationUtility;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Utility;
using Studio.DataModel.Info;
using Studio.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Studio.Startup.Initialization.Steps
{
    public class ApplyPatcherUpdateStep : IInitializationStep
    {
        /// <summary>
        /// Archive entry whose lines list relative paths to delete. This entry is itself never
        /// extracted.
        /// </summary>
        public const string DeletionFileName = "delete.txt";
        /// <summary>
        /// Entries carrying this exact comment are skipped during extraction.
        /// </summary>
        public const string DeletionCommentString = "Deleted";

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        private readonly IFileSystemService _fileSystemService;

        private readonly string _patcherUpdateZipFilePath = String.Empty;
        private readonly string _currentDirectoryPath = String.Empty;
        private readonly string _appDirectoryPath = String.Empty;
        
        private const int k_DelayBetweenRetriesMs = 100;
        private const int k_DelayAfterSuccessMs = 1000;
        /// <summary>
        /// 30 tries spaced 100 ms apart give about 3000 ms of waiting on zip read errors. After
        /// that the step gives up without throwing.
        /// </summary>
        private const int k_MaxRetries = 30;

        public ApplyPatcherUpdateStep(
            IFileSystemService fileSystemService,
            StudioPath.PatcherUpdateZipFile patcherUpdateZipFile,
            StudioPath.CurrentDirectory currentDirectory,
            StudioPath.AppDirectory appDirectory)
        {
            _fileSystemService = fileSystemService;

            _patcherUpdateZipFilePath = patcherUpdateZipFile.Path;
            _currentDirectoryPath = currentDirectory.Path;
            _appDirectoryPath = appDirectory.Path;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            Debug.Log("ApplyPatcherUpdateIfExist");
            
            for (int i = 0; i < k_MaxRetries; ++i)
            {
                try
                {
                    if (_fileSystemService.FileExists(_patcherUpdateZipFilePath))
                    {
                        // A rejected patch or a missing permission ends the loop and leaves the
                        // archive on disk.
                        if (!await TryApplyPatchAsync())
                            break;

                        // Cancellation during this wait throws OperationCanceledException. It is
                        // not caught here, so the already applied archive stays on disk.
                        await UniTask.Delay(k_DelayAfterSuccessMs, DelayType.Realtime, cancellationToken: cancellationToken);
                        _fileSystemService.DeleteFile(_patcherUpdateZipFilePath);
                        StudioLauncherUtility.ChangePermissionOfExecutableOnOSX(_appDirectoryPath);
                    }

                    // Reached on success or when no archive exists. Only a ZipException leads to
                    // another try.
                    break;
                }
                catch (ZipException e)
                {
                    // Exceptions other than ZipException propagate out of the step uncaught.
                    Debug.LogException(e);
                    await UniTask.Delay(k_DelayBetweenRetriesMs, DelayType.Realtime, cancellationToken: cancellationToken);
                }
            }
            
            ApplicationUtility.SwitchToThisWindow();
        }

        private async UniTask<bool> TryApplyPatchAsync()
        {
            // The archive stream stays open until the method returns, which covers the extraction
            // of every entry.
            await using var file = _fileSystemService.GetFileStream(_patcherUpdateZipFilePath);
            using var zipFile = ZipFile.Read(file);
            if (!TryResolvePatch(zipFile, out var entries, out var filesToDelete))
                return false;

            // All entries are checked first. A read-only existing file then aborts the patch
            // before any file is deleted or overwritten.
            bool hasWritePermission = true;
            
            foreach (var (entry, entryFilename) in entries)
            {
                if(_fileSystemService.FileExists(entryFilename)
                   && !_fileSystemService.HasWritePermissionOnFile(entryFilename))
                {
                    hasWritePermission = false;
                    Debug.LogException(new Exception("Missing expected write permission on file " + entry.FileName));
                    break;
                }
            }
            
            if (!hasWritePermission)
                return false;
            
            // Deletions run before extraction. A path that is listed in delete.txt and is also an
            // archive entry therefore ends up with the archive's content.
            foreach (var f in filesToDelete)
                if (_fileSystemService.FileExists(f))
                    _fileSystemService.DeleteFile(f);

            foreach (var (entry, entryFilename) in entries)
            {
                if (entry.Comment == DeletionCommentString || entry.FileName == DeletionFileName)
                    continue;
                
                var directoryName = Path.GetDirectoryName(entryFilename);
                // Parent directories are created for every entry, including directory entries,
                // which get no file written.
                _fileSystemService.CreateDirectory(directoryName);
                
                if (!entry.IsDirectory)
                {
                    await using var stream = _fileSystemService.CreateFile(entryFilename);
                    entry.Extract(stream);
                }
            }

            return true;
        }

        private bool TryResolvePatch(ZipFile zipFile,
            out List<(ZipEntry Entry, string AbsolutePath)> entries,
            out List<string> filesToDelete)
        {
            filesToDelete = new List<string>();

            // Any entry that resolves outside the current directory rejects the whole patch, so
            // nothing is partly applied.
            if (!ZipEntryPathUtility.TryResolveEntryPaths(zipFile, _currentDirectoryPath,
                    out entries, out var offendingEntry))
            {
                Debug.LogError($"Rejected patcher update: entry '{offendingEntry}' would be extracted outside " +
                               $"{_currentDirectoryPath}.");
                return false;
            }

            // Without delete.txt the deletion list stays empty.
            if (!zipFile.ContainsEntry(DeletionFileName))
                return true;

            foreach (var relativePath in ReadDeletionList(zipFile[DeletionFileName]))
            {
                // delete.txt may list the current directory itself; it is skipped and not deleted.
                if (relativePath.RefersToDirectoryItself())
                    continue;
                
                // Each listed path must resolve inside the current directory. One path outside it
                // rejects the entire patch.
                if (!SafePathUtility.TryCombineWithinDirectory(_currentDirectoryPath, relativePath,
                        out var absolutePath))
                {
                    Debug.LogError($"Rejected patcher update: delete.txt lists '{relativePath}', which is " +
                                   $"outside {_currentDirectoryPath}.");
                    // Both outputs are cleared so that a rejected patch returns no paths.
                    entries.Clear();
                    filesToDelete.Clear();
                    return false;
                }

                filesToDelete.Add(absolutePath);
            }

            return true;
        }

        private static List<string> ReadDeletionList(ZipEntry entry)
        {
            using var streamReader = new MemoryStream();
            entry.Extract(streamReader);
        
            var result = new List<string>();
            // Splitting on both '\n' and '\r' turns a CRLF ending into an extra empty string. For
            // example, "a\r\nb" gives "a", "", "b", and the next line keeps "a" and "b".
            result.AddRange(System.Text.Encoding.UTF8.GetString(streamReader.ToArray()).Split('\n', '\r'));
            // Blank and whitespace-only lines are dropped. Kept lines are not trimmed, so
            // surrounding spaces stay part of the path.
            result.RemoveAll((s) => string.IsNullOrEmpty(s.Trim()));
            return result;
        }
    }
}
