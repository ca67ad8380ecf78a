/*
 * Builds an in-memory index that maps lower-cased part file names to their forward-slash paths, by
 * scanning the top level of each folder the official parts service lists, and answers lookups
 * against it. LoadOfficialParts() must run before TryGetPathValue can find anything, and each run
 * clears and rebuilds both maps. Every entry is recorded as a main file.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Studio.Application.Configuration.Path;
using Studio.Application.Utility;
using Studio.DataModel.LDraw;
using UnityEngine;

namespace PartnerTool.OfficialBricks
{
    public class OfficialPartsLoader : IOfficialPartsLoader
    {
        private readonly IOfficialPartsService _officialOfficialPartsService;
        private readonly Dictionary<string, string> _officialNameToPathMap = new Dictionary<string, string>();
        private readonly Dictionary<string, LDrawPathType> _officialNameToPathTypeMap = new Dictionary<string, LDrawPathType>();

        public OfficialPartsLoader(OfficialPartsService officialPartsService) =>
            _officialOfficialPartsService = officialPartsService;

        private void LoadOfficialParts(
            Dictionary<string, string> officialNameToPathMap,
            Dictionary<string, LDrawPathType> officialNameToPathTypeMap)
        {
            foreach (var foldername in _officialOfficialPartsService.GetFolderPathList())
            {
                var unityPath = foldername.Replace("\\", "/");
                // Missing folders are skipped, so an absent library leaves the maps empty instead
                // of failing.
                if (!Directory.Exists(unityPath)) continue;

                foreach (var pathname in Directory.GetFiles(unityPath))
                {
                    var filename = LDrawPathUtility.ExtractFileNameFromPath(pathname.Replace("\\", "/").Trim());
                    filename = filename.ToLower();

                    // When the same lower-cased name appears more than once, the copy from the
                    // first folder in list order is kept and later copies are ignored.
                    if (officialNameToPathMap.ContainsKey(filename))
                        continue;

                    officialNameToPathMap.Add(filename, pathname.Replace("\\", "/").Trim());
                    LDrawPathType type = LDrawPathType.MAIN_FILE;

                    officialNameToPathTypeMap[filename] = type;
                }
            }
        }

        public void LoadOfficialParts()
        {
            _officialNameToPathMap.Clear();
            _officialNameToPathTypeMap.Clear();
            
            LoadOfficialParts(_officialNameToPathMap, _officialNameToPathTypeMap);
        }

        /// <summary>
        /// Keys are stored lower-cased and the dictionary compares case-sensitively, so pName must
        /// already be lower-case: "3001.dat" matches but "3001.DAT" does not.
        /// </summary>
        public bool TryGetPathValue(string pName, out string path)
        {
            path = null;
            return _officialNameToPathMap != null && _officialNameToPathMap.TryGetValue(pName, out path);
        }
    }
}
