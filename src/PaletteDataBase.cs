/*
 * Keeps the application's brick palettes in two structures: a list that holds display order and a
 * dictionary keyed by lowercase name for lookup. Zenject builds the object with paths, feature
 * flags and two optional services, and then calls Init. Init stores the remaining services,
 * publishes the static Instance and builds every palette: Main and Recent first, then user
 * palettes from the Folders directory, the feature-flagged palettes, and Hidden Parts last. Hiding
 * and unhiding parts moves items between HiddenParts and MainPalette and keeps a file-name set in
 * step; MainPalette is given that same set. WriteFolderToLocal saves changed palettes back to
 * disk, and most changes raise OnPaletteDataBaseChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PartnerData.OfficialPartsManifestSerialization;
using PartnerTool.OfficialBricks;
using PartnerTool.RedData;
using Script;
using Script.PriviNex.Analytics;
using Script.Bucket;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using UnityEngine;
using Zenject;
using File = System.IO.File;

public class PaletteDataBase : IDisposable, IPaletteDatabase
{
    private const string k_MyCollectionPaletteName = "My Collection Parts";

    public const string NewPartsPaletteFileName = "newparts.txt";

    private const string k_MainPaletteName = "Main";

    private const string k_RecentPaletteName = "Recent";

    private const string k_EmptyPaletteName = "Empty";

    private const string k_HiddenPartsPaletteName = "Hidden Parts";

    private const string k_CustomPartsPaletteName = "Custom Parts";

    private const string k_NewPartsPaletteName = "New Parts";

    private const string k_RedDataPartsPaletteName = "Red Data Parts";

    private const string k_OfficialPartsPaletteName = "LEGO Official Parts";

    /// <summary>
    /// The official-parts step in LoadPalettes can replace this with OfficialParts. The hidden-part
    /// set is attached to whichever palette holds this property once loading ends.
    /// </summary>
    public BrickPalette MainPalette { get; private set; }

    /// <summary>
    /// Holds parts taken out of the main palette. It is saved to the root of BucketFolderDirectory,
    /// not to Folders, which is the same place LoadHiddenPartsPalette reads it from.
    /// </summary>
    public BrickPalette HiddenParts { get; private set; }

    /// <summary>
    /// Capped at 200 items and left unsorted. InitializePalettes never adds it to the list or the
    /// map, so GetPalette("Recent") returns null.
    /// </summary>
    public BrickPalette Recent { get; private set; }

    /// <summary>
    /// Created only once, but its items are cleared and rebuilt each time LoadCustomPartsPalette
    /// runs. WriteFolderToLocal skips it.
    /// </summary>
    public BrickPalette CustomParts { get; private set; }

    public BrickPalette RedDataParts { get; private set; }

    public BrickPalette OfficialParts { get; private set; }

    /// <summary>
    /// Assigned even when its file fails to load, although it only joins the lists when the load
    /// succeeds. Any later LoadNewPartsPalette call therefore does nothing.
    /// </summary>
    public BrickPalette NewParts { get; private set; }

    /// <summary>
    /// Stays null until a collection is created or a cached collection file is found at
    /// _myCollectionPalettePath.
    /// </summary>
    public BrickPalette MyCollection { get; private set; }

    /// <summary>
    /// A cache that the ActiveBuildingPalette getter checks against the DefaultPalette preference
    /// on each read.
    /// </summary>
    private BrickPalette _activeBuildingPalette;

    private IFeatureFlags _featureFlags;

    private BrickPalette_Factory _brickPaletteFactory;

    private Bucket_Factory _bucketFactory;

    private string _contestPalettesDirectoryPath;

    private IFileSystemService _fileSystemService;

    private readonly string _myCollectionPalettePath;

    private INewPartsUpdatePathList _newPartsUpdatePathList;

    private ICustomPartPathService _customPartPathService;

    private IStudioAnalyticsService _studioAnalyticsService;

    private StudioPathInfoManager _studioPathInfoManager;

    private IBffAccessTokenService _bffAccessTokenService;

    private ILDrawModelHeaderService _ldrawModelHeaderService;

    /// <summary>
    /// Keys are lowercase names, so two names that differ only in case share one key.
    /// Dictionary.Add throws when the key is already present.
    /// </summary>
    private Dictionary<string, BrickPalette> loadedPaletteMap;

    /// <summary>
    /// Kept in insertion order. AddPalette uses its count as the next 1-based Index.
    /// </summary>
    private List<BrickPalette> m_loadedPalettes;

    private readonly IOfficialPartsService _officialPartsService;

    private readonly IRedDataPartsService _redDataPartsService;

    /// <summary>
    /// One instance is shared with MainPalette, so adding or removing a name here is seen there
    /// without copying.
    /// </summary>
    private readonly HashSet<string> _hiddenPartFileNameSet = new HashSet<string>();

    /// <summary>
    /// The official and red-data services are optional and may be null. Every other dependency
    /// arrives later through Init.
    /// </summary>
    private PaletteDataBase(string contestPalettesDirectoryPath, string myCollectionPalettePath, IFeatureFlags featureFlags, [Inject(Optional = true)] IOfficialPartsService officialPartsService, [Inject(Optional = true)] IRedDataPartsService redDataPartsService)
    {
        _contestPalettesDirectoryPath = contestPalettesDirectoryPath;
        _myCollectionPalettePath = myCollectionPalettePath;
        _redDataPartsService = redDataPartsService;
        _officialPartsService = officialPartsService;
        _featureFlags = featureFlags;
    }

    /// <summary>
    /// Exposes the live list itself, so callers see later additions and removals.
    /// </summary>
    public ICollection<BrickPalette> Palettes => m_loadedPalettes;

    /// <summary>
    /// Set by Init before the palettes are built, and set back to null by Dispose.
    /// </summary>
    public static PaletteDataBase Instance { get; private set; }

    public BrickPalette ActiveBuildingPalette
    {
        get
        {
            // Resolves the palette again whenever the cache is empty or its name no longer matches
            // the preference, for example after a rename or after the setter cleared the
            // preference.
            if (_activeBuildingPalette == null || _activeBuildingPalette.Name != Preferences.Instance.BelleMexConfig.DefaultPalette)
            {
                BrickPalette brickPalette = GetPalette(Preferences.Instance.BelleMexConfig.DefaultPalette);
                // Falls back to the main palette when the preferred name is unknown, and writes
                // that name back. A preference of "Recent" is one such case: GetPalette("Recent")
                // returns null, so Main is chosen and stored.
                if (brickPalette == null && MainPalette != null)
                {
                    brickPalette = MainPalette;
                    Preferences.Instance.BelleMexConfig.DefaultPalette = MainPalette.Name;
                }
                if (!brickPalette.IsPaletteReady)
                {
                    brickPalette.InitPalette();
                }
                // Colour mode needs coloured bricks. A palette without them forces shape mode in
                // the preferences.
                if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color && !brickPalette.IsHavingColoredBricks)
                {
                    Preferences.Instance.BelleMexConfig.BuildingPaletteMode = BuildingPaletteMode.Shape;
                }
                _activeBuildingPalette = brickPalette;
                // The analytics event is sent on each new resolution of the collection palette,
                // not on every read.
                if (_activeBuildingPalette.IsMyCollectionPalette)
                {
                    _studioAnalyticsService.ReportAnalyticsEvent(new ActiveBuildingPaletteAnalyticsEvent(_activeBuildingPalette.Name));
                }
            }
            return _activeBuildingPalette;
        }
        set
        {
            // Setting null clears the preference, so the next get falls back to MainPalette.
            _activeBuildingPalette = value;
            if (value == null)
            {
                Preferences.Instance.BelleMexConfig.DefaultPalette = null;
            }
            else
            {
                Preferences.Instance.BelleMexConfig.DefaultPalette = value.Name;
            }
        }
    }

    public event VoidDelegate OnPaletteDataBaseChanged;

    /// <summary>
    /// Names are checked without regard to case against loaded palettes, so "main" is refused
    /// because the "main" key exists. The reserved word "Delete" is matched with exact case only,
    /// so "delete" passes.
    /// </summary>
    public bool IsNewPaletteName(string newName)
    {
        if (loadedPaletteMap.ContainsKey(newName.ToLower()))
        {
            return false;
        }
        if (newName.Equals("Delete"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Order matters here. The collections must exist before anything is added; Main goes in first;
    /// and the hidden-part set is attached only after LoadPalettes, because that step may swap
    /// MainPalette for OfficialParts.
    /// </summary>
    private void InitializePalettes()
    {
        loadedPaletteMap = new Dictionary<string, BrickPalette>();
        m_loadedPalettes = new List<BrickPalette>();
        MainPalette = _brickPaletteFactory.Create(_bucketFactory.Create(), new BrickPaletteInitializationData
        {
            PaletteName = "Main",
            IsCategory = true,
            IsMetaCategory = true,
            IsTheMainPalette = true,
            ForceToSetLoaded = true
        });
        AddPalette(MainPalette, setIndex: false);
        Recent = _brickPaletteFactory.Create(_bucketFactory.Create(), new BrickPaletteInitializationData
        {
            PaletteName = "Recent",
            Capacity = 200,
            IsCategory = true,
            IsMetaCategory = true,
            ForceToIgnoreSorting = true,
            ForceToSetLoaded = true
        });
        LoadPalettes();
        // Hidden Parts loads after every other palette, so it appears last in the list.
        LoadHiddenPartsPalette();
        if (MainPalette != null)
        {
            MainPalette.HiddenPartFileNameSet = _hiddenPartFileNameSet;
        }
    }

    private void sortLoadedPalettes()
    {
        m_loadedPalettes.Sort((BrickPalette x, BrickPalette y) => x.Name.CompareTo(y.Name));
    }

    /// <summary>
    /// A palette's name is checked against the map before it is added. Palettes that load earlier
    /// take their names first: a contest file, the collection, or a Folders file named "Custom
    /// Parts" blocks any later file with the same lowercase name.
    /// </summary>
    private void LoadPalettes()
    {
        if (_featureFlags.GetFlag(OptionalFeature.BrickDesignContest))
        {
            LoadContestPalette();
        }
        LoadMyPartsPaletteIfExist();
        // The folders path ends in '/', so each path that Directory.GetFiles returns has the file
        // name after the last '/'. That file name becomes the palette name.
        string foldersDirectory = _studioPathInfoManager.BucketFolderDirectory + "Folders/";
        if (!Directory.Exists(foldersDirectory))
        {
            Directory.CreateDirectory(foldersDirectory);
            // Both branches load Custom Parts before reading folder files, so that name is always
            // taken first.
            LoadCustomPartsPalette();
        }
        else
        {
            LoadCustomPartsPalette();
            string[] files = Directory.GetFiles(foldersDirectory);
            foreach (string filePath in files)
            {
                string paletteName = filePath.Substring(filePath.LastIndexOf("/") + 1).Trim();
                // Files whose names begin with "My Favorites" are never loaded as palettes.
                if (paletteName.StartsWith("My Favorites"))
                {
                    continue;
                }
                Bucket bucket = _bucketFactory.Create();
                // Skips files the bucket rejects, and files whose name is already taken, rather
                // than letting Dictionary.Add throw.
                if (bucket.CheckFileIsValid(filePath) && !loadedPaletteMap.ContainsKey(paletteName.ToLower()))
                {
                    BrickPalette brickPalette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
                    {
                        PaletteName = paletteName,
                        PaletteFilePath = filePath,
                        EnableBrickColors = bucket.IsHavingColoredBricks,
                        EnableGrouping = bucket.IsUsingGroupedBrick,
                        EnableBrickCounting = bucket.IsUsingBrickCounting,
                        IsCustomPalette = true
                    });
                    loadedPaletteMap.Add(bucket.BucketName.ToLower(), brickPalette);
                    m_loadedPalettes.Add(brickPalette);
                }
            }
        }
        if (_featureFlags.GetFlag(OptionalFeature.StudioPartPackages))
        {
            LoadNewPartsPalette();
        }
        if (_featureFlags.GetFlag(OptionalFeature.RedData))
        {
            LoadRedDataPartsPalette();
        }
        if (_featureFlags.GetFlag(OptionalFeature.OfficialParts))
        {
            LoadOfficialPartsPalette();
        }
        // Recent is filled from a file in the root of the bucket folder, the same path
        // WriteFolderToLocal writes it to.
        if (_fileSystemService.FileExists(_studioPathInfoManager.BucketFolderDirectory + "Recent"))
        {
            string filePath = _studioPathInfoManager.BucketFolderDirectory + "Recent";
            Recent.RootBucket.loadFromLocal(filePath, isLoadFromScratch: false);
        }
    }

    /// <summary>
    /// Each valid file in the contest directory becomes a palette marked as a contest palette,
    /// which WriteFolderToLocal never saves. A missing directory loads nothing.
    /// </summary>
    private void LoadContestPalette()
    {
        string contestDirectory = _contestPalettesDirectoryPath;
        if (!Directory.Exists(contestDirectory))
        {
            return;
        }
        string[] array = Directory.GetFiles(contestDirectory);
        foreach (string filePath in array)
        {
            // Splits on the platform separator, unlike LoadPalettes, which splits on '/'.
            string paletteName = filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1).Trim();
            Bucket bucket = _bucketFactory.Create();
            if (bucket.CheckFileIsValid(filePath) && !loadedPaletteMap.ContainsKey(paletteName.ToLower()))
            {
                BrickPalette brickPalette = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
                {
                    PaletteName = paletteName,
                    IsAContestPalette = true,
                    PaletteFilePath = filePath,
                    EnableBrickColors = bucket.IsHavingColoredBricks,
                    EnableGrouping = bucket.IsUsingGroupedBrick,
                    EnableBrickCounting = bucket.IsUsingBrickCounting
                });
                loadedPaletteMap.Add(bucket.BucketName.ToLower(), brickPalette);
                m_loadedPalettes.Add(brickPalette);
            }
        }
    }

    /// <summary>
    /// The old key is removed first and the new lowercase key is added at the end. A name already
    /// in use makes Dictionary.Add throw, so check it with IsNewPaletteName first.
    /// </summary>
    public void RenamePalette(BrickPalette palette, string newName)
    {
        loadedPaletteMap.Remove(palette.RootBucket.BucketName.ToLower());
        try
        {
            // The file is renamed from the unsanitized old bucket name to the sanitized new name.
            // If the move fails, the error is logged and the in-memory rename still goes ahead.
            FileSystemUtility.SanitizeFileName(newName, out var fileName, '&');
            palette.RootBucket.PalettePath = _studioPathInfoManager.BucketFolderDirectory + "Folders/" + fileName;
            File.Move(_studioPathInfoManager.BucketFolderDirectory + "Folders/" + palette.RootBucket.BucketName, palette.RootBucket.PalettePath);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
        palette.RootBucket.BucketName = newName;
        loadedPaletteMap.Add(newName.ToLower(), palette);
        NotifyPaletteDataBaseChanged();
    }

    /// <summary>
    /// Each write sits in its own try block, so a single failed file doesn't stop the files after
    /// it.
    /// </summary>
    public void WriteFolderToLocal()
    {
        string foldersDirectory = _studioPathInfoManager.BucketFolderDirectory + "Folders/";
        if (!Directory.Exists(foldersDirectory))
        {
            Directory.CreateDirectory(foldersDirectory);
        }
        foreach (BrickPalette palette in Palettes)
        {
            // Only changed user palettes are written to Folders. Categories, Custom Parts, contest
            // palettes and the collection are skipped here.
            if (palette.RootBucket.IsChanged && !palette.RootBucket.IsCategory && palette != CustomParts && !palette.RootBucket.IsAContestPalette && !palette.IsMyCollectionPalette)
            {
                FileSystemUtility.SanitizeFileName(palette.Name, out var fileName, '&');
                string filePath = foldersDirectory + fileName;
                try
                {
                    _fileSystemService.WriteAllText(filePath, palette.WriteToString());
                }
                catch (Exception exception2)
                {
                    Debug.LogError("Failed to write palette: " + palette.Name + " at path: " + filePath);
                    Debug.LogException(exception2);
                }
            }
        }
        try
        {
            if (Recent != null)
            {
                // Recent and Hidden Parts are written to the bucket folder root under their
                // sanitized bucket names, whether or not they changed.
                FileSystemUtility.SanitizeFileName(Recent.RootBucket.BucketName, out var fileName2, '&');
                string path = _studioPathInfoManager.BucketFolderDirectory + fileName2;
                _fileSystemService.WriteAllText(path, Recent.WriteToString());
            }
        }
        catch (Exception exception3)
        {
            Debug.LogException(exception3);
        }
        try
        {
            FileSystemUtility.SanitizeFileName(HiddenParts.RootBucket.BucketName, out var fileName3, '&');
            string path2 = _studioPathInfoManager.BucketFolderDirectory + fileName3;
            _fileSystemService.WriteAllText(path2, HiddenParts.WriteToString());
        }
        catch (Exception exception4)
        {
            Debug.LogException(exception4);
        }
        // The collection file is written only while the collection is the active building palette
        // and a login is saved. Reading ActiveBuildingPalette here may re-resolve it and send its
        // analytics event.
        if (!(MyCollection == null) && ActiveBuildingPalette == MyCollection && _bffAccessTokenService.IsLoginSaved)
        {
            try
            {
                _fileSystemService.WriteAllText(MyCollection.RootBucket.PalettePath, MyCollection.WriteToString());
            }
            catch (Exception exception5)
            {
                Debug.LogException(exception5);
            }
        }
    }

    public void RemoveCachedMyCollectionPaletteFile()
    {
        // When MyCollection is null the path is null. File.Exists returns false for null, so
        // nothing is deleted.
        if (File.Exists(MyCollection?.RootBucket.PalettePath))
        {
            File.Delete(MyCollection.RootBucket.PalettePath);
        }
    }

    /// <summary>
    /// Empties the collection through CreateOrUpdateMyPartsPalette, which creates it first if it is
    /// missing, and drops it as the building palette if it was active. MyCollection is set to null
    /// before RemovePalette, so listeners that RemovePalette notifies already see it gone.
    /// </summary>
    public void RemoveMyCollectionPalette()
    {
        CreateOrUpdateMyPartsPalette(new List<BucketItem>());
        MyCollection.ReloadPalette();
        if (ActiveBuildingPalette == MyCollection)
        {
            ActiveBuildingPalette = null;
        }
        BrickPalette myCollection = MyCollection;
        MyCollection = null;
        RemovePalette(myCollection);
    }

    /// <summary>
    /// Builds the palette when it is missing, otherwise clears it, and then adds every item. The
    /// cache is refreshed once at the end instead of once per item.
    /// </summary>
    public void CreateOrUpdateMyPartsPalette(List<BucketItem> myPartsList)
    {
        if (MyCollection == null)
        {
            CreateMyPartsPalette();
        }
        else
        {
            MyCollection.Clear(false);
        }
        foreach (BucketItem myParts in myPartsList)
        {
            MyCollection.AddItem(myParts, false, true);
        }
        MyCollection.UpdateCache();
    }

    /// <summary>
    /// Creates nothing when a palette named "My Collection Parts" is already in the map. The lookup
    /// passes makeToReady false so that the check doesn't initialize the palette it finds.
    /// </summary>
    private void CreateMyPartsPalette()
    {
        if (!(GetPalette("My Collection Parts", makeToReady: false) != null))
        {
            Bucket newBucket = _bucketFactory.Create();
            MyCollection = _brickPaletteFactory.Create(newBucket, new BrickPaletteInitializationData
            {
                PaletteName = "My Collection Parts",
                ForceToSetLoaded = true,
                EnableGrouping = true,
                EnableBrickColors = true,
                EnableBrickCounting = true,
                IsMyCollectionPalette = true,
                PaletteFilePath = _myCollectionPalettePath
            });
            AddPalette(MyCollection, setIndex: false);
        }
    }

    /// <summary>
    /// Returns null when the name is taken. The new palette is flagged as modified, so
    /// WriteFolderToLocal can save it even before any part is added.
    /// </summary>
    public BrickPalette CreateNewPalette(string newName)
    {
        if (!IsNewPaletteName(newName))
        {
            return null;
        }
        Bucket newBucket = _bucketFactory.Create();
        BrickPalette brickPalette = _brickPaletteFactory.Create(newBucket, new BrickPaletteInitializationData
        {
            PaletteName = newName,
            EnableBrickColors = true,
            ForceToSetLoaded = true,
            ForceToSetModified = true,
            IsCustomPalette = true
        });
        AddPalette(brickPalette);
        NotifyPaletteDataBaseChanged();
        return brickPalette;
    }

    /// <summary>
    /// Membership is checked by reference in the list, but the map insert still throws if a
    /// different palette uses the same lowercase name. With setIndex, a palette added when five are
    /// loaded gets Index 6.
    /// </summary>
    public void AddPalette(BrickPalette newPalette, bool setIndex = true)
    {
        if (!m_loadedPalettes.Contains(newPalette))
        {
            m_loadedPalettes.Add(newPalette);
            loadedPaletteMap.Add(newPalette.Name.ToLower(), newPalette);
            if (setIndex)
            {
                newPalette.RootBucket.Index = m_loadedPalettes.Count;
            }
            NotifyPaletteDataBaseChanged();
        }
    }

    /// <summary>
    /// Removes the palette from both collections when present, and deletes a Folders file that
    /// matches its unsanitized name. Listeners are notified even when nothing was removed.
    /// </summary>
    public void RemovePalette(BrickPalette palette)
    {
        if (m_loadedPalettes.Contains(palette))
        {
            m_loadedPalettes.Remove(palette);
        }
        if (loadedPaletteMap.ContainsKey(palette.Name.ToLower()))
        {
            loadedPaletteMap.Remove(palette.Name.ToLower());
        }
        string path = _studioPathInfoManager.BucketFolderDirectory + "Folders/";
        if (Directory.Exists(path) && _fileSystemService.FileExists($"{path}{palette.Name}"))
        {
            File.Delete(path + palette.Name);
        }
        NotifyPaletteDataBaseChanged();
    }

    /// <summary>
    /// Logs each call. The lookup ignores case, and a found palette is initialized on demand unless
    /// makeToReady is false.
    /// </summary>
    public BrickPalette GetPalette(string bucketName, bool makeToReady = true)
    {
        Debug.Log($"GetPalette: {bucketName}, {makeToReady}");
        if (string.IsNullOrEmpty(bucketName))
        {
            return null;
        }
        if (loadedPaletteMap.TryGetValue(bucketName.ToLower(), out var value))
        {
            if (makeToReady && !value.IsPaletteReady)
            {
                value.InitPalette();
            }
            return value;
        }
        return null;
    }

    public void LoadNewPartsPalette()
    {
        if (!(NewParts != null))
        {
            Bucket bucket = _bucketFactory.Create();
            bucket.BucketName = "New Parts";
            bucket.IsCategory = true;
            bucket.IsMetaCategory = true;
            // The base directory's file is the default. Update subfolders are checked last-sorted
            // first, and the first one that has the file wins. With subfolders A, B and C, C is
            // checked first, and A only if B and C lack the file.
            string filePath = Path.Combine(_studioPathInfoManager.NewPartsPaletteDirectory, "newparts.txt");
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                List<string> list = new List<string>(_newPartsUpdatePathList.GetSortedNewPartsSubFolders());
                list.Reverse();
                foreach (string item in list)
                {
                    string newPartsFile = Path.Combine(item, "newparts.txt");
                    if (_fileSystemService.FileExists(newPartsFile))
                    {
                        filePath = newPartsFile;
                        break;
                    }
                }
            }
            NewParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = "New Parts",
                IsCategory = true,
                IsMetaCategory = true
            });
            // Loads into the bucket after the palette wraps it, and adds the palette to the lists
            // only if the load succeeded.
            bucket.loadFromLocal(filePath, isLoadFromScratch: false);
            if (bucket.IsLoaded)
            {
                AddPalette(NewParts, setIndex: false);
            }
        }
    }

    public void LoadHiddenPartsPalette()
    {
        if (HiddenParts == null)
        {
            Bucket bucket = _bucketFactory.Create();
            HiddenParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = "Hidden Parts",
                IsCategory = true,
                IsMetaCategory = true,
                ForceToSetLoaded = true
            });
            // Reads from the bucket folder root, under the bucket name with '/' replaced by '&'.
            // The file name of each loaded item then seeds the hidden-part set.
            bucket.loadFromLocal(_studioPathInfoManager.BucketFolderDirectory + bucket.BucketName.Replace('/', '&'), isLoadFromScratch: true);
            foreach (BucketItem allBucketItem in bucket.AllBucketItemList)
            {
                _hiddenPartFileNameSet.Add(allBucketItem.ModelFileName);
            }
            AddPalette(HiddenParts, setIndex: false);
        }
    }

    /// <summary>
    /// Safe to call again to refresh. Each call clears the palette and rebuilds it from the current
    /// custom part paths, reading each file's model header for the name and description.
    /// </summary>
    public void LoadCustomPartsPalette()
    {
        if (CustomParts == null)
        {
            Bucket bucket = _bucketFactory.Create();
            bucket.loadFromCode(true);
            BrickPalette customParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = "Custom Parts",
                IsCategory = true,
                IsMetaCategory = true,
                IsForCustomBricks = true
            });
            AddPalette(customParts, setIndex: false);
            CustomParts = customParts;
        }
        CustomParts.Clear(false);
        IReadOnlyList<string> customPartsPathList = _customPartPathService.GetCustomPartsPathList();
        if (customPartsPathList.Count != 0)
        {
            Bucket rootBucket = CustomParts.RootBucket;
            foreach (string customPartPath in customPartsPathList)
            {
                LDrawModelHeader lDrawModelHeader = _ldrawModelHeaderService.ReadModelHeader(customPartPath);
                BucketItem bucketItem = new BucketItem
                {
                    ModelName = lDrawModelHeader.ModelName,
                    Description = lDrawModelHeader.Description,
                    ModelFileName = Path.GetFileName(customPartPath)
                };
                rootBucket.AddItem(bucketItem, false, true);
            }
        }
        CustomParts.ReloadPalette();
        NotifyPaletteDataBaseChanged();
    }

    private void LoadOfficialPartsPalette()
    {
        // hadParts and hasParts record whether the palette held items before and after this call.
        // The cache is refreshed only when that changes; for example, on a first load with a valid
        // manifest the values go from false to true.
        bool hadParts = false;
        if (OfficialParts == null)
        {
            Bucket bucket = _bucketFactory.Create();
            bucket.loadFromCode(true);
            OfficialParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = "LEGO Official Parts",
                IsCategory = true,
                IsMetaCategory = true,
                IsForCustomBricks = false
            });
            AddPalette(OfficialParts, setIndex: false);
        }
        else
        {
            hadParts = OfficialParts.RootBucket.AllBucketItemList.Count > 0;
        }
        if (_featureFlags.GetFlag(OptionalFeature.OfficialParts))
        {
            // The official palette becomes MainPalette, and the old main palette leaves both
            // collections. RemovePalette also deletes a Folders file named after it, if one
            // exists.
            BrickPalette mainPalette = MainPalette;
            MainPalette = OfficialParts;
            RemovePalette(mainPalette);
        }
        bool hasParts = false;
        string officialPartsManifestFile = _officialPartsService.GetOfficialPartsManifestFile();
        // Items are cleared and replaced only when a manifest path exists. Otherwise the palette
        // keeps whatever it already held.
        if (!string.IsNullOrEmpty(officialPartsManifestFile))
        {
            Bucket bucket2 = OfficialParts.RootBucket;
            bucket2.Clear(false);
            OfficialPartsManifestContent officialPartsManifestContent = JsonConvert.DeserializeObject<OfficialPartsManifestContent>(_fileSystemService.ReadAllText(officialPartsManifestFile));
            if (officialPartsManifestContent != null)
            {
                foreach (OfficialPartManifestData partManifestDatum in officialPartsManifestContent.PartManifestData)
                {
                    BucketItem item = new BucketItem
                    {
                        ModelName = partManifestDatum.Name,
                        Description = partManifestDatum.Description,
                        ModelFileName = partManifestDatum.Filename
                    };
                    bucket2.AddItem(item, false, true);
                }
                // Counts as having parts whenever the manifest deserializes, even when its list is
                // empty.
                hasParts = true;
            }
            else
            {
                Debug.LogError("Official parts manifest was not deserialized correctly. Ensure that a correct manifest file is present.");
            }
        }
        else
        {
            Debug.LogError("Official parts manifest could not be found in the appropriate directory or was empty. Ensure that a valid official parts manifest JSON file is present.");
        }
        if (hadParts != hasParts)
        {
            OfficialParts.UpdateCache();
        }
        NotifyPaletteDataBaseChanged();
    }

    /// <summary>
    /// Follows the same refresh pattern as the official palette, except that a null service is
    /// allowed and simply leaves the palette unchanged.
    /// </summary>
    public void LoadRedDataPartsPalette()
    {
        bool hadParts = false;
        if (RedDataParts == null)
        {
            Bucket bucket = _bucketFactory.Create();
            bucket.loadFromCode(true);
            RedDataParts = _brickPaletteFactory.Create(bucket, new BrickPaletteInitializationData
            {
                PaletteName = "Red Data Parts",
                IsCategory = true,
                IsMetaCategory = true,
                IsForCustomBricks = true
            });
            AddPalette(RedDataParts, setIndex: false);
        }
        else
        {
            hadParts = RedDataParts.RootBucket.AllBucketItemList.Count > 0;
        }
        bool hasParts = false;
        // The name list only decides whether to rebuild. Items come from the path list, each with
        // its model header read for the name and description.
        if (_redDataPartsService != null && _redDataPartsService.GetRedDataPartsNameList().Count != 0)
        {
            Bucket rootBucket = RedDataParts.RootBucket;
            rootBucket.Clear(false);
            foreach (string redDataPartsPath in _redDataPartsService.GetRedDataPartsPathList())
            {
                LDrawModelHeader lDrawModelHeader = _ldrawModelHeaderService.ReadModelHeader(redDataPartsPath);
                BucketItem item = new BucketItem
                {
                    ModelName = lDrawModelHeader.ModelName,
                    Description = lDrawModelHeader.Description,
                    ModelFileName = Path.GetFileName(redDataPartsPath)
                };
                rootBucket.AddItem(item, false, true);
            }
            hasParts = true;
        }
        if (hadParts != hasParts)
        {
            RedDataParts.UpdateCache();
        }
        NotifyPaletteDataBaseChanged();
    }

    /// <summary>
    /// Runs at most once per missing collection: it builds an empty palette and then loads the
    /// cached file into it from scratch.
    /// </summary>
    private void LoadMyPartsPaletteIfExist()
    {
        if (MyCollection == null && _fileSystemService.FileExists(_myCollectionPalettePath))
        {
            CreateOrUpdateMyPartsPalette(new List<BucketItem>());
            MyCollection?.RootBucket.loadFromLocal(_myCollectionPalettePath, isLoadFromScratch: true);
        }
    }

    /// <summary>
    /// Moves one item from the main palette's categories to Hidden Parts. The database-level event
    /// fires only when Hidden Parts goes from empty to one item.
    /// </summary>
    public void HidePartFromMainPalette(BucketItem item)
    {
        HiddenParts.AddItem(item, false, true);
        _hiddenPartFileNameSet.Add(item.ModelFileName);
        HiddenParts.UpdateCache();
        MainPalette.RemoveItemFromCategories(item);
        MainPalette.UpdateCache();
        MainPalette.NotifyChanged();
        if (HiddenParts.RootBucket.AllBucketItemList.Count == 1)
        {
            NotifyPaletteDataBaseChanged();
        }
    }

    /// <summary>
    /// A null check lets this run safely when no listener is subscribed.
    /// </summary>
    public void NotifyPaletteDataBaseChanged()
    {
        this.OnPaletteDataBaseChanged?.Invoke();
    }

    /// <summary>
    /// A bucket with SubIndex 0 is treated as a top-level category, so the items of all its
    /// subcategories are hidden. Any other bucket hides only its own items.
    /// </summary>
    public void HidePartFromMainPalette(BrickPalette palette, Bucket bucket)
    {
        bool wasHiddenPartsEmpty = HiddenParts.RootBucket.AllBucketItemList.Count == 0;
        List<BucketItem> list = new List<BucketItem>();
        if (bucket.SubIndex == 0)
        {
            list = new List<BucketItem>();
            foreach (Bucket subCategory in palette.GetSubCategories(bucket.Index))
            {
                list.AddRange(subCategory.AllBucketItemList);
            }
        }
        else
        {
            list.AddRange(bucket.AllBucketItemList);
        }
        foreach (BucketItem item in list)
        {
            HiddenParts.AddItem(item, false, true);
            _hiddenPartFileNameSet.Add(item.ModelFileName);
            MainPalette.RemoveItemFromCategories(item);
        }
        // Caches are refreshed once after the loop, not per item.
        HiddenParts.UpdateCache();
        MainPalette.UpdateCache();
        bucket.NotifyOnChanged();
        HiddenParts.NotifyChanged();
        MainPalette.NotifyChanged();
        // The category and database events fire only when this call took Hidden Parts from empty
        // to non-empty.
        if (HiddenParts.RootBucket.AllBucketItemList.Count > 0 & wasHiddenPartsEmpty)
        {
            palette.NotifyCategoryChanged();
            NotifyPaletteDataBaseChanged();
        }
    }

    /// <summary>
    /// Moves an item back into the main palette's categories and drops its file name from the
    /// shared set.
    /// </summary>
    public void RemovePartFromHiddenPalette(BucketItem item)
    {
        HiddenParts.RemoveItem(item, true, true);
        _hiddenPartFileNameSet.Remove(item.ModelFileName);
        HiddenParts.UpdateCache();
        HiddenParts.NotifyChanged();
        MainPalette.AddItemToCategories(item, updateCache: true);
        MainPalette?.UpdateCache();
        MainPalette?.NotifyChanged();
        MainPalette?.NotifyCategoryChanged();
    }

    /// <summary>
    /// Chooses items the same way as the bucket overload of HidePartFromMainPalette, and adds each
    /// one to the main categories without a per-item cache update. The refresh and change notice at
    /// the end cover HiddenParts.
    /// </summary>
    public void RemovePartFromHiddenPalette(BrickPalette palette, Bucket bucket)
    {
        List<BucketItem> list = new List<BucketItem>();
        if (bucket.SubIndex == 0)
        {
            list = new List<BucketItem>();
            foreach (Bucket subCategory in palette.GetSubCategories(bucket.Index))
            {
                list.AddRange(subCategory.AllBucketItemList);
            }
        }
        else
        {
            list.AddRange(bucket.AllBucketItemList);
        }
        foreach (BucketItem item in list)
        {
            HiddenParts.RemoveItem(item, false, true);
            _hiddenPartFileNameSet.Remove(item.ModelFileName);
            MainPalette.AddItemToCategories(item, updateCache: false);
        }
        HiddenParts.UpdateCache();
        HiddenParts.NotifyChanged();
    }

    /// <summary>
    /// Zenject calls this after construction. The services must be stored before InitializePalettes
    /// runs, because loading uses them.
    /// </summary>
    [Inject]
    public void Init(Bucket_Factory bucketFactory, BrickPalette_Factory brickPaletteFactory, StudioPathInfoManager studioPathInfoManager, IFileSystemService fileSystemService, INewPartsUpdatePathList newPartsUpdatePathList, ICustomPartPathService customPartPathService, IBffAccessTokenService bffAccessTokenService, IStudioAnalyticsService studioAnalyticsService, ILDrawModelHeaderService ldrawModelHeaderService)
    {
        _bucketFactory = bucketFactory;
        _brickPaletteFactory = brickPaletteFactory;
        _studioPathInfoManager = studioPathInfoManager;
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
        _customPartPathService = customPartPathService;
        _bffAccessTokenService = bffAccessTokenService;
        _studioAnalyticsService = studioAnalyticsService;
        _ldrawModelHeaderService = ldrawModelHeaderService;
        Instance = this;
        InitializePalettes();
    }

    /// <summary>
    /// Only clears the static Instance. Palettes are not saved here; WriteFolderToLocal has to be
    /// called for that.
    /// </summary>
    public void Dispose()
    {
        Instance = null;
    }
}
