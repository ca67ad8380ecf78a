/*
 * Loads the client version info from a local file and works out the parts database version for the
 * application. The parts version is the highest of the number in the LDraw home directory's
 * version.txt and every entry in the new-parts history file. ReloadVersionInfo refreshes both
 * properties, and Initialize calls it after publishing Instance. Version info is read through File
 * directly, while the parts files are read through the injected IFileSystemService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Utility;
using Studio.Common.Path;
using Studio.DataModel.Info;
using Studio.DataModel.Version;
using Studio.Utility;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services
{
    public class LocalRepository: IInitializable, IDisposable, IStudioVersionInfoService
    {
        public VersionInfoForClient ClientVersionInfo { get; set; }
        public int PartsDBVersion { get; private set; }
        
        public const string NewPartsUpdateHistoryFileName = "history.txt";
        public const string EditorVersionName = "Editor"; 
        
        public LocalRepository(DynamicPathBase localVersionInfoPath, StudioPath.LDrawHomeDirectory lDrawHomeDirectory, 
            StudioPath.NewPartsDirectory newPartsDirectory, IFileSystemService fileSystemService)
        {
            _localVersionInfoPath = localVersionInfoPath.Path;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsDirectory = newPartsDirectory.Path;
            _fileSystemService = fileSystemService;
        }

        public static LocalRepository Instance { get; private set; }

        /// <summary>
        /// Gives null when the file is missing or parseString rejects its contents. Exceptions from
        /// reading the file are not caught here.
        /// </summary>
        public VersionInfoForClient getVersionInfo()
        {
            if (!File.Exists(_localVersionInfoPath))
                return null;

            string contents = File.ReadAllText(_localVersionInfoPath);

            VersionInfoForClient versionInfo = new VersionInfoForClient();
            if(versionInfo.parseString(contents) == false)
            {
                return null;
            }

            return versionInfo;
        }

        /// <summary>
        /// Write failures are logged and swallowed, so callers get no signal when saving fails.
        /// </summary>
        public void UpdateVersionInfo(VersionInfoForClient versionInfo)
        {
            try
            {
                File.WriteAllText(_localVersionInfoPath, versionInfo.write());
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
        
        /// <summary>
        /// A missing history file yields an empty list, which leaves the parts version at the
        /// embedded value.
        /// </summary>
        private List<PartsUpdateInfo> GetCachedNewPartsUpdateInfoList()
        {
            string historyFilePath = Path.Combine(_newPartsDirectory, NewPartsUpdateHistoryFileName);
            if (!_fileSystemService.FileExists(historyFilePath))
                return new List<PartsUpdateInfo>();
            
            var lines = _fileSystemService.ReadAllLines(historyFilePath);
            return ParseUpdateInfoLines(lines);
        }
        
        private List<PartsUpdateInfo> ParseUpdateInfoLines(string[] lines)
        {
            // Lines starting with "//" are treated as comments, and lines that ParseLine returns
            // null for are dropped.
            return lines
                .Where(l => !l.StartsWith("//"))
                .Select(PartsUpdateInfoUtility.ParseLine)
                .Where(u => u != null)
                .ToList();
        }
        
        /// <summary>
        /// Takes the maximum. For example, an embedded value of 5 with history entries 6 and 8
        /// gives 8; with no version.txt and no history, the result is -1.
        /// </summary>
        private int ReadPartsDBVersion()
        {
            int latestVersion = ReadEmbeddedPartsDBVersion();
            
            var newPartUpdateInfoList = GetCachedNewPartsUpdateInfoList();
            foreach (var newPartInfo in newPartUpdateInfoList)
            {
                if (newPartInfo.VersionNo > latestVersion)
                {
                    latestVersion = newPartInfo.VersionNo;
                }
            }

            return latestVersion;
        }
        
        /// <summary>
        /// Returns -1 when version.txt is absent or int.Parse fails. int.Parse accepts surrounding
        /// whitespace such as a trailing newline, and any failure is logged.
        /// </summary>
        private int ReadEmbeddedPartsDBVersion()
        {
            try
            {
                string versionFilePath = Path.Combine(_lDrawHomeDirectory, "version.txt");
                if (_fileSystemService.FileExists(versionFilePath))
                {
                    return int.Parse(_fileSystemService.ReadAllText(versionFilePath));
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            return -1;
        }

        public void ReloadVersionInfo()
        {
            ClientVersionInfo = getVersionInfo();
            PartsDBVersion = ReadPartsDBVersion();
        }

        /// <summary>
        /// Instance is set here rather than in the constructor, so it stays null until dependency
        /// injection calls Initialize.
        /// </summary>
        public void Initialize()
        {
            Instance = this;
            ReloadVersionInfo();
        }

        public void Dispose()
        {
            Instance = null;
        }

        private readonly IFileSystemService _fileSystemService;
        private readonly string _lDrawHomeDirectory;
        private readonly string _localVersionInfoPath;
        private readonly string _newPartsDirectory;
    }
}
