/*
 * Resolves LDraw part names to file paths by loading tab-separated index files from the LDraw home
 * directory and the new-parts directory into dictionaries, and by scanning custom part folders.
 * initFromLocal clears and rebuilds these maps; it runs from the constructor, whenever LibraryMode
 * changes to a new value, and after a new-parts download signal, which first rewrites the
 * new-parts index files. GetPartPath tries an exact-name resolution map first, then the main or
 * LOD1 map, custom parts, the optional official parts loader and finally the red-data map, and
 * returns null when none match. Initialize and Dispose pair the signal subscription, and the
 * static Instance always points at the most recently constructed library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PartnerTool.OfficialBricks;
using Studio.Application;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Profiling;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Application.Utility;
using Studio.DataModel.LDraw;
using Unity.Profiling;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

public class LDrawPathLibrary : IInitializable, IDisposable, ILDrawPathLibrary
{
    private static readonly ProfilerMarker s_GetPartPathInCurrentDirectoryMarker =
        new("LDrawPathLibrary.GetPartPathInCurrentDirectory");

    private static readonly ProfilerMarker s_GetPartPathInSubmodelPaletteDataDirectoryMarker =
        new("LDrawPathLibrary.GetPartPathInSubmodelPaletteDataDirectory");

    private static readonly ProfilerMarker s_GetPartPathMarker = new("LDrawPathLibrary.GetPartPath");
    private static readonly ProfilerMarker s_GetPartPathDictLookupMarker = new("GetPartPath Dict Lookup");
    private static readonly ProfilerMarker s_PartPathNameToLowerMarker = new("PartName ToLower");
    private static readonly ProfilerMarker s_PartPathConcatMarker = new("PartPath Concatenation");
    private static readonly ProfilerMarker s_ProfilerMarkerInitFromLocal = new("LDrawPathLibrary.InitFromLocal");
    
    private readonly ICustomPartPathService _customPartPathService;

    /// <summary>
    /// Keyed by lowercase file name from the custom folders; filled by _LoadCustomParts, where the
    /// first folder holding a name wins.
    /// </summary>
    private Dictionary<string, DateTime> customNameToLastModifiedTime = new Dictionary<string, DateTime>();
    private Dictionary<string, string> customNameToPathMap = new Dictionary<string, string>();
    public Dictionary<string, LDrawPathType> customNameToPathTypeMap = new Dictionary<string, LDrawPathType>();

    private readonly string _lDrawHomeDirectory;
    private readonly string _newPartsDirectory;
    private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
    private readonly IFeatureFlags _featureFlags;
    private readonly SignalBus _signalBus;

    private readonly IOfficialPartsLoader _officialPartsLoader;
    /// <summary>
    /// Red-data maps are cleared by initFromLocal only while the FallbackPartResolutionMode flag is
    /// on, and are the last source GetPartPath consults.
    /// </summary>
    readonly Dictionary<string, DateTime> _redDataNameToLastModifiedTime = new Dictionary<string, DateTime>();
    readonly Dictionary<string, string> _redDataNameToPathMap = new();
    /// <summary>
    /// Keys come from LDrawPathUtility applied to the relative paths in cachedLibraryPath_0..2 of
    /// both roots; values are absolute paths. Later files overwrite earlier ones, so new-parts
    /// entries and higher resolutions win on equal keys.
    /// </summary>
    Dictionary<string, string> _specifiedResolutionLDrawFilenameToPathMap = new();

    /// <summary>
    /// Main map from the cachedLibraryPath file that matches the current mode's postfix, with
    /// absolute paths; the LOD1 map comes from the _LOD1h or _LOD1l files; the render map always
    /// comes from the _2 files.
    /// </summary>
    private Dictionary<string, string> nameToPathMap = new Dictionary<string, string>();
    private Dictionary<string, string> nameToPathMap_LOD1 = new Dictionary<string, string>();
    private Dictionary<string, string> nameToPathMap_Render = new Dictionary<string, string>();

    private Dictionary<string, LDrawPathType> nameToPathTypeMap = new Dictionary<string, LDrawPathType>();
    /// <summary>
    /// Starts at k_Primitive (4), which selects the "_2" index files and the "h" LOD1 index.
    /// </summary>
    private int libraryMode = 4;

    public LDrawPathLibrary(ICustomPartPathService customPartPathService,
        [Inject(Optional = true)] IOfficialPartsLoader officialPartsLoader,
        StudioPath.LDrawHomeDirectory lDrawHomeDirectory,
        StudioPath.NewPartsDirectory newPartsDirectory,
        INewPartsUpdatePathList newPartsUpdatePathList,
        IFeatureFlags featureFlags,
        SignalBus signalBus)
    {
        _customPartPathService = customPartPathService;
        _officialPartsLoader = officialPartsLoader;
        _lDrawHomeDirectory = lDrawHomeDirectory.Path;
        _newPartsDirectory = newPartsDirectory.Path;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _featureFlags = featureFlags;
        _signalBus = signalBus;

        // The maps are loaded while the object is being constructed, so lookups work before
        // Initialize runs; construction therefore reads several files from disk.
        initFromLocal();
        Instance = this;
    }

    public void Initialize()
    {
        // Dispose must unsubscribe this same handler, otherwise the bus keeps calling a disposed
        // library.
        _signalBus.Subscribe<NewPartsDownloadedSignal>(HandleNewPartsDownloadedSignal);
    }

    public void Dispose()
    {
        _signalBus.Unsubscribe<NewPartsDownloadedSignal>(HandleNewPartsDownloadedSignal);
    }

    /// <summary>
    /// The index files in the new-parts directory must be rewritten before initFromLocal reads
    /// them; reversing the order would reload the stale files.
    /// </summary>
    private void HandleNewPartsDownloadedSignal()
    {
        GenerateIndexForNewPartsFolder_LOD1();
        GenerateIndexForNewPartsFolder();
        initFromLocal();
    }

    private void InitializeSpecifiedResolutionLDrawFileToPathMap()
    {
        // Home directory first, new-parts directory second, so a new-parts entry overwrites a home
        // entry with the same key.
        var rootFolders = new[] { _lDrawHomeDirectory, _newPartsDirectory };
        foreach (string rootFolder in rootFolders)
        {
            // Resolutions 0, 1 and 2 are read in order; missing files are skipped.
            for (int resolution = 0;
                 resolution <= 2;
                 resolution++)
            {
                var cachedFilePath = Path.Combine(rootFolder, $"cachedLibraryPath_{resolution}.txt");
                if (File.Exists(cachedFilePath))
                {
                    UpdateSpecifiedResolutionLDrawFileMapping(cachedFilePath, rootFolder);
                }
            }
        }
    }

    private void UpdateSpecifiedResolutionLDrawFileMapping(string pathLibraryFile, string lDrawPartsSourceFolder)
    {
        // pathLibraryFile like <ldraw-home>/cachedLibraryPath_1.txt
        string[] lines = File.ReadAllLines(pathLibraryFile, System.Text.Encoding.UTF8);
        if (lines.Length == 0)
        {
            return;
        }

        foreach (var line in lines)
        {
            // Lines with fewer than two tab-separated tokens are skipped silently. The first token
            // is ignored, and the key comes from the relative path only when the utility accepts
            // it.
            var tokens = line.Split('\t');
            if (tokens.Length >= 2)
            {
                // first token, filename of part. e.g.: 787-2.dat
                // second token, relative path of part. e.g.: 48/787-2.dat
                var relativePath = tokens[1];
                if (LDrawPathUtility.LDrawFilenameWithResolutionFromPath(relativePath, out var filename))
                {
                    // merge with the parent folder since it's given a relative path.
                    var partPath = Path.Combine(lDrawPartsSourceFolder, relativePath);
                    // Last writer wins, which gives the later root and higher resolution
                    // precedence.
                    _specifiedResolutionLDrawFilenameToPathMap[filename] = partPath;
                }
            }
        }
    }

    /// <summary>
    /// Assigned in the constructor, so a second construction replaces the first instance here.
    /// </summary>
    public static LDrawPathLibrary Instance { get; private set; }

    /// <summary>
    /// Named levels of LibraryMode, which holds them as an int. k_Primitive is the top level (4),
    /// the one that reads the high-resolution files.
    /// </summary>
    public static class TLibraryMode
    {
        public const int k_Primitive = 4;
    }

    /// <summary>
    /// The maps are rebuilt only when the value actually changes; any int is accepted, and
    /// GetLODPostfix treats unknown values like 4.
    /// </summary>
    public int LibraryMode
    {
        get => libraryMode;
        set
        {
            if (libraryMode != value)
            {
                libraryMode = value;
                initFromLocal();
            }
        }
    }

    public string CurrentOpenDirectoryPath { get; set; }   // when use LDraw Open is used, this path could be add into PathLibrary temporarily

    /// <summary>
    /// Example: mode 3 gives "_1", so cachedLibraryPath_1.txt is read; 4, 5 or a negative value all
    /// fall into the default and give "_2".
    /// </summary>
    private string GetLODPostfix()
    {
        return libraryMode switch
        {
            0 or 1 => "_0",
            2 or 3 => "_1",
            _ => "_2"
        };
    }

    /// <summary>
    /// Every map is cleared before reloading, so entries that disappeared from the index files or
    /// folders do not linger.
    /// </summary>
    private void initFromLocal()
    {
        using var _ = s_ProfilerMarkerInitFromLocal.Auto();
        nameToPathMap.Clear();
        nameToPathMap_LOD1.Clear();
        nameToPathMap_Render.Clear();
        nameToPathTypeMap.Clear();
        customNameToPathMap.Clear();
        customNameToLastModifiedTime.Clear();
        _specifiedResolutionLDrawFilenameToPathMap.Clear();
        // Without the flag, red-data entries survive a reload untouched.
        if (_featureFlags.GetFlag(OptionalFeature.FallbackPartResolutionMode))
        {
            _redDataNameToPathMap.Clear();
            _redDataNameToLastModifiedTime.Clear();
        }

        string cachedLibraryFilePath = Path.Combine(_lDrawHomeDirectory, "cachedLibraryPath" + GetLODPostfix() + ".txt");
        // The home index is loaded before the new-parts index, so new-parts entries override home
        // entries for the same name.
        loadCachedLdrawPathLibrary(cachedLibraryFilePath, _lDrawHomeDirectory);

        cachedLibraryFilePath = Path.Combine(_newPartsDirectory, "cachedLibraryPath" + GetLODPostfix() + ".txt");
        loadCachedLdrawPathLibrary(cachedLibraryFilePath, _newPartsDirectory);

        // Only a failure of the home LOD1 index is logged; the new-parts result is ignored.
        bool success = LoadIndexForLOD1(_lDrawHomeDirectory);
        if (!success)
        {
            Debug.LogException(new Exception("Failed to load index LOD1: " + _lDrawHomeDirectory));
        }
        LoadIndexForLOD1(_newPartsDirectory);

        // A false result also covers the case where both _2 files are missing or hold no entries,
        // and it is logged as an exception.
        success = LoadIndexForRender();
        if (!success)
        {
            Debug.LogException(new Exception("Failed to load index For Render"));
        }

        // Custom parts and the resolution map load last; they are separate maps, so their order
        // among the loads does not change any map's contents.
        LoadCustomParts();
        InitializeSpecifiedResolutionLDrawFileToPathMap();
    }


    /// <summary>
    /// Reads the _2 files of both roots regardless of libraryMode. The first line of each file is
    /// skipped, and paths are stored exactly as written, without combining them with a root folder.
    /// </summary>
    private bool LoadIndexForRender()
    {
        List<string> cachedPathFileForRender = new List<string>();
        cachedPathFileForRender.Add(Path.Combine(_lDrawHomeDirectory, "cachedLibraryPath_2.txt"));
        cachedPathFileForRender.Add(Path.Combine(_newPartsDirectory, "cachedLibraryPath_2.txt"));
        foreach (string libPath in cachedPathFileForRender)
        {
            if (File.Exists(libPath))
            {
                string[] lines = File.ReadAllLines(libPath, System.Text.Encoding.UTF8);
                if (lines.Length == 0)
                {
                    continue;
                }
                lines[0].Trim();

                // On any exception the whole render map is cleared, including entries already
                // loaded from the first file, and false is returned.
                try
                {
                    for (int i = 1; i < lines.Length; i++)
                    {
                        string[] tokens = lines[i].Split('\t');
                        if (tokens.Length >= 2)
                        {
                            string name = tokens[0];
                            string path = tokens[1];
                            nameToPathMap_Render[name] = path;
                        }
                    }
                }
                catch (Exception)
                {
                    nameToPathMap_Render.Clear();
                    return false;
                }
            }
        }

        // True only when at least one render entry was loaded.
        return nameToPathMap_Render.Count != 0;
    }

    /// <summary>
    /// Example: mode 2 gives marker "l" and reads cachedLibraryPath_LOD1l.txt; mode 4 or higher
    /// reads the "h" file. A missing file returns false and leaves the LOD1 map unchanged.
    /// </summary>
    private bool LoadIndexForLOD1(string rootPath)
    {
        string qualityMarker = libraryMode >= 4 ? "h" : "l";
        string cachedPathFolder = Path.Combine(rootPath, "cachedLibraryPath_LOD1" + qualityMarker + ".txt");
        if (!FileSystemService.Instance.FileExists(cachedPathFolder))
        {
            return false;
        }

        string[] mappingTable = File.ReadAllLines(cachedPathFolder);
        try
        {
            foreach (string item in mappingTable)
            {
                // Blank or whitespace-only lines are skipped.
                if (string.IsNullOrEmpty(item.Trim()))
                {
                    continue;
                }

                var itemSplit = item.Split('\t');
                // A non-blank line without a tab throws on itemSplit[1]; the catch returns false,
                // while entries added before that line stay in the map.
                nameToPathMap_LOD1[itemSplit[0]] = Path.Combine(rootPath, itemSplit[1].Trim());
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    /** Generate "cachedLibraryPath_LOD1.txt" in new parts folder based on current mode */
    private void GenerateIndexForNewPartsFolder_LOD1()
    {
        FileSystemService fileSystemService = FileSystemService.Instance;
        // Pass 3 writes the "l" file from each folder's p/4 subfolder; pass 4 writes the "h" file
        // from p. These match the markers LoadIndexForLOD1 picks.
        for (int i = 3; i <= 4; i++)
        {
            string partSubPath;
            if (i < 4)
            {
                partSubPath = "p/4";
            }
            else
            {
                partSubPath = "p";
            }
            // each pair of key-value means partName, relativePath
            Dictionary<string, string> mappingDict = new Dictionary<string, string>();
            // Folders are walked in sorted order and later ones overwrite duplicate names, so the
            // last sorted folder wins.
            foreach (var localPath in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
            {
                var partPath = Path.Combine(localPath, partSubPath);
                if (fileSystemService.DirectoryExists(partPath))
                {
                    foreach (var file in fileSystemService.EnumerateFiles(partPath))
                    {
                        var fileName = LDrawPathUtility.ExtractFileNameFromPath(file.Replace("\\", "/").Trim());
                        // Paths are stored relative to the new-parts directory because
                        // LoadIndexForLOD1 combines them back with that root.
                        var localRelativePath = Path.GetRelativePath(_newPartsDirectory, file);
                        mappingDict[fileName] = localRelativePath;
                    }
                }
            }

            // save as txt
            var qualityMarker = i >= 4 ? "h" : "l";
            var cachedPathFileForLOD1 = Path.Combine(_newPartsDirectory, "cachedLibraryPath_LOD1" + qualityMarker + ".txt");
            StringBuilder stringBuilder = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in mappingDict)
            {
                stringBuilder.Append(kvp.Key + "\t" + kvp.Value + "\n");
            }

            // Overwrites any existing index and writes an empty file when no parts were found.
            File.WriteAllText(cachedPathFileForLOD1, stringBuilder.ToString(), System.Text.Encoding.UTF8);
        }
    }

    /// <summary>
    /// Writes cachedLibraryPath_0.txt, _1.txt and _2.txt in the new-parts directory.
    /// </summary>
    private void GenerateIndexForNewPartsFolder()
    {
        for (int i = 0; i < 3; i++)
        {
            GenerateIndexForNewPartsFolder(i);
        }
    }

    private void GenerateIndexForNewPartsFolder(int lod)
    {
        FileSystemService fileSystemService = FileSystemService.Instance;
        string fileName = "";

        string checkDir;
        string indexFile = Path.Combine(_newPartsDirectory, $"cachedLibraryPath_{lod}.txt");
        Dictionary<string, string> mappingDict = new Dictionary<string, string>();
        Dictionary<string, LDrawPathType> typeDict = new Dictionary<string, LDrawPathType>();
        List<string> checkNewPartsSubFolders = new List<string>(_newPartsUpdatePathList.GetSortedNewPartsSubFolders());

        // Reversed so that the last sorted folder is scanned first; together with the first-wins
        // ContainsKey check below, it gets precedence, as in the LOD1 index.
        checkNewPartsSubFolders.Reverse();

        List<string> checkSubFolderList = new List<string>();
        // Within one folder the list order decides duplicates: lod 2 prefers the 48 subfolders,
        // lod 1 prefers plain p, and only lod 0 scans p/8, ahead of everything else.
        if (lod == 2)
        {
            checkSubFolderList.Add("p/48");
            checkSubFolderList.Add("p");
            checkSubFolderList.Add("UnOfficial/p/48");
            checkSubFolderList.Add("UnOfficial/p");
            checkSubFolderList.Add("parts/s/48");
            checkSubFolderList.Add(@"parts/s");
            checkSubFolderList.Add("parts");
            checkSubFolderList.Add("UnOfficial/parts/s/48");
            checkSubFolderList.Add(@"UnOfficial/parts/s");
            checkSubFolderList.Add("UnOfficial/parts");
            checkSubFolderList.Add("LEGO");
        }
        else if (lod == 1)
        {
            checkSubFolderList.Add("p");
            checkSubFolderList.Add("p/48");
            checkSubFolderList.Add("UnOfficial/p");
            checkSubFolderList.Add("UnOfficial/p/48");
            checkSubFolderList.Add("parts/s");
            checkSubFolderList.Add("parts/s/48");
            checkSubFolderList.Add("parts");
            checkSubFolderList.Add("UnOfficial/parts/s");
            checkSubFolderList.Add("UnOfficial/parts/s/48");
            checkSubFolderList.Add("UnOfficial/parts");
            checkSubFolderList.Add("LEGO");
        }
        else
        {
            checkSubFolderList.Add("p/8");
            checkSubFolderList.Add("p");
            checkSubFolderList.Add("p/48");
            checkSubFolderList.Add("UnOfficial/p/8");
            checkSubFolderList.Add("UnOfficial/p");
            checkSubFolderList.Add("UnOfficial/p/48");
            checkSubFolderList.Add("parts/s");
            checkSubFolderList.Add("parts/s/48");
            checkSubFolderList.Add("parts");
            checkSubFolderList.Add("UnOfficial/parts/s");
            checkSubFolderList.Add("UnOfficial/parts/s/48");
            checkSubFolderList.Add("UnOfficial/parts");
            checkSubFolderList.Add("LEGO");
        }

        foreach (var newPartPath in checkNewPartsSubFolders)
        {
            for (int checkSubPathIndex = 0; checkSubPathIndex < checkSubFolderList.Count; checkSubPathIndex++)
            {
                // Normalized to forward slashes so the EndsWith checks below also work on
                // backslash-separated combined paths.
                checkDir = Path.Combine(newPartPath, checkSubFolderList[checkSubPathIndex].Replace("\\", "/"));
                checkDir = checkDir.Replace("\\", "/");
                if (fileSystemService.DirectoryExists(checkDir))
                {
                    foreach (var file in fileSystemService.EnumerateFiles(checkDir))
                    {
                        fileName = LDrawPathUtility.ExtractFileNameFromPath(file.Replace("\\", "/").Trim());
                        if (!mappingDict.ContainsKey(fileName))
                        {
                            mappingDict.Add(
                                fileName,
                                Path.GetRelativePath(_newPartsDirectory, file).Replace("\\", "/").Trim()
                            );
                            //////determine the type of the file
                            LDrawPathType fileType = default(LDrawPathType);
                            // Example: UnOfficial/parts/s/48 gives Parts_S, UnOfficial/parts gives
                            // Parts, and LEGO or any p folder gives P.
                            if (checkDir.EndsWith("/s") || checkDir.EndsWith("/s/48"))
                            {
                                fileType = LDrawPathType.Parts_S;
                            }
                            else if (checkDir.EndsWith("/parts"))
                            {
                                fileType = LDrawPathType.Parts;
                            }
                            else
                            {
                                fileType = LDrawPathType.P;
                            }
                            typeDict.Add(fileName, fileType);
                        }
                    }
                }
            }
        }


        StringBuilder stringBuilder = new StringBuilder();
        foreach (string key in mappingDict.Keys)
        {
            // Three columns: name, relative path with forward slashes, and the type name that
            // loadCachedLdrawPathLibrary parses back.
            stringBuilder.Append(key + "\t" + mappingDict[key] + "\t" + typeDict[key].ToString() + "\n");
        }

        // This creates the cached application data directory; the index file itself goes into the
        // new-parts directory, which must already exist.
        Directory.CreateDirectory(StudioPath.CachedApplicationDataDirectory.Instance.Path);
        File.WriteAllText(indexFile, stringBuilder.ToString(), System.Text.Encoding.UTF8);
    }

    private void loadCachedLdrawPathLibrary(string cachedFilePath, string rootFolderPath)
    {
        // Reports the file path relative to Application.dataPath in the logged exception.
        void LogLineException(string line, string context)
        {
            var fileRelativePath = Path.GetRelativePath(UnityEngine.Application.dataPath, cachedFilePath);
            Debug.LogException(new Exception("Error parsing " + context + " from line: " + line + "\n in file: " +
                                             fileRelativePath));
        }

        // A missing or empty file only logs a warning, so the map keeps just what earlier loads
        // put in it.
        if (!File.Exists(cachedFilePath))
        {
            Debug.LogWarning(
                $"Failed to load cached LDraw path library at {cachedFilePath} because it does not exist.");
            return;
        }

        string[] lines = File.ReadAllLines(cachedFilePath, System.Text.Encoding.UTF8);
        if (lines.Length == 0)
        {
            Debug.LogWarning($"Failed to load cached LDraw path library at {cachedFilePath} because it is empty.");
            return;
        }

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            string[] tokens = line.Split('\t');
            // Lines with fewer than two tokens, blank lines included, are logged and skipped, and
            // parsing goes on.
            if (tokens.Length < 2)
            {
                LogLineException(line, "token");
                continue;
            }
            
            // Names are stored as written, but GetPartPath lowercases before lookup, so an entry
            // is found only if its name is already lowercase in the file.
            var name = tokens[0];
            var relativePath = tokens[1];
            var absolutePath = Path.Combine(rootFolderPath, relativePath);
            nameToPathMap[name] = absolutePath;
            var type = LDrawPathType.P;
            // Example: "3001.dat\tparts/3001.dat\tParts" gives Parts; a missing or unknown third
            // column gives P.
            string typeString = tokens.Length > 2 ? tokens[2] : string.Empty;
            if (typeString.Equals("Parts_S"))
            {
                type = LDrawPathType.Parts_S;
            }
            else if (typeString.Equals("Parts"))
            {
                type = LDrawPathType.Parts;
            }
            else
            {
                type = LDrawPathType.P;
            }
            nameToPathTypeMap[name] = type;
        }
    }

    // part name can be "3005.dat" or "3005"
    public string GetPartPathInCurrentDirectory(string partName)
    {
        using var _ = s_GetPartPathInCurrentDirectoryMarker.Auto();
        // Returns null when no directory is set, and it makes no file access in that case.
        if (CurrentOpenDirectoryPath == null) return null;

        string path;
        using (s_PartPathConcatMarker.Auto())
        {
            // Avoids doubling the separator. partName is appended as given, so "3005" matches only
            // a file named exactly 3005, with no extension added.
            path = CurrentOpenDirectoryPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? CurrentOpenDirectoryPath + partName
                : CurrentOpenDirectoryPath + Path.DirectorySeparatorChar + partName;
        }

        using (SharedProfilerMarkers.FileIOMarker.Auto())
        {
            // Each call checks the disk, unlike the dictionary lookups in GetPartPath.
            if (!File.Exists(path)) return null;
        }

        return path;
    }

    // part name can be "3005.dat" or "3005"
    public string GetPartPathInSubmodelPaletteDataDirectory(string partName)
    {
        using var _ = s_GetPartPathInSubmodelPaletteDataDirectoryMarker.Auto();
        string path;
        using (s_PartPathConcatMarker.Auto())
        {
            // Plain concatenation, so the directory property must already end with a separator.
            path = StudioPathInfoManager.Instance.DefaultSubmodelPaletteModelDataDirectory + partName;
        }

        using (SharedProfilerMarkers.FileIOMarker.Auto())
        {
            if (!File.Exists(path)) return null;
        }

        return path;
    }

    // part name can be "3005.dat" or "3005"
    public string GetPartPath(string partName, bool isLOD1 = false)
    {
        using var _ = s_GetPartPathMarker.Auto();
        // Exact, case-sensitive match on the raw partName before extraction or lowercasing, so
        // this map overrides all others.
        if (_specifiedResolutionLDrawFilenameToPathMap.TryGetValue(partName, out var specifiedResolutionFilePath))
        {
            return specifiedResolutionFilePath;
        }

        // Lowercased to match the lowercase keys used by the maps below.
        string name = LDrawPathUtility.ExtractFileNameFromPath(partName);
        using (s_PartPathNameToLowerMarker.Auto())
        {
            name = name.ToLower();
        }

        using (s_GetPartPathDictLookupMarker.Auto())
        {
            // isLOD1 selects the main or the LOD1 map; a miss in either falls through to the
            // custom, official and red-data sources.
            if (!isLOD1)
            {
                if (nameToPathMap.TryGetValue(name, out string path))
                {
                    return path;
                }
            }
            else
            {
                if (nameToPathMap_LOD1.TryGetValue(name, out string path))
                {
                    return path;
                }
            }

            if (customNameToPathMap.TryGetValue(name, out string customPath))
            {
                return customPath;
            }

            // The loader is injected as optional and may be null.
            if (_officialPartsLoader != null && _officialPartsLoader.TryGetPathValue(name, out string officialPartPath))
            {
                return officialPartPath;
            }

            if (_redDataNameToPathMap != null && _redDataNameToPathMap.TryGetValue(name, out string redDataPartPath))
            {
                return redDataPartPath;
            }
        }

        return null;
    }

    public string GetPartPathForRender(string partName)
    {
        // Unlike GetPartPath, there is no lowercasing, so lookup is case-sensitive against the
        // render index.
        string name = LDrawPathUtility.ExtractFileNameFromPath(partName);
        if (nameToPathMap_Render.TryGetValue(name, out string path))
        {
            return path;
        }

        return null;
    }

    // Get the owner type of the part path.
    public LDrawPathType GetPathType(string partName)
    {
        // Types from the cached library files take priority over custom-folder types; a name in
        // neither map gives Default.
        string name = LDrawPathUtility.ExtractFileNameFromPath(partName).ToLower();
        if (nameToPathTypeMap.TryGetValue(name, out LDrawPathType val))
        {
            return val;
        }
        else if (customNameToPathTypeMap.TryGetValue(name, out LDrawPathType type))
        {
            return type;
        }
        else
        {
            return LDrawPathType.Default;
        }
    }

    /// <summary>
    /// Rescans the custom folders into fresh local maps and compares them with the loaded state
    /// without changing it. Returns true on a different count, a new name, a changed path or a
    /// changed last-write time.
    /// </summary>
    public bool IsCustomPartsUpdated()
    {
        // These locals shadow the fields of the same names; the fields are reached through this.
        Dictionary<string, string> customNameToPathMap = new Dictionary<string, string>();
        Dictionary<string, LDrawPathType> customNameToPathTypeMap = new Dictionary<string, LDrawPathType>();
        Dictionary<string, DateTime> customNameToLastModifiedTime = new Dictionary<string, DateTime>();
        _LoadCustomParts(customNameToPathMap, customNameToLastModifiedTime, customNameToPathTypeMap);
        if (customNameToPathMap.Count != this.customNameToPathMap.Count)
        {
            return true;
        }

        foreach (var kvp in customNameToPathMap)
        {
            if (!this.customNameToPathMap.TryGetValue(kvp.Key, out var path))
            {
                return true;
            }

            if (kvp.Value != path)
            {
                return true;
            }
        }

        // Timestamps must match exactly; any change to a file's last-write time reports an update.
        foreach (var kvp in customNameToLastModifiedTime)
        {
            if (!this.customNameToLastModifiedTime.TryGetValue(kvp.Key, out var lastModifiedTime))
            {
                return true;
            }

            if (kvp.Value != lastModifiedTime)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only top-level files of each folder are listed. The first folder holding a lowercase name
    /// wins, and its type comes from the folder suffix, e.g. ".../parts/s" gives Parts_S.
    /// </summary>
    private void _LoadCustomParts(Dictionary<string, string> customNameToPathMap, Dictionary<string, DateTime> customNameToLastModifiedTime, Dictionary<string, LDrawPathType> customNameToPathTypeMap)
    {
        List<string> customPaths = new List<string>(_customPartPathService.GetCustomFolderPathList());  
        
        for (int i = 0; i < customPaths.Count; i++)
        {
            string localPath = customPaths[i].Replace("\\", "/");
            // Folders that do not exist are skipped without an error.
            if (Directory.Exists(localPath))
            {
                string[] files = Directory.GetFiles(localPath);
                foreach (string file in files)
                {
                    string fileName = LDrawPathUtility.ExtractFileNameFromPath(file.Replace("\\", "/").Trim());
                    fileName = fileName.ToLower();
                    if (!customNameToPathMap.ContainsKey(fileName))
                    {
                        customNameToPathMap.Add(fileName, file.Replace("\\", "/").Trim());
                        customNameToLastModifiedTime.Add(fileName, File.GetLastWriteTime(file));
                        //////determine the type of the file
                        LDrawPathType fileType = default(LDrawPathType);
                        if (localPath.EndsWith("/s") || localPath.EndsWith("/s/48"))
                        {
                            fileType = LDrawPathType.Parts_S;
                        }
                        else if (localPath.EndsWith("/parts"))
                        {
                            fileType = LDrawPathType.Parts;
                        }
                        else
                        {
                            fileType = LDrawPathType.P;
                        }
                        customNameToPathTypeMap[fileName] = fileType;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reloads only the three custom maps; the index-file maps are left untouched.
    /// </summary>
    public void LoadCustomParts()
    {
        customNameToPathMap.Clear();
        customNameToLastModifiedTime.Clear();
        customNameToPathTypeMap.Clear();
        _LoadCustomParts(customNameToPathMap, customNameToLastModifiedTime, customNameToPathTypeMap);
    }

}
