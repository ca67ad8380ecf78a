/*
 * Builds lookup tables, when constructed, that say which parts can couple with a given part, and
 * answers queries from them. One table maps a connectivity type and subtype to part numbers and
 * comes from a tab-separated file whose subtypes are swapped to their even/odd partner. Two more
 * tables hold include and exclude lists for each part, built symmetrically from a second file. For
 * each file, a base copy in the application data directory is read first; if an update subfolder
 * holds a copy, the tables are cleared and rebuilt from that copy alone. GetCoupledItems combines
 * the connectivity matches with the part's include list, then removes its exclude list.
 */
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Services.Physics;
using Studio.Connectivity;
using UnityEngine;

namespace Studio.Application.Services
{
    public class CoupledBrickService : ICoupledBrickService
    {
        /// <summary>
        /// Both names are looked up in the application data directory and in each update subfolder;
        /// an update copy, when found, replaces the base contents instead of merging with them.
        /// </summary>
        public const string CoupledBrickFileName = "CoupledItems.txt";
        public const string AdditionalCoupledBrickFileName = "CoupledItemsAdditional.txt";

        private readonly IConnectivityDatabaseService _connectivityDatabaseService;
        private readonly IFileSystemService _fileSystemService;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;

        /// <summary>
        /// Keyed by lowercased part number and built symmetrically, so a line pairing a with b also
        /// lists a under b.
        /// </summary>
        private Dictionary<string, List<string>> _additionalMappingMap;
        /// <summary>
        /// Same shape and symmetric build as the include map, fed by exclude lines; GetCoupledItems
        /// applies it last, so it overrides every include.
        /// </summary>
        private Dictionary<string, List<string>> _excludingMappingMap;
        /// <summary>
        /// Keyed by lowercase type_subtype with the subtype already swapped to its even/odd
        /// partner, so a lookup with a node's own subtype returns the list the file gave for the
        /// partner subtype.
        /// </summary>
        private Dictionary<string, List<string>> _mappingMap;

        public CoupledBrickService(INewPartsUpdatePathList newPartsUpdatePathList,
            IConnectivityDatabaseService connectivityDatabaseService, IFileSystemService fileSystemService)
        {
            _fileSystemService = fileSystemService;
            _connectivityDatabaseService = connectivityDatabaseService;
            _newPartsUpdatePathList = newPartsUpdatePathList;

            // Both loaders must run before GetCoupledItems, which reads all three maps. Exceptions
            // they do not catch, such as a non-numeric subtype or a repeated key in the base
            // coupled file, escape from the constructor.
            LoadCoupledBrickInfo();
            LoadAdditionalCoupledBrickInfo();
        }

        /// <summary>
        /// Returns null, not an empty set, when the model's physics are not loaded or its list is
        /// null, so callers can tell unknown apart from no couplings. The HashSet collapses
        /// duplicates that several nodes or both maps contribute.
        /// </summary>
        public ICollection<string> GetCoupledItems(string ldrawItemNo)
        {
            List<string> tempList;

            var coupledItems = new HashSet<string>();

            if (!_connectivityDatabaseService.IsPhysicsForModelLoaded(ldrawItemNo))
                return null;

            var physicsElements = _connectivityDatabaseService.GetPhysicsListForModel(ldrawItemNo);
            if (physicsElements == null)
                return null;
            foreach (var node in physicsElements)
            {
                // Magnet and custom nodes never contribute a key lookup.
                if (node.ConnectivityType == ConnectivityType.Magnet || node.ConnectivityType == ConnectivityType.Custom)
                    continue;

                var subtype = node.SubType;
                try
                {
                    //old axle connectivity's cv is the same as axle type, old gear is the same as gear type
                    if (node.ConnectivityType == ConnectivityType.Axle)
                        subtype = AxleReader.GetV0AxleType(node.SubType);
                }
                catch (System.Exception ex)
                {
                    // A subtype that cannot be converted drops only this node; the remaining nodes
                    // are still matched.
                    Debug.LogException(ex);

                    continue;
                }

                // The enum name and subtype form the key: an Axle node with subtype 2 gives
                // Axle_2, looked up as axle_2 to match the lowercased file keys.
                var key = string.Format("{0}_{1}", node.ConnectivityType, subtype);

                if (_mappingMap.TryGetValue(key.ToLower(), out tempList))
                    foreach (var value in tempList)
                        coupledItems.Add(value);
            }

            // Unlike the connectivity key, ldrawItemNo is used as given, while stored keys were
            // lowercased at load, so this matches only when the caller passes a lowercase number.
            if (_additionalMappingMap.TryGetValue(ldrawItemNo, out tempList))
                foreach (var value in tempList)
                    coupledItems.Add(value);

            // Exclusion runs after both additions, so an excluded part is removed even if the
            // connectivity map or the include list supplied it.
            if (_excludingMappingMap.TryGetValue(ldrawItemNo, out tempList))
                coupledItems.RemoveWhere(obj => tempList.Contains(obj));

            return coupledItems;
        }

        private void LoadCoupledBrickInfo()
        {
            var mappingFilePath = Path.Combine(StudioPathInfoManager.Instance.ApplicationDataDirectory,
                CoupledBrickFileName);

            // The local function reads mappingFilePath when it is called, not when it is declared,
            // so errors from the update pass report the update file's path, shown relative to the
            // Unity data folder.
            void LogLineException(string line, string context)
            {
                var invalidRelativePath = Path.GetRelativePath(UnityEngine.Application.dataPath, mappingFilePath);
                Debug.LogException(new System.Exception("Error parsing " + context + " from line: " +
                                                        line + "\n in file: " + invalidRelativePath));
            }

            var mappingFileExists = _fileSystemService.FileExists(mappingFilePath);
            if (!mappingFileExists)
            {
                Debug.Log("No Mapping File Exist");
            }

            _mappingMap = new Dictionary<string, List<string>>();

            // With no base file, the loop runs zero times and leaves an empty map, which an update
            // file can still fill.
            var mappingFile = mappingFileExists ? _fileSystemService.ReadAllLines(mappingFilePath) : new string[0];
            for (var i = 0; i < mappingFile.Length; i++)
            {
                // Lines are lowercased before splitting, so keys and part numbers are stored
                // lowercase; a line needs exactly one tab.
                var splitDataToken = mappingFile[i].ToLower().Split('\t');
                if (splitDataToken.Length != 2)
                {
                    LogLineException(mappingFile[i], "token");
                    continue;
                }

                //Rule0: All bricks with odd magnet type & subtype will use the even other part(magnet type & subtype).
                //Ex: magnetic(0) bricks get list of compatible bricks from +connMagnet_1(200),
                //    +connMagnet_2(201) & +connMagnet_3(202).
                var key = splitDataToken[0];
                var keyToken = key.Split('_');
                if (keyToken.Length != 2)
                {
                    LogLineException(mappingFile[i], "key");
                    continue;
                }

                // int.Parse is not guarded here, so a non-numeric subtype throws out of the load
                // instead of being logged and skipped.
                var subtypeValue = int.Parse(keyToken[1]);
                key = keyToken[0] + "_";
                // Even subtypes map to the next odd one and odd subtypes to the previous even one:
                // axle_4 is stored as axle_5, and axle_5 as axle_4. With the C# remainder, -3 % 2
                // is -1, so -3 becomes -4.
                if (subtypeValue % 2 == 0)
                    key += subtypeValue + 1;
                else
                    key += subtypeValue - 1;

                // A trailing comma yields an empty entry, which is dropped, so 3001,3002, gives
                // two items.
                var strListValue = splitDataToken[1].Split(',');
                var listValue = new List<string>();
                foreach (var value in strListValue)
                {
                    //skip empty reference
                    if (value != "")
                        listValue.Add(value);
                }

                // Add throws if two lines reduce to the same key; the update pass uses the indexer
                // instead, where the later line wins.
                _mappingMap.Add(key, listValue);
            }


            // Runs only when an updates directory exists; with no subfolders, the base map is
            // kept.
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                // Reversing a copy leaves the provider's list in its order. Searching the reversed
                // list picks the folder that comes last in sorted order among those holding the
                // file.
                var sortedNewPartsDirectories = new List<string>(_newPartsUpdatePathList.GetSortedNewPartsSubFolders());
                sortedNewPartsDirectories.Reverse();

                if (sortedNewPartsDirectories.Count == 0)
                    return;

                foreach (var directory in sortedNewPartsDirectories)
                {
                    mappingFilePath = Path.Combine(directory, CoupledBrickFileName);

                    if (_fileSystemService.FileExists(mappingFilePath))
                        break;
                }

                // If no folder has the file, mappingFilePath is left at the last path tried, this
                // check fails and the base map stays in use.
                if (!_fileSystemService.FileExists(mappingFilePath))
                {
                    Debug.Log("No Mapping File Exist: " + mappingFilePath);
                    return;
                }

                // The update file replaces the base entries wholly rather than adding to them.
                _mappingMap.Clear();

                mappingFile = _fileSystemService.ReadAllLines(mappingFilePath);

                for (var i = 0; i < mappingFile.Length; i++)
                {
                    var splitDataToken = mappingFile[i].ToLower().Split('\t');
                    if (splitDataToken.Length != 2)
                    {
                        LogLineException(mappingFile[i], "token");
                        continue;
                    }

                    //Rule0: All bricks with odd magnet type & subtype will use the even other part(magnet type & subtype).
                    //Ex: magnetic(0) bricks get list of compatible bricks from +connMagnet_1(200),
                    //    +connMagnet_2(201) & +connMagnet_3(202).
                    var key = splitDataToken[0];
                    var keyToken = key.Split('_');
                    if (keyToken.Length != 2)
                    {
                        LogLineException(mappingFile[i], "key");
                        continue;
                    }

                    var subtypeValue = int.Parse(keyToken[1]);
                    key = keyToken[0] + "_";
                    if (subtypeValue % 2 == 0)
                        key += subtypeValue + 1;
                    else
                        key += subtypeValue - 1;

                    var strListValue = splitDataToken[1].Split(',');
                    var listValue = new List<string>();
                    foreach (var value in strListValue)
                    {
                        //skip empty reference
                        if (value != "")
                            listValue.Add(value);
                    }

                    _mappingMap[key] = listValue;
                }
            }
        }

        /// <summary>
        /// Reads per-part include and exclude lists into the two symmetric maps, first from the
        /// base file and then, if present, from an update copy that replaces them.
        /// </summary>
        private void LoadAdditionalCoupledBrickInfo()
        {
            var mappingFilePath = Path.Combine(StudioPathInfoManager.Instance.ApplicationDataDirectory,
                AdditionalCoupledBrickFileName);

            var mappingFileExists = _fileSystemService.FileExists(mappingFilePath);
            if (!mappingFileExists)
            {
                Debug.Log("No Mapping File Exist");
            }

            _additionalMappingMap = new Dictionary<string, List<string>>();
            _excludingMappingMap = new Dictionary<string, List<string>>();

            var mappingFile = mappingFileExists ? _fileSystemService.ReadAllLines(mappingFilePath) : new string[0];
            foreach (var line in mappingFile)
            {
                var splitDataToken = line.ToLower().Split('\t');

                // Two fields mean key and list with include as the default; three fields put the
                // method first. Lines with any other field count, or with a method other than
                // include or exclude, are ignored.
                if (splitDataToken.Length is 2 or 3)
                {
                    var method = "include";
                    string key = null;
                    string[] list = null;

                    if (splitDataToken.Length == 2)
                    {
                        key = splitDataToken[0];
                        list = splitDataToken[1].Split(',');
                    }
                    else if (splitDataToken.Length == 3)
                    {
                        method = splitDataToken[0];
                        key = splitDataToken[1];
                        list = splitDataToken[2].Split(',');
                    }

                    try
                    {
                        if (method.Equals("include"))
                        {
                            // A key that an earlier line named as a value already lists that line's key.
                            var listValue = _additionalMappingMap.TryGetValue(key, out var keyList) ? keyList : new List<string>();

                            foreach (var value in list)
                            {
                                // The key's own list is not checked for repeats; GetCoupledItems
                                // collapses them through its HashSet.
                                if (value != "")
                                    listValue.Add(value);

                                if (_additionalMappingMap.ContainsKey(value))
                                {
                                    if (!_additionalMappingMap[value].Contains(key))
                                        _additionalMappingMap[value].Add(key);
                                }
                                else
                                {
                                    var newList = new List<string>();
                                    newList.Add(key);
                                    _additionalMappingMap.Add(value, newList);
                                }
                            }

                            // Writes back the list, which is the existing one when an earlier line
                            // created this key, so entries from several lines accumulate.
                            _additionalMappingMap[key] = listValue;
                        }
                        else if (method.Equals("exclude"))
                        {
                            // A key that an earlier line named as a value already lists that line's key.
                            var listValue = _excludingMappingMap.TryGetValue(key, out var keyList) ? keyList : new List<string>();

                            foreach (var value in list)
                            {
                                if (value != "")
                                    listValue.Add(value);

                                if (_excludingMappingMap.ContainsKey(value))
                                {
                                    if (!_excludingMappingMap[value].Contains(key))
                                        _excludingMappingMap[value].Add(key);
                                }
                                else
                                {
                                    var newList = new List<string>();
                                    newList.Add(key);
                                    _excludingMappingMap.Add(value, newList);
                                }
                            }

                            _excludingMappingMap[key] = listValue;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failing line is logged and skipped; later lines still load.
                        Debug.LogException(ex);
                    }
                }
            }

            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                // Not reversed here: in the loop below, each later folder holding the file
                // overrides an earlier one, so the last folder in sorted order wins, as in
                // LoadCoupledBrickInfo.
                var sortedNewPartsDirectories = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
                if (sortedNewPartsDirectories.Count == 0)
                    return;

                // Fallback path in the new-parts palette directory, used when no update subfolder
                // has the file; if it is also missing, the base maps are kept.
                mappingFilePath = Path.Combine(StudioPathInfoManager.Instance.NewPartsPaletteDirectory,
                    AdditionalCoupledBrickFileName);

                foreach (var newPartsDirectory in sortedNewPartsDirectories)
                {
                    var candidateFilePath = Path.Combine(newPartsDirectory,
                        AdditionalCoupledBrickFileName);
                    if (_fileSystemService.FileExists(candidateFilePath))
                        mappingFilePath = candidateFilePath;
                }

                if (!_fileSystemService.FileExists(mappingFilePath))
                    return;

                // Both maps are cleared together, so an update file replaces base include and
                // exclude data even if it has lines of only one kind.
                _additionalMappingMap.Clear();
                _excludingMappingMap.Clear();

                mappingFile = _fileSystemService.ReadAllLines(mappingFilePath);
                foreach (var line in mappingFile)
                {
                    var splitDataToken = line.ToLower().Split('\t');

                    if (splitDataToken.Length is 2 or 3)
                    {
                        var method = "include";
                        string key = null;
                        string[] list = null;

                        if (splitDataToken.Length == 2)
                        {
                            key = splitDataToken[0];
                            list = splitDataToken[1].Split(',');
                        }
                        else if (splitDataToken.Length == 3)
                        {
                            method = splitDataToken[0];
                            key = splitDataToken[1];
                            list = splitDataToken[2].Split(',');
                        }

                        // Unlike the base pass, a failure here is swallowed without logging, and
                        // the line is skipped.
                        try
                        {
                            if (method.Equals("include"))
                            {
                                // A key that an earlier line named as a value already lists that line's key.
                                var listValue = _additionalMappingMap.TryGetValue(key, out var keyList) ? keyList : new List<string>();

                                foreach (var value in list)
                                {
                                    //skip empty reference
                                    if (value != "")
                                        listValue.Add(value);

                                    if (_additionalMappingMap.ContainsKey(value))
                                    {
                                        if (!_additionalMappingMap[value].Contains(key))
                                            _additionalMappingMap[value].Add(key);
                                    }
                                    else
                                    {
                                        var newList = new List<string>();
                                        newList.Add(key);
                                        _additionalMappingMap.Add(value, newList);
                                    }
                                }

                                _additionalMappingMap[key] = listValue;
                            }
                            else if (method.Equals("exclude"))
                            {
                                // A key that an earlier line named as a value already lists that line's key.
                                var listValue = _excludingMappingMap.TryGetValue(key, out var keyList) ? keyList : new List<string>();

                                foreach (var value in list)
                                {
                                    //skip empty reference
                                    if (value != "")
                                        listValue.Add(value);

                                    if (_excludingMappingMap.ContainsKey(value))
                                    {
                                        if (!_excludingMappingMap[value].Contains(key))
                                            _excludingMappingMap[value].Add(key);
                                    }
                                    else
                                    {
                                        var newList = new List<string>();
                                        newList.Add(key);
                                        _excludingMappingMap.Add(value, newList);
                                    }
                                }

                                _excludingMappingMap[key] = listValue;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
