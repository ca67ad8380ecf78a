/*
 * Tracks the files in the red data part folders. LoadRedDataParts() records each file's
 * lower-cased name, forward-slash path, last write time and part type. IsRedDataPartsUpdated()
 * rescans the folders into fresh local maps and compares them with that recorded snapshot. The
 * check never changes the snapshot, so it keeps reporting true until LoadRedDataParts() is called
 * again. Both methods share one private scan that reads only the top level of each folder the red
 * data service lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.DataModel.LDraw;

namespace PartnerTool.RedData
{
    public class RedDataPartsLoader : IRedDataPartsLoader
    {
        private readonly RedDataPartsService _redDataPartsService;
        private readonly Dictionary<string, DateTime> _redDataNameToLastModifiedTime = new();
        private readonly Dictionary<string, string> _redDataNameToPathMap = new();
        private readonly Dictionary<string, LDrawPathType> _redDataNameToPathTypeMap = new();

        public RedDataPartsLoader(RedDataPartsService reddataPartsService) =>
            _redDataPartsService = reddataPartsService;

        public bool IsRedDataPartsUpdated()
        {
            Dictionary<string, string> filenameToPath = new();
            Dictionary<string, LDrawPathType> filenameToPathType = new();
            Dictionary<string, DateTime> filenameToLastModified = new();

            LoadRedDataParts(filenameToPath, filenameToLastModified, filenameToPathType);

            //the existing filenameToPath do not contain all of the files in the red data parts
            // meaning that a file has been added
            if (filenameToPath.Count != _redDataNameToPathMap.Count)
                return true;

            // Once the counts are equal, a name missing from the snapshot means one file was
            // swapped for another, and a differing path means the same name now resolves from
            // another folder.
            foreach (var kvp in filenameToPath)
            {
                //the red data filename to path doesn't contain this file
                if (!_redDataNameToPathMap.TryGetValue(kvp.Key, out var existingPath))
                    return true;

                //the path for the files don't match meaning it was updated
                if (kvp.Value != existingPath) return true;
            }

            //compare to file date time
            foreach (var kvp in filenameToLastModified)
            {
                //the red data filename to last modified time doesn't contain this file
                if (!_redDataNameToLastModifiedTime.TryGetValue(kvp.Key, out var existingDateTime))
                    return true;

                //the date time for the files don't match, meaning it was updated
                if (kvp.Value != existingDateTime)
                    return true;
            }

            // Reached only when names, paths and last write times all match the snapshot.
            return false;
        }

        private void LoadRedDataParts(Dictionary<string, string> redDataNameToPathMap,
            Dictionary<string, DateTime> redDataNameToLastModifiedTime,
            Dictionary<string, LDrawPathType> redDataNameToPathTypeMap)
        {
            foreach (var foldername in _redDataPartsService.GetRedDataFolderPathList())
            {
                var unityPath = foldername.Replace("\\", "/");
                if (!Directory.Exists(unityPath)) continue;

                foreach (var pathname in Directory.GetFiles(unityPath))
                {
                    var filename = LDrawPathUtility.ExtractFileNameFromPath(pathname.Replace("\\", "/").Trim());
                    filename = filename.ToLower();

                    // Folders are scanned in the service's list order. A name found in both
                    // parts/s and parts keeps the parts/s copy, typed SUB_FILE.
                    if (redDataNameToPathMap.ContainsKey(filename))
                        continue;

                    redDataNameToPathMap.Add(filename, pathname.Replace("\\", "/").Trim());
                    // Local last write time; any change to it, even with the same path, makes the
                    // next check report an update.
                    redDataNameToLastModifiedTime.Add(filename, File.GetLastWriteTime(pathname));
                    LDrawPathType type;
                    // The type comes from the folder suffix, which depends on the slash
                    // replacement above. Folders ending in /s or /s/48 hold sub files and /parts
                    // holds main files; anything else is primitive. With the service's list, p,
                    // p/48 and p/8 all give PRIMITIVE_FILE.
                    if (unityPath.EndsWith("/s") || unityPath.EndsWith("/s/48"))
                        type = LDrawPathType.SUB_FILE;
                    else if (unityPath.EndsWith("/parts"))
                        type = LDrawPathType.MAIN_FILE;
                    else
                        type = LDrawPathType.PRIMITIVE_FILE;

                    redDataNameToPathTypeMap[filename] = type;
                }
            }
        }

        /// <summary>
        /// Clears all three maps before rescanning, so files removed from disk drop out of the
        /// snapshot.
        /// </summary>
        public void LoadRedDataParts()
        {
            _redDataNameToPathMap.Clear();
            _redDataNameToLastModifiedTime.Clear();
            _redDataNameToPathTypeMap.Clear();

            LoadRedDataParts(_redDataNameToPathMap, _redDataNameToLastModifiedTime, _redDataNameToPathTypeMap);
        }
    }
}
