/*
 * Computes and caches the application's folder locations, and offers static helpers that check
 * whether a file can be created or overwritten. Zenject builds the instance from injected path
 * assets, the renderer paths and a system info service. The constructor copies their paths into
 * fields and publishes the instance through the static Instance, which Dispose clears. Each lazy
 * property builds its path on first read, makes it absolute with Path.GetFullPath and returns the
 * stored string after that, so later changes to the environment or the current directory are not
 * seen. The static helpers test permissions by opening files for write and deleting any file they
 * created, and the duplicate-name helpers add rising numeric suffixes until a name is free.
 */
using System;
using System.IO;
using Studio.Application.Services.Info;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

namespace Studio.Application.Configuration.Path
{
    /// <summary>
    /// Most of the directories below are worked out on first read, made absolute, and then cached
    /// for the life of the instance.
    /// </summary>
    public class StudioPathInfoManager : IValidatable, IDisposable
    {
        /// <summary>
        /// These relative folders end with "/" so that combining them with a base folder yields a
        /// folder path; BucketRelativePath and AutoSavedModelsRelativePath are joined to
        /// CachedAppDataDirectory below.
        /// </summary>
        public const string BucketRelativePath = "Buckets/";
        public const string AutoSavedModelsRelativePath = "AutoSavedModels/";
        public const string CustomPartsRelativePath = "CustomParts/";

        private const string k_InjectedPathError = "Path Asset has not been configured in the project: ";

        /// <summary>
        /// A null cache field means not computed yet; if GetFullPath throws, the field stays null
        /// and the next read tries again.
        /// </summary>
        private string _appFolderPath;
        private string _colladaMeshDir;
        private string _currentDirectoryPath;
        /// <summary>
        /// Read from the injected renderer paths once in the constructor, so a missing temp-path
        /// asset fails at construction rather than on first use.
        /// </summary>
        private readonly string _povRayRenderTempDataPath;
        private string _defaultAppTestFolderPath;
        private string _defaultAutoSaveModelDir;
        private string _defaultBucketFolderDir;
        private string _defaultCachedAppDataDirectory;
        private string _defaultCustomColorDirectory;
        private string _defaultDocumentDirectory;
        private string _defaultHomeDirectory;
        private string _defaultInstructionCustomLayoutDir;
        private string _defaultManualDir;
        private string _applicationDataDirectory;
        private string _defaultPhotoRealisticRendererCachedDataDir;
        private string _defaultPhotoRealisticRendererHomeDir;
        private string _defaultPovrayCachedDataDir;
        private string _defaultPovrayHomeDir;
        private string _defaultRenderPresetsDataDir;
        private string _defaultRenderQueueCachedDataDir;
        private string _defaultReplaceInfoDirectory;
        private string _defaultSketchfabCachedDataDir;
        private string _defaultSubmodelPaletteModelDataDirectory;
        private string _newPartsDir;
        private readonly ISystemInfoService _systemInfoService;

        /// <summary>
        /// Set at the end of the constructor and set back to null by Dispose; with more than one
        /// instance it refers to the newest one, and disposing any instance clears it.
        /// </summary>
        public static StudioPathInfoManager Instance { get; private set; }

        public string AppTestFolderPath
        {
            get
            {
                if (_defaultAppTestFolderPath != null) return _defaultAppTestFolderPath;
                
                // In the editor this becomes the current directory plus "DataForTest/". In a
                // Windows player it is two levels above StreamingAssets, and nothing is appended.
                _defaultAppTestFolderPath = _currentDirectoryPath;
                
                // On any other platform, such as a macOS player, the current directory is used as
                // it is, with nothing appended.
                if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
                    _defaultAppTestFolderPath = UnityEngine.Application.streamingAssetsPath + "/../../";
                
                if (UnityEngine.Application.platform == RuntimePlatform.OSXEditor)
                    _defaultAppTestFolderPath += "DataForTest/";
                else if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
                    _defaultAppTestFolderPath += "DataForTest/";
                
                // GetFullPath collapses the "../../" segments, so the cached value is absolute and
                // holds no relative parts.
                _defaultAppTestFolderPath = System.IO.Path.GetFullPath(_defaultAppTestFolderPath);

                return _defaultAppTestFolderPath;
            }
        }

        public string DefaultUserHomeDirectory
        {
            get
            {
                if (_defaultHomeDirectory != null) return _defaultHomeDirectory;

                // The trailing "/" survives GetFullPath, so callers can append a file name
                // straight to the result.
                _defaultHomeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/";
                _defaultHomeDirectory = System.IO.Path.GetFullPath(_defaultHomeDirectory);

                return _defaultHomeDirectory;
            }
        }

        public string DefaultUserDocumentDirectory
        {
            get
            {
                if (_defaultDocumentDirectory != null) return _defaultDocumentDirectory;

                _defaultDocumentDirectory = DefaultUserHomeDirectory;
                _defaultDocumentDirectory = System.IO.Path.GetFullPath(_defaultDocumentDirectory);
                
                // MacOS sometimes return Wrong Documents path.
                // Try getting correct path manually
                if (_systemInfoService.IsMacOS())
                {
                    // The Documents folder is used only if it exists; otherwise the home folder is
                    // kept.
                    var correctPath = System.IO.Path.Combine(_defaultDocumentDirectory, "Documents");
                    
                    // Unlike the other properties, this result comes from Path.Combine without a
                    // trailing separator, and the Directory.Exists outcome at first read is what
                    // stays cached.
                    if (Directory.Exists(correctPath))
                        _defaultDocumentDirectory = correctPath;
                }
                
                return _defaultDocumentDirectory;
            }
        }

        /// <summary>
        /// Set only in the constructor from the injected cached-data asset, and read here through
        /// AutoSaveModelDirectory and BucketFolderDirectory.
        /// </summary>
        private string CachedAppDataDirectory { get; }
        
        /// <summary>
        /// Not cached: each read calls GetFolderPath and GetFullPath again. It is a separate folder
        /// under LocalApplicationData, not the one StudioReplaceInfoDirectory and
        /// DefaultSubmodelPaletteModelDataDirectory use.
        /// </summary>
        public string CachedAppDataBackupDirectory =>
            System.IO.Path.GetFullPath(
                $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}/Stud.io Backup/");

        public string StudioReplaceInfoDirectory
        {
            get
            {
                if (_defaultReplaceInfoDirectory == null)
                {
                    // The "/" separators in the interpolated string are turned into the platform's
                    // own separator by GetFullPath on Windows.
                    _defaultReplaceInfoDirectory = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}/Stud.io/ReplaceInfo/";
                    _defaultReplaceInfoDirectory = System.IO.Path.GetFullPath(_defaultReplaceInfoDirectory);
                }

                return _defaultReplaceInfoDirectory;
            }
        }

        public string DefaultSubmodelPaletteModelDataDirectory
        {
            get
            {
                if (_defaultSubmodelPaletteModelDataDirectory == null)
                {
                    // Built from LocalApplicationData directly, not from BucketFolderDirectory or
                    // CachedAppDataDirectory, so it does not follow changes to the injected
                    // cached-data asset.
                    var submodelBuckets = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}/Stud.io/Buckets/Folders/SubModels/";
                   
                    _defaultSubmodelPaletteModelDataDirectory = submodelBuckets;
                    _defaultSubmodelPaletteModelDataDirectory = System.IO.Path.GetFullPath(_defaultSubmodelPaletteModelDataDirectory);
                }

                return _defaultSubmodelPaletteModelDataDirectory;
            }
        }

        public string NewPartsPaletteDirectory
        {
            get
            {
                if (_newPartsDir == null)
                {
                    // This resolves to the same folder as ApplicationDataDirectory.
                    _newPartsDir = _appFolderPath + "/data/";
                    _newPartsDir = System.IO.Path.GetFullPath(_newPartsDir);
                }

                return _newPartsDir;
            }
        }

        public string PhotoRealisticRendererCachedDataDirectory
        {
            get
            {
                // On macOS this reuses the renderer temp path captured in the constructor.
                // Elsewhere it is a "Studio\" folder under ALLUSERSPROFILE; for example,
                // C:\ProgramData gives C:\ProgramData\Studio\.
                if (_defaultPhotoRealisticRendererCachedDataDir == null)
                {
                    // On Windows ALLUSERSPROFILE must be set, because Path.Combine throws on a
                    // null argument.
                    _defaultPhotoRealisticRendererCachedDataDir = _systemInfoService.IsMacOS() ? _povRayRenderTempDataPath : 
                        System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Studio\\");

                    _defaultPhotoRealisticRendererCachedDataDir = System.IO.Path.GetFullPath(_defaultPhotoRealisticRendererCachedDataDir);
                }

                return _defaultPhotoRealisticRendererCachedDataDir;
            }
        }

        public string AutoSaveModelDirectory
        {
            get
            {
                if (_defaultAutoSaveModelDir == null)
                {
                    // For example, a cached-data folder "X/" gives "X/AutoSavedModels/".
                    // Path.Combine adds no second separator when the base already ends in one.
                    _defaultAutoSaveModelDir = System.IO.Path.Combine(CachedAppDataDirectory, AutoSavedModelsRelativePath);
                    _defaultAutoSaveModelDir = System.IO.Path.GetFullPath(_defaultAutoSaveModelDir);
                }

                return _defaultAutoSaveModelDir;
            }
        }

        public string BucketFolderDirectory
        {
            get
            {
                if (_defaultBucketFolderDir == null)
                {
                    _defaultBucketFolderDir = System.IO.Path.Combine(CachedAppDataDirectory, BucketRelativePath);
                    _defaultBucketFolderDir = System.IO.Path.Combine(CachedAppDataDirectory, BucketRelativePath);
                    _defaultBucketFolderDir = System.IO.Path.GetFullPath(_defaultBucketFolderDir);
                }

                return _defaultBucketFolderDir;
            }
        }
        
        public string ApplicationDataDirectory
        {
            get
            {
                if (_applicationDataDirectory == null)
                {
                    // If the injected app folder is relative, GetFullPath resolves it against the
                    // process's current directory at the moment of first read.
                    _applicationDataDirectory = _appFolderPath + "/data/";
                    _applicationDataDirectory = System.IO.Path.GetFullPath(_applicationDataDirectory);
                }

                return _applicationDataDirectory;
            }
        }

        public string ManualDirectory
        {
            get
            {
                if (_defaultManualDir == null)
                {
                    _defaultManualDir = _appFolderPath + "/Manual/";
                    _defaultManualDir = System.IO.Path.GetFullPath(_defaultManualDir);
                }

                return _defaultManualDir;
            }
        }
        
        /// <summary>
        /// Assigned once in the constructor from the injected asset; unlike most properties here it
        /// is not made absolute.
        /// </summary>
        public string CustomPartsDir { get; }
        
        /// <summary>
        /// Each injected StudioPath value is read once for its Path here. Instance is assigned
        /// last, so it is published only after every field is set.
        /// </summary>
        public StudioPathInfoManager(StudioPath.AppDirectory appDirectoryPath, 
            StudioPath.CurrentDirectory currentDirectoryPath, 
            StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory,
            StudioPath.CustomPartsDirectory customPartsDirectoryPath,
            IPovRayApplicationPaths povRayApplicationPaths,
            ISystemInfoService systemInfoService)
        {
            _currentDirectoryPath = currentDirectoryPath.Path;
            _appFolderPath = appDirectoryPath.Path;
            _povRayRenderTempDataPath = povRayApplicationPaths.TempRenderDataPath;
            CachedAppDataDirectory = cachedApplicationDataDirectory.Path;
            CustomPartsDir = customPartsDirectoryPath.Path;
            _systemInfoService = systemInfoService;

            Instance = this;
        }

        /// <summary>
        /// Check to see file can be overwritten.
        /// </summary>
        /// <param name="newFilePath">path to file that may ber overwritten</param>
        public static FileOverwriteReturnT TestFileOverwrite(string newFilePath)
        {
            // Checks the parent folder first, so that a missing folder is reported as
            // TargetDirNotExist rather than as Unknown.
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(newFilePath))) return FileOverwriteReturnT.TargetDirNotExist;
            
            // A bare file name has an empty directory part, which Directory.Exists rejects, so it
            // returns TargetDirNotExist. Within the probe, UnauthorizedAccessException maps to
            // TargetDirPermission and any IOException, such as a file held open elsewhere, to
            // Unknown; other exception types reach the caller.
            try
            {
                var fileExist = File.Exists(newFilePath);
                try
                {
                    // Opening for write without writing leaves existing contents unchanged.
                    using var _ = File.OpenWrite(newFilePath);
                }
                // Fixed case: "File already exists" 800700B7
                finally
                {
                    // Deletes only a file that this probe created, never one that already existed.
                    if (!fileExist && File.Exists(newFilePath))
                        File.Delete(newFilePath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                return FileOverwriteReturnT.TargetDirPermission;
            }
            catch (IOException)
            {
                return FileOverwriteReturnT.Unknown;
            }

            return FileOverwriteReturnT.Success;
        }

        public static string GetTempFilePath(string directory, string extension)
        {
            // The timestamp has whole-second resolution in UTC, so two calls in the same second
            // share a base name and the duplicate check then adds "_2", "_3" and so on.
            var filname = DateTime.UtcNow.ToString("yyMMdd_HHmmss");
            return GetNewFilePathWithDupCheck(directory, filname, extension);
        }

        public static string GetNewFilePathWithDupCheck(string dir, string filename, string extension)
        {
            // Only File.Exists is checked, so a folder with the candidate name does not count as
            // taken. The returned name is not reserved, and another writer can create it before
            // the caller does.
            var newImagePath = System.IO.Path.Combine(dir, filename + extension);
            
            var index = 2;
            // Suffixes start at 2, so "a.png" becomes "a_2.png", then "a_3.png".
            while (File.Exists(newImagePath))
            {
                newImagePath = System.IO.Path.Combine(dir, filename + "_" + index + extension);
                ++index;
            }
            
            return newImagePath;
        }
        
        
        /// <summary>
        /// Used by the overload below: returns true when the given path may be used.
        /// </summary>
        public delegate bool StringDupCheckDelegator(string str);

        /// <summary>
        /// The given path is tried first unchanged. Later candidates keep any suffix already in the
        /// name, so a rejected "a_2.png" is followed by "a_2_2.png".
        /// </summary>
        public static string GetNewFilePathWithDupCheck(string imagePath, StringDupCheckDelegator func)
        {
            var dir = System.IO.Path.GetDirectoryName(imagePath);
            var filename = System.IO.Path.GetFileNameWithoutExtension(imagePath);
            var extension = System.IO.Path.GetExtension(imagePath);

            var newImagePath = imagePath;
            
            var index = 2;
            // Here func returns true when the name is free, which is the opposite of the check
            // above. A func that never returns true loops forever.
            while (!func(newImagePath))
            {
                newImagePath = System.IO.Path.Combine(dir, filename + "_" + index + extension);
                ++index;
            }
            
            return newImagePath;
        }

        /// <summary>
        /// Returns the first problem found. For an existing file it returns TargetFileExist unless
        /// overwriting is allowed, and then runs a write probe. For a new file it probes the
        /// nearest existing folder and then checks the name's characters. Any exception that
        /// escapes a probe becomes Unknown.
        /// </summary>
        public static FileWriteError CheckFileCreation(string newFilePath, bool allowOverwrite = false)
        {
            try
            {
                //Check whether the file name already exist or not
                if (File.Exists(newFilePath))
                {
                    if (!allowOverwrite) {
                        return FileWriteError.TargetFileExist;
                    }
                    if (!HasWriteAccessToFile(newFilePath))
                    {
                        return FileWriteError.TargetFileNoPermission;
                    }
                }
                else
                {
                    var directory = System.IO.Path.GetDirectoryName(newFilePath);
                    var parentDirectory = directory + System.IO.Path.DirectorySeparatorChar;
                    // Walks up toward the root until it finds a folder that exists, so permission
                    // is tested where a file could actually be created. For example, "C:\a\b\"
                    // becomes "C:\a\" and then "C:\".
                    while (!string.IsNullOrEmpty(parentDirectory) && !Directory.Exists(parentDirectory))
                    {
                        var separatorLastIndex = parentDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar).LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                        // Stops when no separator is left, so the loop ends even on an unrooted
                        // path.
                        if(separatorLastIndex + 1 >= parentDirectory.Length){
                            break;
                        }
                        // Remove keeps everything up to and including the separator it found, so
                        // each candidate still ends with a separator and Directory.Exists tests a
                        // folder.
                        parentDirectory = parentDirectory.Remove(separatorLastIndex + 1);
                    }
                    //Check whether the directory permission
                    if (!HasWriteAccessToFolder(parentDirectory))
                    {
                        return FileWriteError.TargetDirNoPermission;
                    }

                    //Check whether the file name is valid or not
                    if (System.IO.Path.GetFileName(newFilePath).IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                    {
                        return FileWriteError.TargetFileNameInvalid;
                    }
                }
            }
            catch
            {
                return FileWriteError.Unknown;
            }
            return FileWriteError.None;
        }

        /// <summary>
        /// Only UnauthorizedAccessException yields false. Other failures, such as a missing folder
        /// or an IOException, are thrown to the caller, which CheckFileCreation reports as Unknown.
        /// </summary>
        public static bool HasWriteAccessToFolder(string folderPath)
        {
            // Create a temporary file, delete the file after access testing.
            var tempfilePath = GetTempFilePath(folderPath, ".txt");
            
            try
            {
                try
                {
                    using var _ = File.OpenWrite(tempfilePath);
                }
                finally
                {
                    // Fixed case: "File already exists" 800700B7
                    if (File.Exists(tempfilePath))
                        File.Delete(tempfilePath);
                }
            }
            catch(UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Opening an existing file for write needs write permission but leaves its contents
        /// unchanged, so a read-only file yields false. A file that did not exist is created by the
        /// probe and then removed again.
        /// </summary>
        public static bool HasWriteAccessToFile(string filePath)
        {
            var filename = filePath;

            try
            {
                var fileExist = File.Exists(filename);
                try
                {
                    using var _ = File.OpenWrite(filename);
                }
                // Fixed case: "File already exists" 800700B7
                finally
                {
                    if (!fileExist && File.Exists(filename))
                        File.Delete(filename);   
                }
            }
            catch(UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the current directory is checked here; the other injected paths validate
        /// themselves.
        /// </summary>
        public void Validate()
        {
            if (_currentDirectoryPath == null)
                throw new ZenjectException("Path Asset has not been configured in the project: Current Directory Path");
        }

        public void Dispose() => Instance = null;

        public enum FileOverwriteReturnT
        {
            Success = 0,
            TargetDirNotExist = 1,
            TargetDirPermission = 2,
            Unknown = 3,
        }

        /// <summary>
        /// The upper-case names share values with the first six members, so comparisons and
        /// switches treat them as the same result, and ToString on a shared value may print either
        /// name.
        /// </summary>
        public enum FileWriteError
        {
            None = 0,
            TargetDirNoPermission = 1,
            TargetFileExist = 2,
            TargetFileNoPermission = 3,
            TargetFileNameInvalid = 4,
            Unknown = 5,

            // Names the 018 export dialogs use for the same results; an invalid name and a failed
            // check both read as a path that cannot be made.
            NONE = None,
            SUCCESS = None,
            DIRECTORY_ACCESS_DENIED = TargetDirNoPermission,
            FILE_ACCESS_DENIED = TargetFileNoPermission,
            DIRECTORY_NOT_EXIST = TargetFileNameInvalid,
            DIRECTORY_CREATION_FAILED = Unknown,
        }
    }
}
