/*
 * Builds and maintains a parts palette around one root bucket, splitting its items into category
 * buckets for three browsing modes: BL and XP categories read from a tab-separated category
 * definition file, and colour categories created on demand per LDraw colour code. After
 * construction and Zenject injection, InitPalette loads the category list and fills the
 * categories. The main palette fills them from PartInfoService; any other palette fills them from
 * the root bucket's own items. InitPalette then applies saved custom orders and sorts each mode's
 * list. Later additions and removals go through AddItem and RemoveItem, which update the root and
 * every matching category; parts with no mapping go to a lazily created custom or uncategorized
 * bucket. Favourite categories per mode are built lazily from the root's saved index pairs,
 * mirrored to Preferences for the main palette, and written back into the root before
 * serialization, while ReloadPalette tears all category state down and repeats the setup.
 */
using System.Collections.Generic;
using System.IO;
using Script.Bucket;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Zenject;
using Path = System.IO.Path;

public class BrickPalette
{
    /// <summary>
    /// Every category bucket created for any mode (BL, XP and colour), in creation order; the
    /// custom-parts and uncategorized buckets are kept apart and handled separately in each loop.
    /// </summary>
    public ICollection<Bucket> Buckets
    {
        get { return _loadedBuckets; }
    }
    private readonly List<Bucket> _loadedBuckets = new List<Bucket>();

    /// <summary>
    /// Maps an LDraw colour code to its colour-mode category; entries are added only by
    /// AddItemToCategories, the first time an item of that colour arrives.
    /// </summary>
    public Dictionary<int, Bucket> colorCodeToCategoryDicForColorMode = new();
    /// <summary>
    /// Category Index to (SubIndex to bucket) for BL mode. Meta categories (SubIndex 0) are never
    /// put here, so lookups only reach real subcategories.
    /// </summary>
    public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForBLMode = new();
    /// <summary>
    /// Same shape as the BL map, for XP mode; when the file repeats an (Index, SubIndex) pair the
    /// first bucket is kept.
    /// </summary>
    public Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDicForXPMode = new();
    /// <summary>
    /// BL categories in display order, meta categories included; sorted by SortingIndex at the end
    /// of InitPalette and of ReloadCategoryForDefaultSortingIndex.
    /// </summary>
    public List<Bucket> CategoriesForBLMode
    {
        get;
    } = new();

    public List<Bucket> CategoriesForXPMode
    {
        get;
    } = new();

    /// <summary>
    /// Colour categories, appended as colours first appear and sorted by colour type, group and
    /// brightness in InitPalette.
    /// </summary>
    public List<Bucket> CategoriesForColorMode
    {
        get;
    } = new();

    /// <summary>
    /// Keyword of the last search, kept so ReloadPalette and UpdateCache can run it again; starts
    /// as an empty string.
    /// </summary>
    public string LastSearchKeyword
    {
        get;
        private set;
    } = "";

    /// <summary>
    /// Lazy favourite caches per mode; null means not yet built from the root bucket's saved lists,
    /// and WriteToString then leaves the root's saved pairs as they are.
    /// </summary>
    private List<Bucket> _favoriteBucketList_bl;
    private List<Bucket> _favoriteBucketList_xp;
    private bool _isTheMainPalette;
    private Bucket _rootBucket;
    private List<Bucket> m_favoriteBucketList_color;

    /// <summary>
    /// Read in AddItemToCategories to decide which special bucket receives parts without a mapping.
    /// </summary>
    private IFeatureFlags _featureFlags;
    /// <summary>
    /// Looked up under the app's data folder and in each new-parts update folder.
    /// </summary>
    public const string CategoryDefinitionFileName = "StudioCategoryDefinition.txt";
    public const string CustomPartsBucketName = "Custom Parts";
    public const string UncategorizedPartsBucketName = "Uncategorized Parts";

    /// <summary>
    /// These services are set by the Zenject Init method, not the constructor; LoadCategoryList and
    /// AddItemToCategories need them, so InitPalette has to run after injection.
    /// </summary>
    private Bucket_Factory _bucketFactory;
    private string _appFolderPath;
    private StudioPathInfoManager _studioPathInfoManager;
    private IColorLibrary _colorLibrary;
    private IFileSystemService _fileSystemService;
    private INewPartsUpdatePathList _newPartsUpdatePathList;

    /// <summary>
    /// The root is assigned first because Initialize writes all of its settings straight into
    /// RootBucket; no injected service is needed here.
    /// </summary>
    public BrickPalette(
        Bucket rootBucket,
        BrickPaletteInitializationData initializationData,
        IFeatureFlags featureFlags)
    {
        RootBucket = rootBucket;
        _featureFlags = featureFlags;
        Initialize(initializationData);
    }

    /// <summary>
    /// Replacing the root moves the onChange subscription, so only the current root raises this
    /// palette's onChanged and the old root keeps no handler pointing at it.
    /// </summary>
    public Bucket RootBucket
    {
        get { return _rootBucket; }
        set
        {
            if (_rootBucket != null)
            {
                _rootBucket.onChange -= NotifyChanged;
            }
            _rootBucket = value;
            if (_rootBucket != null)
            {
                _rootBucket.onChange += NotifyChanged;
            }
        }
    }

    /// <summary>
    /// Created lazily by AddItemToCategories for parts without a mapping when the NewPartsUpdate
    /// flag is off; null until then.
    /// </summary>
    public Bucket CustomPartsBucket { get; private set; }
    
    /// <summary>
    /// The counterpart used when the NewPartsUpdate flag is on; its Index is set to -1.
    /// </summary>
    public Bucket UncategorizedPartsBucket { get; private set; }

    /// <summary>
    /// With no bucket the lifted comparison is null &gt; 0, which is false, so a missing custom
    /// bucket means no custom parts.
    /// </summary>
    public bool HasCustomParts
    {
        get { return CustomPartsBucket?.AllBucketItemList.Count > 0; }
    }

    /// <summary>
    /// Most of the following properties forward straight to the root bucket, so the palette's
    /// flags, name and index live in RootBucket only.
    /// </summary>
    public bool IsLoaded
    {
        get { return RootBucket.IsLoaded; }
        set { RootBucket.IsLoaded = value; }
    }

    public List<BucketItem> AllBucketItemList
    {
        get { return RootBucket.AllBucketItemList; }
    }

    public int Index
    {
        get { return RootBucket.Index; }
        set { RootBucket.Index = value; }
    }

    public string Name
    {
        get { return RootBucket.BucketName; }
        set { RootBucket.BucketName = value; }
    }

    public bool IsAContestPalette
    {
        get { return RootBucket.IsAContestPalette; }
    }

    public bool IsCustomPalette
    {
        get { return RootBucket.IsCustomPalette; }
    }

    /// <summary>
    /// Stored on the palette itself, unlike the flags that forward to the root.
    /// </summary>
    public bool IsMyCollectionPalette { get; set; } = false;

    public bool IsCategory
    {
        get { return RootBucket.IsCategory; }
    }

    public bool IsASubmodelPalette
    {
        get { return RootBucket.IsASubmodelPalette; }
        set { RootBucket.IsASubmodelPalette = value; }
    }

    public bool IsUsingBrickCounting
    {
        get { return RootBucket.IsUsingBrickCounting; }
        set
        {
            RootBucket.IsUsingBrickCounting = value;
        }
    }

    public bool IsIgnoreDecorationFilter
    {
        get { return RootBucket.IsIgnoreDecorationFilter; }
        set { RootBucket.IsIgnoreDecorationFilter = value; }
    }

    public bool IsHavingColoredBricks
    {
        get { return RootBucket.IsHavingColoredBricks; }
        set { RootBucket.IsHavingColoredBricks = value; }
    }

    public bool IsUsingGroupedBrick
    {
        get { return RootBucket.IsUsingGroupedBrick; }
    }

    public Dictionary<string, HashSet<int>> AvailableColorDic => RootBucket.AvailableColorDic;

    /// <summary>
    /// LDraw file names left out when the main palette fills its categories; a null set hides
    /// nothing.
    /// </summary>
    public HashSet<string> HiddenPartFileNameSet { get; set; }

    /// <summary>
    /// Setting true assigns the three saved favourite lists from Preferences to the root bucket, so
    /// the lazy favourite getters start from the user's stored favourites; setting false leaves the
    /// root's lists untouched.
    /// </summary>
    public bool IsTheMainPalette
    {
        get { return _isTheMainPalette; }
        set
        {
            _isTheMainPalette = value;
            if (_isTheMainPalette)
            {
                RootBucket.FavoriteCategoryList_BL = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBucketIndexList_BL;
                RootBucket.FavoriteCategoryList_XP = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBucketIndexList_XP;
                RootBucket.FavoriteCategoryList_Color = Preferences.Instance.BucketLibrary_FavoriteConfig.FavoriteBucketIndexList_Color;
            }
        }
    }

    /// <summary>
    /// False while InitPalette runs and true once every category list is filled and sorted.
    /// </summary>
    public bool IsPaletteReady { get; set; } = false;

    public List<Bucket> FavoriteCategories_BL
    {
        get
        {
            // Built lazily once and then cached. ReloadPalette resets it to null. Each saved
            // (index, sub-index) pair is looked up in the BL map.
            if (_favoriteBucketList_bl == null)
            {
                List<Bucket> categories = new List<Bucket>();
                foreach (KeyValuePair<int, int> item in RootBucket.FavoriteCategoryList_BL)
                {
                    // The BL map is used whatever the current global palette mode is.
                    if(!indexToSubCategoryDicForBLMode.TryGetValue(item.Key, out var subCategoryDic))
                        continue;
                    var subCategories = subCategoryDic.Values;
                    
                    foreach (var subBucket in subCategories)
                    {
                        // The inner map is keyed by SubIndex, so a saved pair matches at most one
                        // bucket; that bucket is flagged as favourite and collected.
                        if (subBucket.SubIndex == item.Value)
                        {
                            subBucket.IsFavoriteBucket = true;
                            categories.Add(subBucket);
                        }
                    }
                }

                _favoriteBucketList_bl = categories;
            }

            return _favoriteBucketList_bl;
        }
    }

    /// <summary>
    /// Whatever this first build finds is cached until ReloadPalette clears it, so a later change
    /// of palette mode does not rebuild the list.
    /// </summary>
    public List<Bucket> FavoriteCategories_XP
    {
        get
        {
            if (_favoriteBucketList_xp == null)
            {
                List<Bucket> categories = new List<Bucket>();
                foreach (KeyValuePair<int, int> item in RootBucket.FavoriteCategoryList_XP)
                {
                    // Looked up in the current global palette mode's map.
                    var subCategories = GetSubCategories(item.Key);
                    if(subCategories == null)
                        continue;
                    
                    foreach (var subBucket in subCategories)
                    {
                        if (subBucket.SubIndex == item.Value)
                        {
                            subBucket.IsFavoriteBucket = true;
                            categories.Add(subBucket);
                        }
                    }
                }

                _favoriteBucketList_xp = categories;
            }

            return _favoriteBucketList_xp;
        }
    }

    /// <summary>
    /// Colour favourites are saved as colour codes, each looked up in the colour map; a code with
    /// no colour category yet, because no item of that colour was added, is left out of the cached
    /// list.
    /// </summary>
    public List<Bucket> FavoriteCategories_Color
    {
        get
        {
            if (m_favoriteBucketList_color == null)
            {
                List<Bucket> categories = new List<Bucket>();
                foreach (var item in RootBucket.FavoriteCategoryList_Color)
                {
                    if(colorCodeToCategoryDicForColorMode.TryGetValue(item, out Bucket category))
                    {
                        category.IsFavoriteBucket = true;
                        categories.Add(category);
                    }
                }

                m_favoriteBucketList_color = categories;
            }

            return m_favoriteBucketList_color;
        }
    }

    /// <summary>
    /// onChanged forwards root changes, onCategoryChanged follows favourite or category-order
    /// edits, and onCachedSearchResultUpdated follows every search refresh.
    /// </summary>
    public event VoidDelegate onChanged;
    public event VoidDelegate onCategoryChanged;
    public event VoidDelegate onCachedSearchResultUpdated;
    


    /// <summary>
    /// Keeps the leading words of a part description up to the first word that starts, ignoring
    /// case, with pattern, a double quote, an apostrophe, with or a hyphen; commas are dropped and
    /// each kept word gets a trailing space. For "Brick 2 x 4, Pattern Stripes" the words Brick, 2,
    /// x and "4," are kept and Pattern stops the loop, giving "Brick 2 x 4 ". A null argument
    /// throws and an empty one yields a single space.
    /// </summary>
    public static string GetAlternativeSearchKeyword(string originalFileDesc)
    {
        string alternativeKeyword = "";
        var blocks = originalFileDesc.Split(' ');
        for (int i = 0; i < blocks.Length; ++i)
        {
            if (blocks[i].ToLower().StartsWith("pattern") || blocks[i].ToLower().StartsWith("\"") ||
                blocks[i].ToLower().StartsWith("'") || blocks[i].ToLower().StartsWith("with") ||
                blocks[i].ToLower().StartsWith("-"))
            {
                break;
            }

            alternativeKeyword += blocks[i].Replace(",", "") + " ";
        }

        return alternativeKeyword;
    }

    /// <summary>
    /// Adds the bucket to the mode's cached favourite list unless the same object is already there;
    /// Shape uses the XP list, BL the BL list and any other mode the colour list. Only the main
    /// palette mirrors the change into Preferences, BL and XP by (Index, SubIndex) and colour by
    /// colour code. IsFavoriteBucket is not set here.
    /// </summary>
    public void AddToFavorite(Bucket bucket, BuildingPaletteMode mode)
    {
        if (mode == BuildingPaletteMode.Shape)
        {
            if (_favoriteBucketList_xp.Contains(bucket))
            {
                return;
            }
            _favoriteBucketList_xp.Add(bucket);

            if (IsTheMainPalette)
            {
                Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_XP(bucket.Index, bucket.SubIndex);
            }
        }
        else if (mode == BuildingPaletteMode.BL)
        {
            if (_favoriteBucketList_bl.Contains(bucket))
            {
                return;
            }
            _favoriteBucketList_bl.Add(bucket);

            if (IsTheMainPalette)
            {
                Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_BL(bucket.Index, bucket.SubIndex);
            }
        }
        else
        {
            if (m_favoriteBucketList_color.Contains(bucket))
            {
                return;
            }
            m_favoriteBucketList_color.Add(bucket);

            if (IsTheMainPalette)
            {
                Preferences.Instance.BucketLibrary_FavoriteConfig.AddToFavorite_Color(bucket.StudioColor.ColorCode);
            }
        }

        NotifyCategoryChanged();
    }

    /// <summary>
    /// Setting IsChanged marks the root as modified before listeners run, so favourite and order
    /// edits count as changes to the palette.
    /// </summary>
    public void NotifyCategoryChanged()
    {
        RootBucket.IsChanged = true;
        if (onCategoryChanged != null)
        {
            onCategoryChanged();
        }
    }

    /// <summary>
    /// Matches by BucketName rather than by reference, so every favourite with the same name is
    /// unflagged and removed. For the main palette, Preferences is updated with the passed bucket's
    /// own Index/SubIndex or colour code.
    /// </summary>
    public void RemoveFromFavorite(Bucket bucket, BuildingPaletteMode mode)
    {
        if (mode == BuildingPaletteMode.Shape)
        {
            foreach (Bucket item in _favoriteBucketList_xp)
            {
                if (item.BucketName.Equals(bucket.BucketName))
                {
                    item.IsFavoriteBucket = false;
                }
            }
            _favoriteBucketList_xp.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));

            if (IsTheMainPalette)
            {
                Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_XP(bucket.Index, bucket.SubIndex);
            }
        }
        else if (mode == BuildingPaletteMode.BL)
        {
            foreach (Bucket item in _favoriteBucketList_bl)
            {
                if (item.BucketName.Equals(bucket.BucketName))
                {
                    item.IsFavoriteBucket = false;
                }
            }
            _favoriteBucketList_bl.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));

            if (IsTheMainPalette)
            {
                Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_BL(bucket.Index, bucket.SubIndex);
            }
        }
        else
        {
            foreach (Bucket item in m_favoriteBucketList_color)
            {
                if (item.BucketName.Equals(bucket.BucketName))
                {
                    item.IsFavoriteBucket = false;
                }
            }
            m_favoriteBucketList_color.RemoveAll(item => item.BucketName.Equals(bucket.BucketName));

            if (IsTheMainPalette)
            {
                Preferences.Instance.BucketLibrary_FavoriteConfig.RemoveToFavorite_Color(bucket.StudioColor.ColorCode);
            }
        }

        NotifyCategoryChanged();
    }

    /// <summary>
    /// Returns the subcategory buckets of a category Index in the current global mode, as the
    /// dictionary's live values view in dictionary order, not sorted. Returns null in Color mode or
    /// when the index has no subcategories.
    /// </summary>
    public ICollection<Bucket> GetSubCategories(int index)
    {
        Dictionary<int, Bucket> subCategoryDic;
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.BL)
        {
            if (indexToSubCategoryDicForBLMode.TryGetValue(index, out subCategoryDic))
            {
                return subCategoryDic.Values;
            }
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape &&
                 indexToSubCategoryDicForXPMode.TryGetValue(index, out subCategoryDic))
        {
            return subCategoryDic.Values;
        }

        return null;
    }

    /// <summary>
    /// Picks the subcategory with the smallest SortingIndex among those whose cached item list is
    /// non-empty; the strict comparison keeps the first one met on a tie. For sorting indexes 5
    /// (empty), 7 and 7 it returns the first bucket with 7. Returns null in Color mode, for an
    /// unknown index, or when every subcategory is empty.
    /// </summary>
    public Bucket GetFirstNonEmptySubCategory(int index)
    {
        Dictionary<int, Dictionary<int, Bucket>> indexToSubCategoryDic = Preferences.Instance.BelleMexConfig.BuildingPaletteMode switch
        {
            BuildingPaletteMode.BL => indexToSubCategoryDicForBLMode,
            BuildingPaletteMode.Shape => indexToSubCategoryDicForXPMode,
            _ => null
        };

        Dictionary<int, Bucket> subCategoryDic = null;
        if (indexToSubCategoryDic == null || !indexToSubCategoryDic.TryGetValue(index, out subCategoryDic))
        {
            return null;
        }

        int minSortingIndex = int.MaxValue;
        Bucket firstCategory = null;
        foreach (Bucket category in subCategoryDic.Values)
        {
            if (category.SortingIndex < minSortingIndex && category.CachedBucketItemList.Count != 0)
            {
                minSortingIndex = category.SortingIndex;
                firstCategory = category;
            }
        }

        return firstCategory;
    }

    /// <summary>
    /// Copies the initialization data onto the root bucket; it runs from the constructor before
    /// injection, so it touches only the root and the palette's own flags.
    /// </summary>
    private void Initialize(BrickPaletteInitializationData initializationData)
    {
        RootBucket.BucketName = initializationData.PaletteName;
        RootBucket.IsHavingColoredBricks = initializationData.EnableBrickColors;
        RootBucket.IsUsingBrickCounting = initializationData.EnableBrickCounting;
        RootBucket.IsUsingGroupedBrick = initializationData.EnableGrouping;
        RootBucket.IsCategory = initializationData.IsCategory;
        RootBucket.IsMetaCategory = initializationData.IsMetaCategory;
        RootBucket.IsAContestPalette = initializationData.IsAContestPalette;
        RootBucket.IsCustomPalette = initializationData.IsCustomPalette;
        RootBucket.IsForCustomBricks = initializationData.IsForCustomBricks;
        RootBucket.IgnoreSorting = initializationData.ForceToIgnoreSorting;
        RootBucket.IsIgnoreDecorationFilter = initializationData.ForceToIgnoreDecorationFilter;
        RootBucket.IsLoaded = initializationData.ForceToSetLoaded;
        RootBucket.IsChanged = initializationData.ForceToSetModified;
        RootBucket.PalettePath = initializationData.PaletteFilePath;
        // Any capacity of zero or below is stored as -1.
        RootBucket.Capacity = initializationData.Capacity > 0 ? initializationData.Capacity : -1;
        // ByColor selects the colour comparer for the root's items; every other value, Default
        // included, falls back to the plain comparer.
        RootBucket.BucketItemsCompareMethod = initializationData.BrickSortingType switch
        {
            BrickPaletteInitializationData.BrickSortingT.Default => Bucket.BucketCompare,
            BrickPaletteInitializationData.BrickSortingT.ByColor => Bucket.BucketCompareForByColor,
            _ => Bucket.BucketCompare
        };
        // Goes through the IsTheMainPalette setter, so a main palette reads its saved favourites
        // from Preferences at this point.
        IsTheMainPalette = initializationData.IsTheMainPalette;
        IsMyCollectionPalette = initializationData.IsMyCollectionPalette;
    }

    /// <summary>
    /// The category file is read first because both fill paths put items into the buckets it
    /// creates. A non-main palette first loads the root from local storage if it is not loaded yet,
    /// then spreads the root's items over the categories.
    /// </summary>
    public void InitPalette()
    {
        IsPaletteReady = false;

        LoadCategoryList();
        if (IsTheMainPalette)
        {
            SetupCategoriesForMain();
        }
        else
        {
            if (!RootBucket.IsLoaded)
            {
                RootBucket.loadFromLocal(null, true);
            }

            SetupCategories();
        }

        // Setup custom order for categories
        var orderList = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_BL;
        // A saved custom order overrides the file's SortingIndex: the bucket at position i in the
        // list gets SortingIndex i, so a list of (3,2) then (1,4) gives them 0 and 1. Buckets
        // missing from the list keep their file value and sort among the reordered ones by that
        // number. Add throws if two BL categories share an (Index, SubIndex) pair.
        if (orderList.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> dic = new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (Bucket bucket in CategoriesForBLMode)
            {
                dic.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex), bucket);
            }

            for (int i = 0; i < orderList.Count; ++i)
            {
                if (dic.TryGetValue(orderList[i], out Bucket bucket))
                {
                    bucket.SortingIndex = i;
                }
            }
        }
        // Sorted whether or not a custom order exists, so with no saved order the file's sorting
        // indexes alone decide the order.
        CategoriesForBLMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);

        // Same override for XP categories, taken from their own saved order.
        orderList = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_XP;
        if (orderList.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> dic = new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (Bucket bucket in CategoriesForXPMode)
            {
                dic.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex), bucket);
            }

            for (int i = 0; i < orderList.Count; ++i)
            {
                if (dic.TryGetValue(orderList[i], out Bucket bucket))
                {
                    bucket.SortingIndex = i;
                }
            }
        }
        CategoriesForXPMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);

        // Colour categories order by colour type, then colour group index, then brightness
        // ascending; brightness is compared by its sign instead of being returned as a difference.
        CategoriesForColorMode.Sort((x, y) =>
        {
            int result = 0;

            result = x.StudioColor.ColorType - y.StudioColor.ColorType;
            if (result != 0)
            {
                return result;
            }

            result = x.StudioColor.ColorGroupIndex - y.StudioColor.ColorGroupIndex;
            if (result != 0)
            {
                return result;
            }

            var brightnessDelta = x.StudioColor.Brightness - y.StudioColor.Brightness;
            if (brightnessDelta > 0)
            {
                return 1;
            }

            if (brightnessDelta < 0)
            {
                return -1;
            }

            return 0;
        });

        IsPaletteReady = true;
    }

    /// <summary>
    /// Rereads the category file only to restore its sorting indexes on the existing BL and XP
    /// buckets, then applies the saved custom orders again and re-sorts; no buckets are created or
    /// removed and items stay where they are.
    /// </summary>
    public void ReloadCategoryForDefaultSortingIndex()
    {
        // The default file under the app's data folder is replaced by each update folder that
        // holds its own copy, so the last such folder in GetSortedNewPartsSubFolders order wins;
        // with no copy anywhere the default path stays.
        string categoryDefinitionFilePath = Path.Combine(_appFolderPath, "data", CategoryDefinitionFileName);
        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            foreach (var nuPathInfo in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
            {
                string nuPath = Path.Combine(nuPathInfo, CategoryDefinitionFileName);
                if (_fileSystemService.FileExists(nuPath))
                {
                    categoryDefinitionFilePath = nuPath;
                }
            }
        }

        // Without the file, every index stays as it is and no change event is raised.
        if (!_fileSystemService.FileExists(categoryDefinitionFilePath))
        {
            return;
        }

        var lines = _fileSystemService.ReadAllLines(categoryDefinitionFilePath);
        Dictionary<KeyValuePair<int, int>, Bucket> blIndexSubIndexToBucketDic = new Dictionary<KeyValuePair<int, int>, Bucket>();
        foreach (Bucket bucket in CategoriesForBLMode)
        {
            blIndexSubIndexToBucketDic.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex), bucket);
        }

        Dictionary<KeyValuePair<int, int>, Bucket> xpIndexSubIndexToBucketDic = new Dictionary<KeyValuePair<int, int>, Bucket>();
        foreach (Bucket bucket in CategoriesForXPMode)
        {
            xpIndexSubIndexToBucketDic.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex), bucket);
        }

        // Row 0 is a header. Each row needs at least eleven tab-separated columns; column 10 holds
        // the BL sort index and column 9 the XP one, and int.Parse throws on any non-numeric
        // index.
        for (int i = 1; i < lines.Length; ++i)
        {
            var nameBLTxt = lines[i].Split('\t')[0].Trim();
            var descriptionBLTxt = lines[i].Split('\t')[1].Trim();
            var blIndex = lines[i].Split('\t')[2].Trim();
            var extraNameBLTxt = lines[i].Split('\t')[3].Trim();
            var blIndexTxt = lines[i].Split('\t')[4].Trim();
            var blSubIndexTxt = lines[i].Split('\t')[5].Trim();
            var bindTxt = lines[i].Split('\t')[6].Trim();
            var xpIndexTxt = lines[i].Split('\t')[7].Trim();
            var xpSubIndexTxt = lines[i].Split('\t')[8].Trim();
            var sortIndexBLTxt = lines[i].Split('\t')[10].Trim();
            var sortIndexXPTxt = lines[i].Split('\t')[9].Trim();

            // A BL row needs both an index and a sort index; its (Index, SubIndex) pair finds the
            // bucket LoadCategoryList built from the same row.
            if (!string.IsNullOrEmpty(blIndexTxt) && !string.IsNullOrEmpty(sortIndexBLTxt))
            {
                Bucket category = null;
                if (blIndexSubIndexToBucketDic.TryGetValue(new KeyValuePair<int, int>(int.Parse(blIndexTxt), int.Parse(blSubIndexTxt)), out category))
                {
                    category.SortingIndex = int.Parse(sortIndexBLTxt);
                }
            }

            if (!string.IsNullOrEmpty(xpIndexTxt))
            {
                int xpSubIndex = 0;
                // An empty XP sub-index is read as -1, the same default LoadCategoryList used, so
                // an XP index of 7 with no sub-index looks up the key (7, -1).
                if (string.IsNullOrEmpty(xpSubIndexTxt))
                {
                    xpSubIndexTxt = "-1";
                }

                xpSubIndex = int.Parse(xpSubIndexTxt);
                Bucket category = null;
                if (!string.IsNullOrEmpty(sortIndexXPTxt) && xpIndexSubIndexToBucketDic.TryGetValue(new KeyValuePair<int, int>(int.Parse(xpIndexTxt), xpSubIndex), out category))
                {
                    category.SortingIndex = int.Parse(sortIndexXPTxt);
                }
            }
        }

        // Setup custom order for categories
        var orderList = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_BL;
        // Saved custom orders again override the indexes just restored from the file.
        if (orderList.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> dic = new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (Bucket bucket in CategoriesForBLMode)
            {
                dic.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex), bucket);
            }

            for (int i = 0; i < orderList.Count; ++i)
            {
                if (dic.TryGetValue(orderList[i], out Bucket bucket))
                {
                    bucket.SortingIndex = i;
                }
            }
        }
        CategoriesForBLMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);


        orderList = Preferences.Instance.BucketLibrary_CustomOrderConfig.CustomOrderBuckets_XP;
        if (orderList.Count != 0)
        {
            Dictionary<KeyValuePair<int, int>, Bucket> dic = new Dictionary<KeyValuePair<int, int>, Bucket>();
            foreach (Bucket bucket in CategoriesForXPMode)
            {
                dic.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex), bucket);
            }

            for (int i = 0; i < orderList.Count; ++i)
            {
                if (dic.TryGetValue(orderList[i], out Bucket bucket))
                {
                    bucket.SortingIndex = i;
                }
            }
        }
        CategoriesForXPMode.Sort((x, y) => x.SortingIndex - y.SortingIndex);

        // Marks the root modified and tells listeners the category order changed.
        NotifyCategoryChanged();
    }

    /// <summary>
    /// Fills the main palette's BL and XP categories straight from PartInfoService's category index
    /// maps instead of from root items. Meta categories get no items. Caches are not updated per
    /// item; PostSetupCategories does it once at the end.
    /// </summary>
    private void SetupCategoriesForMain()
    {
        foreach (Bucket category in CategoriesForBLMode)
        {
            if (category.IsMetaCategory)
            {
                continue;
            }

            string key = PartInfoService.Instance.GenerateKeyForCategoryItem(category.Index, category.SubIndex);
            List<PartInfo> partInfos;
            if (category.SubIndex != 0 && PartInfoService.Instance.blCategoryIndexToPartInfo.TryGetValue(key, out partInfos))
            {
                const bool updateCache = false;
                foreach (PartInfo partInfo in partInfos)
                {
                    // A part is added only under its primary mapping: the PartInfo must be the
                    // same object GetFirstMappingInfoFromLDraw returns for its LDraw number, and
                    // it needs a BL item number. This keeps an LDraw part that has several mapping
                    // entries from being added once per entry.
                    if (!ReferenceEquals(
                            PartInfoService.Instance.GetFirstMappingInfoFromLDraw(partInfo.LDrawItemNo),
                            partInfo) || string.IsNullOrEmpty(partInfo.BLItemNo))
                    {
                        continue;
                    }
 
                    // Parts whose LDraw file name is in HiddenPartFileNameSet are skipped; a null
                    // set hides nothing.
                    if (HiddenPartFileNameSet?.Contains(partInfo.LDrawItemNo) == true)
                    {
                        continue;
                    }
 
                    // Each category gets its own BucketItem built from the part info, with the BL
                    // number as model name and the LDraw number as file name.
                    BucketItem newItem = new BucketItem();
                    newItem.ModelName = partInfo.BLItemNo;
                    newItem.Description = partInfo.Description;
                    newItem.ModelFileName = partInfo.LDrawItemNo;
                    category.AddItem(newItem, updateCache, updateParent: true);
                }
            }

            // Runs for every non-meta category, including those that received no parts.
            category.loadFromCode(true);
            category.IsCategory = true;
        }

        // Same fill for XP categories from the XP index map; one PartInfo can feed a BL and an XP
        // category, each with a separate BucketItem.
        foreach (Bucket category in CategoriesForXPMode)
        {
            if (category.IsMetaCategory)
            {
                continue;
            }

            string key = PartInfoService.Instance.GenerateKeyForCategoryItem(category.Index, category.SubIndex);
            List<PartInfo> partInfos;
            if (category.SubIndex != 0 &&
                PartInfoService.Instance.xpCategoryIndexToPartInfo.TryGetValue(key, out partInfos))
            {
                const bool updateCache = false;
                foreach (PartInfo partInfo in partInfos)
                {
                    if (!ReferenceEquals(
                            PartInfoService.Instance.GetFirstMappingInfoFromLDraw(partInfo.LDrawItemNo),
                            partInfo) || string.IsNullOrEmpty(partInfo.BLItemNo))
                    {
                        continue;
                    }

                    if (HiddenPartFileNameSet?.Contains(partInfo.LDrawItemNo) == true)
                    {
                        continue;
                    }

                    BucketItem newItem = new BucketItem();
                    newItem.ModelName = partInfo.BLItemNo;
                    newItem.Description = partInfo.Description;
                    newItem.ModelFileName = partInfo.LDrawItemNo;
                    category.AddItem(newItem, updateCache, updateParent: true);
                }
            }

            category.loadFromCode(true);
            category.IsCategory = true;
        }

        PostSetupCategories();
    }

    /// <summary>
    /// Places one item into every category its part maps to: the BL and the XP subcategory from the
    /// part's first LDraw mapping, plus a colour category for its colour code. The same BucketItem
    /// object is shared by these buckets. A part with no mapping goes to a special bucket instead.
    /// </summary>
    public void AddItemToCategories(BucketItem item, bool updateCache = true)
    {
        Bucket category = null;
        Dictionary<int, Bucket> subCategoryDic = null;
        PartInfo partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
        if (partInfo != null)
        {
            if (indexToSubCategoryDicForBLMode.TryGetValue(partInfo.BLCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.BLCategorySubIndex, out category))
            {
                const bool updateParent = true;
                // Skipped if the category already holds this item, so adding it again does not
                // list it twice.
                if (!category.AllBucketItemList.Contains(item))
                {
                    category.AddItem(item, updateCache, updateParent);
                }
            }

            if (indexToSubCategoryDicForXPMode.TryGetValue(partInfo.XPCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.XPCategorySubIndex, out category))
            {
                const bool updateParent = true;
                if (!category.AllBucketItemList.Contains(item))
                {
                    category.AddItem(item, updateCache, updateParent);
                }
            }

            // Colour code 16 is the LDraw code for inheriting the parent's colour, so such items
            // get no colour category.
            if (item.ColorCode != 16)
            {
                var studioColor = _colorLibrary.GetStudioColorForLDrawCode(item.ColorCode);
                // A colour seen for the first time gets a new category named after it, using the
                // by-colour comparer. It is registered in the colour map, the colour list and
                // _loadedBuckets, so caching and searches cover it.
                if (!colorCodeToCategoryDicForColorMode.TryGetValue(item.ColorCode, out category))
                {
                    category = _bucketFactory.Create();
                    category.BucketName = studioColor.ColorName;
                    category.IsHavingColoredBricks = IsHavingColoredBricks;
                    category.IsUsingBrickCounting = IsUsingBrickCounting;
                    category.IsCategory = true;

                    category.BucketItemsCompareMethod = Bucket.BucketCompareForByColor;
                    category.loadFromCode(true);

                    colorCodeToCategoryDicForColorMode.Add(item.ColorCode, category);
                    category.StudioColor = studioColor;
                    CategoriesForColorMode.Add(category);
                    _loadedBuckets.Add(category);
                }

                if (!category.AllBucketItemList.Contains(item))
                {
                    // Colour categories are added with updateParent false, unlike the BL and XP
                    // ones.
                    category.AddItem(item, updateCache, updateParent: false);
                }
            }
        }
        else
        {
            // Unmapped parts go to the uncategorized bucket when the NewPartsUpdate flag is on and
            // to the custom-parts bucket otherwise; whichever is used is created on first need,
            // and no Contains check is made before adding.
            if (_featureFlags.GetFlag(OptionalFeature.NewPartsUpdate))
            {
                if (UncategorizedPartsBucket == null)
                {
                    CreateUncategorizedPartsBucket();
                }
                
                const bool updateParent = true;
                UncategorizedPartsBucket.AddItem(item, updateCache, updateParent);
            }
            else
            {
                if (CustomPartsBucket == null)
                {
                    CreateCustomPartsBucket();
                }

                const bool updateParent = true;
                CustomPartsBucket.AddItem(item, updateCache, updateParent);
            }
        }
    }
    
    /// <summary>
    /// Special buckets copy the colour, counting and grouping settings from the root when they are
    /// created. They ignore the decoration filter and start loaded and unmodified, and later root
    /// changes are not copied over.
    /// </summary>
    private void CreateCustomPartsBucket()
    {
        CustomPartsBucket = _bucketFactory.Create();
        CustomPartsBucket.BucketName = CustomPartsBucketName;
        CustomPartsBucket.IsHavingColoredBricks = _rootBucket.IsHavingColoredBricks;
        CustomPartsBucket.IsUsingBrickCounting = _rootBucket.IsUsingBrickCounting;
        CustomPartsBucket.IsUsingGroupedBrick = _rootBucket.IsUsingGroupedBrick;
        CustomPartsBucket.IsIgnoreDecorationFilter = true;

        CustomPartsBucket.IsLoaded = true;
        CustomPartsBucket.IsChanged = false;
    }
    
    /// <summary>
    /// Same setup as the custom-parts bucket except that Index is set to -1.
    /// </summary>
    private void CreateUncategorizedPartsBucket()
    {
        UncategorizedPartsBucket = _bucketFactory.Create();
        UncategorizedPartsBucket.Index = -1;
        UncategorizedPartsBucket.BucketName = UncategorizedPartsBucketName;
        UncategorizedPartsBucket.IsHavingColoredBricks = _rootBucket.IsHavingColoredBricks;
        UncategorizedPartsBucket.IsUsingBrickCounting = _rootBucket.IsUsingBrickCounting;
        UncategorizedPartsBucket.IsUsingGroupedBrick = _rootBucket.IsUsingGroupedBrick;
        UncategorizedPartsBucket.IsIgnoreDecorationFilter = true;

        UncategorizedPartsBucket.IsLoaded = true;
        UncategorizedPartsBucket.IsChanged = false;
    }

    /// <summary>
    /// Looks the mapping up again from the item's LDraw file name and removes the item from its BL,
    /// XP and colour categories without raising events. An emptied colour category is kept, not
    /// deleted.
    /// </summary>
    public void RemoveItemFromCategories(BucketItem item)
    {
        Bucket category = null;
        Dictionary<int, Bucket> subCategoryDic = null;
        PartInfo partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(item.ModelFileName);
        if (partInfo != null)
        {
            const bool notifyEvent = false;
            if (indexToSubCategoryDicForBLMode.TryGetValue(partInfo.BLCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.BLCategorySubIndex, out category))
            {
                category.RemoveItem(item, notifyEvent);
            }

            if (indexToSubCategoryDicForXPMode.TryGetValue(partInfo.XPCategoryIndex, out subCategoryDic) &&
                subCategoryDic.TryGetValue(partInfo.XPCategorySubIndex, out category))
            {
                category.RemoveItem(item, notifyEvent);
            }

            if (item.ColorCode != 16 && colorCodeToCategoryDicForColorMode.TryGetValue(item.ColorCode, out category))
            {
                category.RemoveItem(item, notifyEvent);
            }
        }
        else
        {
            const bool notifyEvent = false;
            // Unmapped items are removed from the custom-parts bucket and the uncategorized bucket.
            CustomPartsBucket?.RemoveItem(item, notifyEvent);
            UncategorizedPartsBucket?.RemoveItem(item, notifyEvent);
        }
    }

    /// <summary>
    /// For a non-main palette the categories are built from the root bucket's own items, with
    /// caching deferred to PostSetupCategories.
    /// </summary>
    private void SetupCategories()
    {
        const bool updateCached = false;
        foreach (BucketItem item in RootBucket.AllBucketItemList)
        {
            AddItemToCategories(item, updateCached);
        }

        PostSetupCategories();
    }

    /// <summary>
    /// One cache update per bucket after bulk filling, covering every category bucket and both
    /// special buckets.
    /// </summary>
    private void PostSetupCategories()
    {
        foreach (Bucket bucket in _loadedBuckets)
        {
            bucket.UpdateCache();
        }
        CustomPartsBucket?.UpdateCache();
        UncategorizedPartsBucket?.UpdateCache();
    }

    /// <summary>
    /// Disposes all category buckets and clears the maps, mode lists and lazy favourite caches,
    /// then runs InitPalette again. The custom and uncategorized buckets are emptied but kept, so
    /// they are reused for unmapped parts. The last search runs again with force because the
    /// buckets holding its results were replaced.
    /// </summary>
    public void ReloadPalette()
    {
        if (_loadedBuckets != null)
        {
            foreach (var bucket in _loadedBuckets)
            {
                bucket.Dispose();
            }
        }

        _favoriteBucketList_bl = null;
        m_favoriteBucketList_color = null;
        _favoriteBucketList_xp = null;
        indexToSubCategoryDicForBLMode.Clear();
        indexToSubCategoryDicForXPMode.Clear();
        colorCodeToCategoryDicForColorMode.Clear();
        CustomPartsBucket?.Clear(true);
        UncategorizedPartsBucket?.Clear(true);
        _loadedBuckets?.Clear();
        CategoriesForBLMode.Clear();
        CategoriesForXPMode.Clear();
        CategoriesForColorMode.Clear();
        
        InitPalette();
        updateCachedSearchResult(LastSearchKeyword, forceToResearch: true);
        NotifyCategoryChanged();
    }

    /// <summary>
    /// Creates a BL bucket, an XP bucket or both for each row of the category definition file,
    /// depending on which index columns are filled. Row 0 is skipped as a header, and each row must
    /// have at least eleven tab-separated columns and numeric indexes, or the column access or
    /// int.Parse throws.
    /// </summary>
    private void LoadCategoryList()
    {
        string categoryDefinitionFilePath = Path.Combine(_appFolderPath ,"data",CategoryDefinitionFileName);
        if (_newPartsUpdatePathList.HasUpdatesDirectory)
        {
            foreach (var nuPathInfo in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
            {
                string nuPath = Path.Combine(nuPathInfo, CategoryDefinitionFileName);
                if (_fileSystemService.FileExists(nuPath))
                {
                    categoryDefinitionFilePath = nuPath;
                }
            }
        }

        // With no file found, every category list and map stays empty.
        if (!_fileSystemService.FileExists(categoryDefinitionFilePath))
        {
            return;
        }

        var lines = _fileSystemService.ReadAllLines(categoryDefinitionFilePath);
        for (int i = 1; i < lines.Length; ++i)
        {
            var nameBLTxt = lines[i].Split('\t')[0].Trim();
            var descriptionBLTxt = lines[i].Split('\t')[1].Trim();
            var nameXPTxt = lines[i].Split('\t')[2].Trim();
            var extraNameBLTxt = lines[i].Split('\t')[3].Trim();
            var blIndexTxt = lines[i].Split('\t')[4].Trim();
            var blSubIndexTxt = lines[i].Split('\t')[5].Trim();
            var bindTxt = lines[i].Split('\t')[6].Trim();
            var xpIndexTxt = lines[i].Split('\t')[7].Trim();
            var xpSubIndexTxt = lines[i].Split('\t')[8].Trim();
            var sortIndexBLTxt = lines[i].Split('\t')[10].Trim();
            var sortIndexXPTxt = lines[i].Split('\t')[9].Trim();
            if (!string.IsNullOrEmpty(blIndexTxt))
            {
                Bucket bucket = _bucketFactory.Create();
                bucket.IsCategory = true;
                bucket.BucketName = nameBLTxt;
                bucket.Index = int.Parse(blIndexTxt);
                bucket.SubIndex = int.Parse(blSubIndexTxt);
                // Without a sort index the bucket keeps whatever SortingIndex the factory gave it.
                if (!string.IsNullOrEmpty(sortIndexBLTxt))
                {
                    bucket.SortingIndex = int.Parse(sortIndexBLTxt);
                }

                bucket.loadFromCode(true);
                bucket.IsCategory = true;
                bucket.IsHavingColoredBricks = RootBucket.IsHavingColoredBricks;
                bucket.IsUsingBrickCounting = RootBucket.IsUsingBrickCounting;
                // Only buckets that loadFromCode left marked loaded are listed and cached, but
                // every BL bucket with a non-zero SubIndex still enters the subcategory map.
                if (bucket.IsLoaded)
                {
                    _loadedBuckets.Add(bucket);
                    CategoriesForBLMode.Add(bucket);
                }

                // SubIndex 0 marks the top-level meta category of an Index; meta buckets stay out
                // of the map and get no items in the main palette.
                if (bucket.SubIndex == 0)
                {
                    bucket.IsMetaCategory = true;
                }

                if (bucket.SubIndex != 0)
                {
                    Dictionary<int, Bucket> subCategoryDic = null;
                    if (!indexToSubCategoryDicForBLMode.TryGetValue(bucket.Index, out subCategoryDic))
                    {
                        subCategoryDic = new Dictionary<int, Bucket>();
                        indexToSubCategoryDicForBLMode.Add(bucket.Index, subCategoryDic);
                    }

                    // A repeated BL (Index, SubIndex) makes Add throw, whereas a repeated XP pair
                    // is skipped.
                    subCategoryDic.Add(bucket.SubIndex, bucket);
                }
            }

            if (!string.IsNullOrEmpty(xpIndexTxt))
            {
                Bucket bucket = _bucketFactory.Create();
                bucket.IsCategory = true;
                // The XP name comes from the extra-name column when it is filled, else from column
                // 2.
                if (string.IsNullOrEmpty(extraNameBLTxt))
                {
                    bucket.BucketName = nameXPTxt;
                }
                else
                {
                    bucket.BucketName = extraNameBLTxt;
                }

                bucket.Index = int.Parse(xpIndexTxt);
                // An empty XP sub-index becomes -1, so such rows become subcategories under key -1
                // rather than meta categories.
                if (string.IsNullOrEmpty(xpSubIndexTxt))
                {
                    xpSubIndexTxt = "-1";
                }

                bucket.SubIndex = int.Parse(xpSubIndexTxt);
                if (!string.IsNullOrEmpty(sortIndexXPTxt))
                {
                    bucket.SortingIndex = int.Parse(sortIndexXPTxt);
                }

                bucket.loadFromCode(true);
                bucket.IsCategory = true;
                bucket.IsHavingColoredBricks = RootBucket.IsHavingColoredBricks;
                bucket.IsUsingBrickCounting = RootBucket.IsUsingBrickCounting;

                if (bucket.SubIndex == 0)
                {
                    bucket.IsMetaCategory = true;
                }

                // For a repeated XP (Index, SubIndex) the first bucket is kept; the repeat is
                // neither listed nor cached, though it was already created and loaded.
                var duplicated = false;
                if (bucket.SubIndex != 0)
                {
                    Dictionary<int, Bucket> subCategoryDic = null;
                    if (!indexToSubCategoryDicForXPMode.TryGetValue(bucket.Index, out subCategoryDic))
                    {
                        subCategoryDic = new Dictionary<int, Bucket>();
                        indexToSubCategoryDicForXPMode.Add(bucket.Index, subCategoryDic);
                    }

                    if (!subCategoryDic.ContainsKey(bucket.SubIndex))
                    {
                        subCategoryDic.Add(bucket.SubIndex, bucket);
                    }
                    else
                    {
                        duplicated = true;
                    }
                }

                if (bucket.IsLoaded && !duplicated)
                {
                    _loadedBuckets.Add(bucket);
                    CategoriesForXPMode.Add(bucket);

                    // Only listed XP categories take the palette's grouping setting.
                    bucket.IsUsingGroupedBrick = IsUsingGroupedBrick;
                }
            }
        }
    }



    /// <summary>
    /// Refilters every bucket's item list for the text by calling getBucketItemList on each
    /// category bucket, the root and both special buckets. The same keyword twice in a row is
    /// skipped unless forced; ReloadPalette and UpdateCache force it because bucket contents
    /// changed while the text did not.
    /// </summary>
    public void updateCachedSearchResult(string text, bool forceToResearch = false)
    {
        if (!forceToResearch && LastSearchKeyword == text)
        {
            return;
        }
        LastSearchKeyword = text;
        foreach (Bucket bucket in Buckets)
        {
            bucket.getBucketItemList(text);
        }
        RootBucket.getBucketItemList(text);
        CustomPartsBucket?.getBucketItemList(text);
        UncategorizedPartsBucket?.getBucketItemList(text);
        
        if (onCachedSearchResultUpdated != null)
        {
            onCachedSearchResultUpdated();
        }
    }

    /// <summary>
    /// Handler hooked to the root's onChange by the RootBucket setter.
    /// </summary>
    public void NotifyChanged()
    {
        onChanged?.Invoke();
    }

    /// <summary>
    /// Categories are updated before the root, and both receive the same item object.
    /// </summary>
    public void AddItem(BucketItem item, bool updateCached = true, bool updateParent = true)
    {
        AddItemToCategories(item, updateCached);
        RootBucket.AddItem(item, updateCached, updateParent);
    }

    /// <summary>
    /// Caches are always updated on this path.
    /// </summary>
    public void AddItemToFirst(BucketItem item)
    {
        const bool updateCached = true;
        AddItemToCategories(item, updateCached);
        RootBucket.AddItemToFirst(item);
    }

    /// <summary>
    /// With brick counting on, an item whose qty is above 1 only loses one unit and stays in every
    /// bucket, so qty 3 becomes 2. Otherwise, or when reduceCount is false, the item leaves its
    /// categories first and then the root.
    /// </summary>
    public void RemoveItem(BucketItem item, bool notifyEvent = true, bool reduceCount = true)
    {
        if (IsUsingBrickCounting && item.qty > 1 && reduceCount)
        {
            item.qty -= 1;
        }
        else
        {
            RemoveItemFromCategories(item);
            RootBucket.RemoveItem(item, notifyEvent);
        }
    }

    /// <summary>
    /// Before serializing, each favourite list that has been built is written back into the root
    /// bucket's saved lists, BL and XP as (Index, SubIndex) pairs and colour as LDraw colour codes;
    /// lists never built leave the loaded values untouched.
    /// </summary>
    public string WriteToString()
    {
        if (_favoriteBucketList_xp != null)
        {
            RootBucket.FavoriteCategoryList_XP.Clear();
            foreach (Bucket bucket in _favoriteBucketList_xp)
            {
                RootBucket.FavoriteCategoryList_XP.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex));
            }
        }
        if (_favoriteBucketList_bl != null)
        {
            RootBucket.FavoriteCategoryList_BL.Clear();
            foreach (Bucket bucket in _favoriteBucketList_bl)
            {
                RootBucket.FavoriteCategoryList_BL.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex));
            }
        }
        
        if (m_favoriteBucketList_color != null)
        {
            RootBucket.FavoriteCategoryList_Color.Clear();
            foreach (Bucket bucket in m_favoriteBucketList_color)
            {
                RootBucket.FavoriteCategoryList_Color.Add(bucket.StudioColor.LDrawColorCode);
            }
        }

        return RootBucket.WriteToString();
    }

    /// <summary>
    /// Rebuilds caches on the root, every category bucket and the custom-parts bucket, then forces
    /// the last search to run again on the new contents.
    /// </summary>
    public void UpdateCache()
    {
        RootBucket.UpdateCache();
        foreach (Bucket bucket in Buckets)
        {
            bucket.UpdateCache();
        }
        CustomPartsBucket?.UpdateCache();
        updateCachedSearchResult(LastSearchKeyword, forceToResearch: true);
    }

    public void UpdatePinInfo(BucketItem item)
    {
        RootBucket.UpdatePinInfo(item);
    }

    public bool Contains(LDrawPart part)
    {
        return RootBucket.Contains(part);
    }

    /// <summary>
    /// Empties the root and special buckets with the caller's notify flag, while category buckets
    /// are always cleared with true. The category buckets themselves stay in their maps and mode
    /// lists.
    /// </summary>
    public void Clear(bool notify = true)
    {
        RootBucket.Clear(notify);
        CustomPartsBucket?.Clear(notify);
        UncategorizedPartsBucket?.Clear(notify);
        foreach (Bucket bucket in _loadedBuckets)
        {
            bucket.Clear(true);
        }
    }

    /// <summary>
    /// Zenject method injection supplies these services after construction; InitPalette,
    /// ReloadCategoryForDefaultSortingIndex and AddItemToCategories read them, so they must be
    /// called only after this.
    /// </summary>
    [Inject]
    public void Init(
        Bucket_Factory bucketFactory,
        StudioPath.AppDirectory appDirectoryPath,
        StudioPathInfoManager studioPathInfoManager,
        IColorLibrary colorLibrary,
        IFileSystemService fileSystemService,
        INewPartsUpdatePathList newPartsUpdatePathList)
    {
        _bucketFactory = bucketFactory;
        _appFolderPath = appDirectoryPath.Path;
        _studioPathInfoManager = studioPathInfoManager;
        _colorLibrary = colorLibrary;
        _fileSystemService = fileSystemService;
        _newPartsUpdatePathList = newPartsUpdatePathList;
    }
}
