/*
 * Loads per-part placement corrections from a revision history file and combines them into a
 * transform per part file for a given part database version. Initialize chooses the history file,
 * preferring the last update folder that contains one over the app directory copy, and parses it
 * into a list. GetTransformDictionary then builds, and caches per version, the combined transforms
 * of every revision newer than that version. Initialize must run first, because before it the list
 * is empty and every dictionary comes back empty.
 */
using Studio.Application.Configuration.Path;
using Studio.DataModel.Info;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Studio.Application.Services.DataManagement
{
    public class StudioPartRevisionInfoService : IStudioPartRevisionInfoService
    {
        public const string RevisionHistoryFileName = "StudioPartRevisionHistory_v2.txt";

        public StudioPartRevisionInfoService(
            INewPartsUpdatePathList newPartsUpdatePathList,
            IFileSystemService fileSystemService,
            StudioPath.AppDirectory appDataDirectory)
        {
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _appDataDirectoryPath = appDataDirectory.Path;
        }

        public void Initialize()
        {
            var revisionHistoryFilePath = Path.Combine(_appDataDirectoryPath, RevisionHistoryFileName);

            // Check if there is an updated revision info file
            if(_newPartsUpdatePathList.HasUpdatesDirectory == true)
            {
                var foundPaths = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
                // The folders are walked in their sorted order and each hit replaces the previous
                // one, so the last folder holding the file wins.
                foreach (var foundPath in foundPaths)
                {
                    var revisionHistoryFilePathPerUpdateVersion = Path.Combine(foundPath, RevisionHistoryFileName);

                    if (_fileSystemService.FileExists(revisionHistoryFilePathPerUpdateVersion) == true)
                    {
                        revisionHistoryFilePath = revisionHistoryFilePathPerUpdateVersion;
                    }
                }
            }

            // If there is no app data revision history update files, use the original from the App directory
            if (_fileSystemService.FileExists(revisionHistoryFilePath) == false)
            {
                // When no file is found the method returns before clearing, so previously loaded
                // data is kept.
                return;
            }

            _revisionInfoList.Clear();
            // The cache is cleared together with the list, because cached dictionaries were built
            // from the old list.
            _cachedVersionToTransformDic.Clear();

            var revisionHistoryLines = _fileSystemService.ReadAllLines(revisionHistoryFilePath);

            foreach (var line in revisionHistoryLines)
            {
                try
                {
                    // A line that fails to parse is logged and skipped, and the remaining lines
                    // still load.
                    _revisionInfoList.Add(ParseRevisionInfo(line));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private PartRevisionInfo ParseRevisionInfo(string line)
        {
            // Eight tab-separated fields: file name, x, y and z position, x, y and z Euler angles
            // in degrees, then the database version. Too few fields throw an index exception,
            // which Initialize catches.
            var split = line.Split('\t');
            return new PartRevisionInfo()
            {
                Filename = split[0],
                Transform = Matrix4x4.TRS(new Vector3(float.Parse(split[1], CultureInfo.InvariantCulture), float.Parse(split[2], CultureInfo.InvariantCulture), float.Parse(split[3], CultureInfo.InvariantCulture)),
                    Quaternion.Euler(float.Parse(split[4], CultureInfo.InvariantCulture), float.Parse(split[5], CultureInfo.InvariantCulture), float.Parse(split[6], CultureInfo.InvariantCulture)),
                    Vector3.one),
                PartDBVersion = Int32.Parse(split[7])
            };
        }

        public Dictionary<string, Matrix4x4> GetTransformDictionary(int partDBVersion)
        {
            // Each version's dictionary is built once and the same instance is returned on later
            // calls, so callers that change it change the cache.
            if (!_cachedVersionToTransformDic.TryGetValue(partDBVersion, out var transformDic))
            {
                transformDic = new Dictionary<string, Matrix4x4>();
                _cachedVersionToTransformDic[partDBVersion] = transformDic;

                // Version 0 always gets an empty dictionary, and that empty result is also cached.
                if (partDBVersion == 0) return transformDic;

                foreach (var revisionInfo in _revisionInfoList)
                {
                    if (revisionInfo.PartDBVersion > partDBVersion)
                    {
                        if (transformDic.TryGetValue(revisionInfo.Filename, out var value))
                        {
                            // Later lines multiply on the left. For version 5 with lines "A v6 T1"
                            // and "A v7 T2", A maps to T2 * T1, and a line "A v4" is ignored.
                            value = revisionInfo.Transform * value;
                        }
                        else
                        {
                            value = revisionInfo.Transform;
                        }
                        transformDic[revisionInfo.Filename] = value;
                    }
                }
            }

            return transformDic;
        }

        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly IFileSystemService _fileSystemService;
        private readonly string _appDataDirectoryPath;
        private readonly List<PartRevisionInfo> _revisionInfoList = new List<PartRevisionInfo>();
        private readonly Dictionary<int, Dictionary<string, Matrix4x4>> _cachedVersionToTransformDic = new Dictionary<int, Dictionary<string, Matrix4x4>>();
    }
}
