/*
 * Holds one palette of brick entries and serves filtered, searched, grouped and sorted views of
 * it, and reads and writes it in a line-based text format. AllBucketItemList is the master list.
 * The decoration and color-availability filters, the default list, the grouping map, the color map
 * and the search cache are all derived from it on first read and reset to null when it changes.
 * Mutators reset those caches and raise onChange; the constructor subscribes OnChanged first, so
 * each onChange clears the search cache and reruns the last keyword search. Building palette color
 * changes and filter preference changes reach the same reset path, and Dispose removes those
 * subscriptions.
 */
using System.Collections.Generic;
using System;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using UnityEngine;
using System.Linq;
using System.Text.RegularExpressions;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Zenject;
using Studio.Application.Signals;
using Studio.Application.Configuration.Path;
using Script.Services;

public class Bucket : IDisposable
{
    /// <summary>
    /// The constructor adds OnChanged as the first handler, and multicast delegates run handlers in
    /// subscription order, so later subscribers already see the recomputed cachedBucketItemList
    /// when they run.
    /// </summary>
    public event Action onChange;
    /// <summary>
    /// Static, so this single lock is shared by every Bucket instance. It guards the brick-counting
    /// pass in CachedBucketItemList and the refill of cachedBucketItemList during keyword searches.
    /// </summary>
    private static readonly object syncRoot = new object();
    /// <summary>
    /// Holds the result of the latest getBucketItemList call. It can be the same instance as
    /// DefaultBucketItemList, the shared compatible/id list, or a list stored in
    /// cachedSearchResultMap, so editing it in place also changes those.
    /// </summary>
    private List<BucketItem> cachedBucketItemList = new List<BucketItem>();
    /// <summary>
    /// Master list in display order, and the source of every derived view. Pinned entries sit at
    /// the front, and NonPinStartIndex points just past them.
    /// </summary>
    public List<BucketItem> AllBucketItemList { get; } = new List<BucketItem>();

    /// <summary>
    /// A favorite line is this prefix plus one of the four kinds below. The trailing space in each
    /// kind separates it from the ';'-separated values, and loadFromLocal splits from that first
    /// space.
    /// </summary>
    private const string FAVORITE_PREFIX = "Favorite_";
    private const string FAVORITE_SHAPE = "Favorite_Shape ";
    private const string FAVORITE_XP = "Favorite_XP ";
    private const string FAVORITE_BL = "Favorite_BL ";
    private const string FAVORITE_COLOR = "Favorite_Color ";

    public const string PALETTE_FLAG_FINISHED_CONTEST = "#";
    /// <summary>
    /// The first header character is one of the two PALETTE_FLAG0 values. The second is one of the
    /// PALETTE_FLAG1 values or a space, and the bucket name starts at the third character.
    /// </summary>
    public const string PALETTE_FLAG0_NON_COLORED = "-";
    public const string PALETTE_FLAG0_COLORED = "~";
    public const string PALETTE_FLAG1_GROUPED = "+";
    /// <summary>
    /// Same character as PALETTE_FLAG0_NON_COLORED; only its position in the header tells them
    /// apart, so a header starting "--" is a non-colored submodel palette.
    /// </summary>
    public const string PALETTE_FLAG1_SUBMODEL = "-";
    public const string PALETTE_FLAG1_COUNTING = "*";

    /// <summary>
    /// Only a positive value limits the list. At -1 or 0, AddItem and AddItemToFirst never trim.
    /// </summary>
    public int Capacity = -1;

    /// <summary>
    /// Each of the four favorite lists is created empty on first read, so loadFromLocal and
    /// WriteToString can use them directly. A null assigned through a setter is replaced by a new
    /// empty list on the next get.
    /// </summary>
    public List<int> FavoriteCategoryList_Shape
    {
        get
        {
            if (m_favoriteCategoryList_Shape == null)
            {
                m_favoriteCategoryList_Shape = new List<int>();
            }

            return m_favoriteCategoryList_Shape;
        }
        set
        {
            m_favoriteCategoryList_Shape = value;
        }
    }

    public List<KeyValuePair<int, int>> FavoriteCategoryList_BL
    {
        get
        {
            if (m_favoriteCategoryList_BL == null)
            {
                m_favoriteCategoryList_BL = new List<KeyValuePair<int, int>>();
            }

            return m_favoriteCategoryList_BL;
        }
        set
        {
            m_favoriteCategoryList_BL = value;
        }
    }

    public List<KeyValuePair<int, int>> FavoriteCategoryList_XP
    {
        get
        {
            if (m_favoriteCategoryList_XP == null)
            {
                m_favoriteCategoryList_XP = new List<KeyValuePair<int, int>>();
            }

            return m_favoriteCategoryList_XP;
        }
        set
        {
            m_favoriteCategoryList_XP = value;
        }
    }

    public List<int> FavoriteCategoryList_Color
    {
        get
        {
            if (m_favoriteCategoryList_Color == null)
            {
                m_favoriteCategoryList_Color = new List<int>();
            }

            return m_favoriteCategoryList_Color;
        }
        set
        {
            m_favoriteCategoryList_Color = value;
        }
    }

    /// <summary>
    /// Maps each ModelFileName in AllBucketItemList to the set of color codes it appears with,
    /// built on first read. UpdateCache drops it so the next read rebuilds it. Example: entries
    /// (a.dat, 4) and (a.dat, 1) give "a.dat" → {4, 1}.
    /// </summary>
    public Dictionary<string, HashSet<int>> AvailableColorDic
    {
        get
        {
            if (m_AvailableColorDic == null)
            {
                buildAvailableColorDic();
            }

            return m_AvailableColorDic;
        }
    }

    /// <summary>
    /// Read only when DefaultBucketItemList is rebuilt, so a change takes effect once
    /// m_defaultItemList has been reset.
    /// </summary>
    public bool IsIgnoreDecorationFilter { get; set; } = false;
    /// <summary>
    /// Checked only by loadFromLocal, which skips its final sort when this is true.
    /// </summary>
    public bool IgnoreSorting { get; set; } = false;

    /// <summary>
    /// Chooses one of four list instances by the first matching rule and caches that choice until
    /// m_defaultItemList is reset by a mutator, OnChanged or a palette color change. The result is
    /// the same instance as the chosen list, not a copy, so in-place edits to that list, as
    /// RemoveItem makes, show up here without a rebuild.
    /// </summary>
    public List<BucketItem> DefaultBucketItemList
    {
        get
        {
            if (m_defaultItemList == null)
            {
                if (IsIgnoreDecorationFilter == true)
                {
                    m_defaultItemList = AllBucketItemList;
                }
                else if (IsASubmodelPalette == true)
                {
                    m_defaultItemList = AllBucketItemList;
                }
                else if (_preferences.BelleMexConfig.IsHideDecoratedInBuildingPalette == true &&
                    _preferences.BelleMexConfig.IsHideUnavailableColorInBuildingPalette == true &&
                    IsForCustomBricks == false &&
                    IsHavingColoredBricks == false)
                {
                    m_defaultItemList = AllBucketItemListWODecoratedNUnAvailable;
                }
                else if (_preferences.BelleMexConfig.IsHideDecoratedInBuildingPalette == true)
                {
                    m_defaultItemList = AllBucketItemListWODecorated;
                }
                else if (_preferences.BelleMexConfig.IsHideUnavailableColorInBuildingPalette == true &&
                    IsHavingColoredBricks == false &&
                    IsForCustomBricks == false)
                {
                    m_defaultItemList = AllBucketItemListWOUnAvailable;
                }
                else
                {
                    m_defaultItemList = AllBucketItemList;
                }
            }

            return m_defaultItemList;
        }
    }

    /// <summary>
    /// Keeps entries whose part mapping is missing or not decorated. Entries with no mapping stay
    /// here, whereas the combined filter below requires a mapping.
    /// </summary>
    private List<BucketItem> AllBucketItemListWODecorated
    {
        get
        {
            if (m_allBucketItemListWODecorated == null)
            {
                m_allBucketItemListWODecorated = new List<BucketItem>();
                foreach (BucketItem bucketItem in AllBucketItemList)
                {
                    PartInfo partInfo = _partInfoService.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
                    if (partInfo == null || (partInfo.IsDecorated == false))
                    {
                        m_allBucketItemListWODecorated.Add(bucketItem);
                    }
                }
            }

            return m_allBucketItemListWODecorated;
        }
    }

    /// <summary>
    /// Keeps entries that fit the current building palette color. An entry with ColorCode 16 stays
    /// when its brick meta info lists the palette color's BL color id among its available colors.
    /// Any other entry stays only when its code equals the palette's LDraw code. Example: with
    /// palette LDraw code 4, an entry coded 4 stays and one coded 1 is dropped. Because the result
    /// depends on the current color, OnCurrentColorChanged nulls it.
    /// </summary>
    private List<BucketItem> AllBucketItemListWOUnAvailable
    {
        get
        {
            if (m_allBucketItemListWOUnAvailable == null)
            {
                m_allBucketItemListWOUnAvailable = new List<BucketItem>();
                foreach (BucketItem bucketItem in AllBucketItemList)
                {
                    if (bucketItem.ColorCode == 16)
                    {
                        if (_brickMetaInfoManager.GetMetaInfo(bucketItem.ModelName) != null &&
                            _brickMetaInfoManager.GetMetaInfo(bucketItem.ModelName).AvailableColors != null)
                        {
                            foreach (var blColor in _brickMetaInfoManager.GetMetaInfo(bucketItem.ModelName).AvailableColors)
                            {
                                if (blColor.ColorId == _buildingPaletteService.BuildingPaletteColor.Value.BLColorID)
                                {
                                    m_allBucketItemListWOUnAvailable.Add(bucketItem);
                                    break;
                                }
                            }
                        }
                    }
                    else if (bucketItem.ColorCode == _buildingPaletteService.BuildingPaletteColor.Value.LDrawColorCode)
                    {
                        m_allBucketItemListWOUnAvailable.Add(bucketItem);
                    }
                }
            }

            return m_allBucketItemListWOUnAvailable;
        }
    }

    /// <summary>
    /// Applies both tests above: an entry needs a part mapping that is not decorated, and then must
    /// pass the same color-availability check.
    /// </summary>
    private List<BucketItem> AllBucketItemListWODecoratedNUnAvailable
    {
        get
        {
            if (m_allBucketItemListWODecoratedNUnAvailable == null)
            {
                m_allBucketItemListWODecoratedNUnAvailable = new List<BucketItem>();
                foreach (BucketItem bucketItem in AllBucketItemList)
                {
                    PartInfo partInfo = _partInfoService.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
                    if (partInfo != null && (partInfo.IsDecorated == false))
                    {
                        if (bucketItem.ColorCode == 16)
                        {
                            if (_brickMetaInfoManager.GetMetaInfo(bucketItem.ModelName) != null &&
                                _brickMetaInfoManager.GetMetaInfo(bucketItem.ModelName).AvailableColors != null)
                            {
                                foreach (BrickColorInfo blColor in _brickMetaInfoManager.GetMetaInfo(bucketItem.ModelName).AvailableColors)
                                {
                                    if (blColor.ColorId == _buildingPaletteService.BuildingPaletteColor.Value.BLColorID)
                                    {
                                        m_allBucketItemListWODecoratedNUnAvailable.Add(bucketItem);
                                        break;
                                    }
                                }
                            }
                        }
                        else if (bucketItem.ColorCode == _buildingPaletteService.BuildingPaletteColor.Value.LDrawColorCode)
                        {
                            m_allBucketItemListWODecoratedNUnAvailable.Add(bucketItem);
                        }
                    }
                }
            }

            return m_allBucketItemListWODecoratedNUnAvailable;
        }
    }

    /// <summary>
    /// Groups the current results, taking CachedBucketItemList so that the search and
    /// brick-counting filters apply, by the representative part's BaseStudioItemNo. Entries with no
    /// representative are left out. Each group gets a new BucketItem as its key, marked
    /// IsGroupRepresentative. The map is cached until getBucketItemList or updateCachedBucketItems
    /// resets it.
    /// </summary>
    public Dictionary<BucketItem, List<BucketItem>> GroupedBucketItemList
    {
        get
        {
            if (m_GroupedBucketItemList == null)
            {
                Dictionary<BucketItem, List<BucketItem>> groupInfo = new Dictionary<BucketItem, List<BucketItem>>();
                Dictionary<string, List<BucketItem>> groupingData = new Dictionary<string, List<BucketItem>>();
                List<BucketItem> items;
                int itemsInGroup = 0;

                foreach (BucketItem bucketItem in CachedBucketItemList)
                {
                    PartInfo repInfo = _partsGroupInfoService.GetRepresentativePartInfoFromLdrawPartName(bucketItem.ModelFileName);
                    if (repInfo == null) { continue; }

                    if (!groupingData.TryGetValue(repInfo.BaseStudioItemNo, out items))
                    {
                        items = new List<BucketItem>();
                        groupingData.Add(repInfo.BaseStudioItemNo, items);
                    }

                    items.Add(bucketItem);
                    itemsInGroup++;
                }

                foreach (var item in groupingData)
                {
                    BucketItem newBucketItem = new BucketItem();
                    // bJustColor stays true only when no member's color has an alpha of exactly 1.
                    // The key then gets color code 47; otherwise it gets 15.
                    bool bJustColor = true;
                    for (int bucketItemIdx = 0; bucketItemIdx < item.Value.Count; bucketItemIdx++)
                    {
                        if (_colorLibrary.GetColorForLDrawCode(item.Value[bucketItemIdx].ColorCode).a == 1f)
                        {
                            bJustColor = false;
                            break;
                        }
                    }

                    if (bJustColor == true)
                    {
                        newBucketItem.ColorCode = 47;
                    }
                    else
                    {
                        newBucketItem.ColorCode = 15;
                    }

                    newBucketItem.IsGroupRepresentative = true;
                    PartInfo partInfo = _partInfoService.GetMappingInfoFromStudioItemNo(item.Key);

                    // The key's file name comes from the Studio mapping of the group id when that
                    // mapping has an LDraw number, and then the mapping's description is copied
                    // too. Otherwise the first member's file name is used.
                    if (partInfo == null ||
                        string.IsNullOrEmpty(partInfo.LDrawItemNo))
                    {
                        newBucketItem.ModelFileName = item.Value[0].ModelFileName;
                    }
                    else
                    {
                        newBucketItem.ModelFileName = partInfo.LDrawItemNo;
                        newBucketItem.Description = partInfo.Description;
                    }

                    // If Add throws, for example because BucketItem equality treats this key as
                    // already present, the exception and file name are logged and only that group
                    // is left out.
                    try
                    {
                        groupInfo.Add(newBucketItem, item.Value);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Debug.Log(bucketName + ": " + newBucketItem.ModelFileName);
                    }
                }

                m_GroupedBucketItemList = groupInfo;
            }

            return m_GroupedBucketItemList;
        }
    }

    public StudioColor StudioColor { get; set; } = null;
    public bool IsExpanding { get; set; } = false;
    public int SubIndex { get; set; } = -1;
    public int SortingIndex { get; set; } = -1;
    public string PalettePath { get; set; } = null;

    public bool IsFavoriteBucket
    {
        set
        {
            if (m_IsFavoriteBucket != value)
            {
                m_IsFavoriteBucket = value;
            }
        }
        get
        {
            return m_IsFavoriteBucket;
        }
    }

    public bool IsMetaCategory { get; set; } = false;
    public int Index { get; set; } = -1;
    /// <summary>
    /// Set by the BucketName setter, AddItem, AddItemToFirst, RemoveItem and Clear. Cleared by
    /// CheckFileIsValid, loadFromCode, WriteToString, and by loadFromLocal when loading from
    /// scratch.
    /// </summary>
    public bool IsChanged { get; set; } = true;
    public bool IsCategory { get; set; } = false;
    public bool IsLoaded { get; set; } = false;
    public bool IsHavingColoredBricks { get; set; } = false;
    public bool IsForCustomBricks { get; set; } = false;
    public bool IsUsingBrickCounting { get; set; } = false;
    public bool IsUsingGroupedBrick { get; set; } = false;
    public bool IsAContestPalette { get; set; } = false;
    public bool IsCustomPalette { get; set; } = false;
    public bool IsASubmodelPalette { get; set; } = false;

    private string bucketName;

    /// <summary>
    /// The setter marks IsChanged. loadFromLocal writes the bucketName field directly, so a name
    /// read from a file does not mark the bucket changed.
    /// </summary>
    public string BucketName
    {
        get { return bucketName; }
        set
        {
            bucketName = value;
            IsChanged = true;
        }
    }

    /// <summary>
    /// UpdateCache and loadFromLocal use this comparison to sort AllBucketItemList. It starts as
    /// BucketCompare and can be replaced, for example with BucketCompareForByColor.
    /// </summary>
    public Comparison<BucketItem> BucketItemsCompareMethod = new Comparison<BucketItem>(BucketCompare);

    /// <summary>
    /// LoadedModel이 존지하는 경우, LoadedModel 정보를 바탕으로 필터링 된 BucketItem
    /// </summary>
    public List<BucketItem> CachedBucketItemList
    {
        get
        {
            // When a file is loaded and brick counting is on, this builds a new list of entries
            // whose qty exceeds what the loaded model uses. It also writes that used count into
            // each entry's usedQty. Example: qty 5 with 5 used is dropped; qty 5 with 3 used is
            // kept with usedQty 3. In every other case the stored list itself is returned.
            lock (syncRoot)
            {
                if (_loadedFileService.LoadedFile != null && IsUsingBrickCounting == true)
                {
                    List<BucketItem> ret = new List<BucketItem>();

                    for (int i = 0; i < cachedBucketItemList.Count; i++)
                    {
                        int usedQty = _loadedModelPartManager.GetPartQuantity(cachedBucketItemList[i].ModelFileName, cachedBucketItemList[i].ColorCode);
                        cachedBucketItemList[i].usedQty = usedQty;

                        if (cachedBucketItemList[i].qty > usedQty)
                        {
                            ret.Add(cachedBucketItemList[i]);
                        }
                    }

                    return ret;
                }

                return cachedBucketItemList;
            }
        }
    }

    /// <summary>
    /// Index of the first unpinned entry, computed by UpdatePinIndex whenever the cached value is
    /// negative. Code that changes the pin layout sets m_nonPinStartIndex to -1 so the next read
    /// recomputes it.
    /// </summary>
    private int NonPinStartIndex
    {
        get
        {
            if (m_nonPinStartIndex < 0) { UpdatePinIndex(); }

            return m_nonPinStartIndex;
        }
    }

    /// <summary>
    /// These lazily built views use null to mean "rebuild on next read", and mutators set them back
    /// to null.
    /// </summary>
    private List<BucketItem> m_allBucketItemListWODecorated;
    private List<BucketItem> m_allBucketItemListWODecoratedNUnAvailable;
    private List<BucketItem> m_allBucketItemListWOUnAvailable;
    private Dictionary<string, HashSet<int>> m_AvailableColorDic;
    /// <summary>
    /// A single reused list serves both =compatible(...) and =id(...) searches. It is cleared at
    /// the start of each such search, so a reference returned by an earlier one changes contents.
    /// </summary>
    private List<BucketItem> m_compatibleItemList;
    private List<BucketItem> m_defaultItemList;
    private List<KeyValuePair<int, int>> m_favoriteCategoryList_BL;
    private List<int> m_favoriteCategoryList_Color;
    private List<int> m_favoriteCategoryList_Shape;
    private List<KeyValuePair<int, int>> m_favoriteCategoryList_XP;
    private Dictionary<BucketItem, List<BucketItem>> m_GroupedBucketItemList;
    private bool m_IsFavoriteBucket = false;
    private readonly IBuildingPaletteService _buildingPaletteService;
    private readonly Preferences _preferences;
    private readonly StudioPathInfoManager _studioPathInfoManager;
    private readonly IColorLibrary _colorLibrary;
    private readonly IFileSystemService _fileSystemService;
    private readonly IBrickMetaInfoService _brickMetaInfoManager;
    private readonly ILoadedFileService _loadedFileService;
    private readonly LoadedModelPartManager _loadedModelPartManager;
    private readonly SignalBus _signalBus;
    private readonly IPartsGroupInfoService _partsGroupInfoService;
    private readonly IPartInfoService _partInfoService;
    private readonly ICoupledBrickService _coupledBrickService;


    /// <summary>
    /// Walks the master list, not the default list, so colors of entries hidden by the filters are
    /// counted too.
    /// </summary>
    private void buildAvailableColorDic()
    {
        m_AvailableColorDic = new Dictionary<string, HashSet<int>>();
        HashSet<int> availableColorSet;
        foreach (BucketItem bucketItem in AllBucketItemList)
        {
            if (m_AvailableColorDic.TryGetValue(bucketItem.ModelFileName, out availableColorSet) == false)
            {
                availableColorSet = new HashSet<int>();
                m_AvailableColorDic.Add(bucketItem.ModelFileName, availableColorSet);
            }

            availableColorSet.Add(bucketItem.ColorCode);
        }
    }

    /// <summary>
    /// Runs on every onChange and on filter preference changes. It drops cached search results and
    /// the default-list choice, then reruns lastKeyword so cachedBucketItemList reflects the new
    /// data. With a null or empty last keyword, this makes cachedBucketItemList the default list
    /// itself.
    /// </summary>
    private void OnChanged()
    {
        cachedSearchResultMap.Clear();
        m_defaultItemList = null;
        getBucketItemList(lastKeyword);
    }

    public Bucket(
        IBuildingPaletteService buildingPaletteService,
        StudioPathInfoManager studioPathInfoManager,
        IColorLibrary colorLibrary,
        IFileSystemService fileSystemService,
        IBrickMetaInfoService brickMetaInfoManager,
        ILoadedFileService loadedFileService,
        LoadedModelPartManager loadedModelPartManager,
        SignalBus signalBus,
        Preferences preferences,
        IPartsGroupInfoService partsGroupInfoService,
        IPartInfoService partInfoService,
        ICoupledBrickService coupledBrickService)
    {
        _buildingPaletteService = buildingPaletteService;
        _studioPathInfoManager = studioPathInfoManager;
        _colorLibrary = colorLibrary;
        _fileSystemService = fileSystemService;
        _brickMetaInfoManager = brickMetaInfoManager;
        _loadedFileService = loadedFileService;
        _loadedModelPartManager = loadedModelPartManager;
        _signalBus = signalBus;
        _preferences = preferences;
        _partsGroupInfoService = partsGroupInfoService;
        _partInfoService = partInfoService;
        _coupledBrickService = coupledBrickService;

        // Dispose must be called to remove these handlers. Until then, the preference event and
        // the signal bus keep delegates that reference this bucket.
        this.onChange += OnChanged;
        _preferences.BelleMexConfig.onChangedBuildingPaletteFilterOption += OnChanged;
        _signalBus.Subscribe<BuildingPaletteColorChangedSignal>(OnCurrentColorChanged);
    }

    public void Dispose()
    {
        this.onChange -= OnChanged;
        _preferences.BelleMexConfig.onChangedBuildingPaletteFilterOption -= OnChanged;
        _signalBus.TryUnsubscribe<BuildingPaletteColorChangedSignal>(OnCurrentColorChanged);
    }

    /// <summary>
    /// Captures the word characters at the start when they are followed by optional whitespace and
    /// a digit. For example, "plate 2 x 4" yields "plate".
    /// </summary>
    private static readonly Regex LeadingStringRegex = new Regex(@"^(\w+)\s*\d", RegexOptions.IgnoreCase);
    /// <summary>
    /// Finds a dimension run of two or more numbers joined by x, such as "2 x 4" or "1x2x3".
    /// </summary>
    private static readonly Regex SizeRegex = new Regex(@"\b\d+(?:\s*[xX]\s*\d+)+\b", RegexOptions.IgnoreCase);

    /// <summary>
    /// Orders null before any string. When both strings have a leading word followed by a number
    /// and those words match, it compares their size runs numerically; every other case uses
    /// case-insensitive ordinal order.
    /// </summary>
    public static int CompareDescriptions(string left, string right)
    {
        if (left == right)
        {
            return 0;
        }

        if (left == null)
        {
            return -1;
        }
        if (right == null)
        {
            return 1;
        }

        Match matchLeft = LeadingStringRegex.Match(left);
        Match matchRight = LeadingStringRegex.Match(right);
        // If either description lacks a leading word followed by a number, the whole string is
        // compared ordinally, ignoring case.
        if (matchLeft.Success == false && matchRight.Success == false)
        {
            return String.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        if (matchLeft.Success != matchRight.Success)
        {
            return String.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        int diff = String.Compare(matchLeft.Groups[1].Value, matchRight.Groups[1].Value, StringComparison.OrdinalIgnoreCase);
        if (diff != 0)
        {
            return diff;
        }

        // With the same leading word, the first size runs are compared number by number. "plate 2
        // x 4" therefore sorts before "plate 2 x 10", which ordinal order would reverse because
        // '1' < '4'. A missing dimension counts as 0, so "1 x 2" sorts before "1 x 2 x 3".
        Match sizeLeft = SizeRegex.Match(left);
        Match sizeRight = SizeRegex.Match(right);
        if (sizeLeft.Success && sizeRight.Success)
        {
            // Splits on lowercase 'x' only; BucketCompare passes lowercased descriptions. Trim
            // removes the spaces around each number before parsing.
            string[] numsLeft = sizeLeft.Value.Split('x');
            string[] numsRight = sizeRight.Value.Split('x');
            int maxLength = Math.Max(numsLeft.Length, numsRight.Length);
            for (int i = 0; i < maxLength; ++i)
            {
                string strNumLeft = i < numsLeft.Length ? numsLeft[i].Trim() : "0";
                string strNumRight = i < numsRight.Length ? numsRight[i].Trim() : "0";
                int numLeft = Int32.Parse(strNumLeft, System.Globalization.CultureInfo.InvariantCulture);
                int numRight = Int32.Parse(strNumRight, System.Globalization.CultureInfo.InvariantCulture);
                if (numLeft < numRight)
                {
                    return -1;
                }

                if (numLeft > numRight)
                {
                    return 1;
                }
            }

            return 0;
        }
        return String.Compare(left, right, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sort order for palette entries. Entries with different files are ordered by parent category
    /// index, then non-"pattern" before "pattern", then NumberList, then non-"~" before "~", then
    /// CompareDescriptions. Entries with the same file go straight to the color keys.
    /// </summary>
    public static int BucketCompare(BucketItem x, BucketItem y)
    {
        int compRes = 0;
        if (x.ModelFileName.Equals(y.ModelFileName) == false)
        {
            // The category difference is used only when both entries have a ParentCategory.
            // Entries from the same category fall through to the description keys.
            if (x.ParentCategory != null && y.ParentCategory != null)
            {
                compRes = x.ParentCategory.Index - y.ParentCategory.Index;
                if (compRes != 0) { return compRes; }
            }

            bool xContainsPattern = x.DescriptionLowerCase.Contains("pattern");
            bool yContainsPattern = y.DescriptionLowerCase.Contains("pattern");
            if ((xContainsPattern == false) && (yContainsPattern == true))
            {
                return -1;
            }
            else if ((xContainsPattern == true) && (yContainsPattern == false))
            {
                return 1;
            }

            // NumberList is compared position by position over the shorter length. If that shared
            // prefix is equal, the lists' lengths never decide; the tilde and description checks
            // do.
            int comp = Mathf.Min(x.NumberList.Count, y.NumberList.Count);
            for (int i = 0; i < comp; ++i)
            {
                compRes = x.NumberList[i] - y.NumberList[i];
                if (compRes != 0) { return compRes; }
            }

            bool xStartsWithTilde = x.DescriptionLowerCase.StartsWith("~");
            bool yStartsWithTilde = y.DescriptionLowerCase.StartsWith("~");
            if ((xStartsWithTilde == false) && (yStartsWithTilde == true))
            {
                return -1;
            }
            else if ((xStartsWithTilde == true) && (yStartsWithTilde == false))
            {
                return 1;
            }

            compRes = CompareDescriptions(x.DescriptionLowerCase, y.DescriptionLowerCase);
            if (compRes != 0) { return compRes; }
        }

        // If either entry lacks a StudioColor, they count as equal. List.Sort is unstable, so such
        // entries can end up in any relative order.
        if ((x.StudioColor == null) || (y.StudioColor == null)) { return 0; }
        compRes = x.StudioColor.ColorType - y.StudioColor.ColorType;
        if (compRes != 0) { return compRes; }

        compRes = x.StudioColor.ColorGroupIndex - y.StudioColor.ColorGroupIndex;
        if (compRes != 0) { return compRes; }

        // Only the sign of the brightness difference is used, so the result is always -1, 0 or 1.
        compRes = (x.StudioColor.Brightness - y.StudioColor.Brightness) > 0 ? 1 : ((x.StudioColor.Brightness - y.StudioColor.Brightness) < 0 ? -1 : 0);
        if (compRes != 0) { return compRes; }

        compRes = x.ColorCode - y.ColorCode;
        if (compRes != 0) { return compRes; }

        return 0;
    }
    /// <summary>
    /// Description-only order: non-"pattern" first, then non-"~" first, then culture-sensitive
    /// CompareTo on the lowercase descriptions. Two different files with equal descriptions fall
    /// back to file name order. Two entries with the same file return 0, because no color key is
    /// compared.
    /// </summary>
    public static int BucketCompareForByColor(BucketItem x, BucketItem y)
    {
        int compRes = 0;
        if (x.ModelFileName.Equals(y.ModelFileName) == false)
        {
            bool xContainsPattern = x.DescriptionLowerCase.Contains("pattern");
            bool yContainsPattern = y.DescriptionLowerCase.Contains("pattern");
            if ((xContainsPattern == false) && (yContainsPattern == true))
            {
                return -1;
            }
            else if ((xContainsPattern == true) && (yContainsPattern == false))
            {
                return 1;
            }

            bool xStartsWithTilde = x.DescriptionLowerCase.StartsWith("~");
            bool yStartsWithTilde = y.DescriptionLowerCase.StartsWith("~");
            if ((xStartsWithTilde == false) && (yStartsWithTilde == true))
            {
                return -1;
            }
            else if ((xStartsWithTilde == true) && (yStartsWithTilde == false))
            {
                return 1;
            }

            compRes = x.DescriptionLowerCase.CompareTo(y.DescriptionLowerCase);
            if (compRes != 0) { return compRes; }
        }

        if ((x.StudioColor == null) || (y.StudioColor == null)) { return 0; }
        return x.ModelFileName.CompareTo(y.ModelFileName);
    }

    private void OnCurrentColorChanged(BuildingPaletteColorChangedSignal colorChangedSignal)
    {
        // Reading DefaultBucketItemList here can build it. The reference comparison must happen
        // before the two color-dependent lists are nulled below. Only when the default list is one
        // of those lists is it reset and onChange raised, which reruns the search. Otherwise the
        // new color matters only to later rebuilds.
        bool bNeedNotify = false;
        // 필터링하는 array가 다를 수 있음. 따라서. 초기화 시켜줌
        if ((this.DefaultBucketItemList == m_allBucketItemListWOUnAvailable) || (this.DefaultBucketItemList == m_allBucketItemListWODecoratedNUnAvailable))
        {
            m_defaultItemList = null;
            bNeedNotify = true;
        }

        m_allBucketItemListWOUnAvailable = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;

        if (bNeedNotify == true) { onChange?.Invoke(); }
    }

    /// <summary>
    /// Adds an entry at the end. With updateParent it becomes the entry's ParentCategory, and with
    /// updateCached the list is sorted and onChange is raised.
    /// </summary>
    public void AddItem(BucketItem item, bool updateCached = true, bool updateParent = true)
    {
        // Contains and Find use BucketItem equality, so the stored entry that matches can be a
        // different instance than item. With brick counting, the stored qty grows by 1 when the
        // incoming qty is 0 or less, and otherwise by the incoming qty; for example, 3 plus an
        // incoming 2 gives 5. Without counting, a duplicate is ignored and nothing is raised.
        if (AllBucketItemList.Contains(item))        //다른 color의 동일 파트가 있을 수 있다.
        {
            if (IsUsingBrickCounting == true)
            {
                if (item.qty <= 0)
                {
                    AllBucketItemList.Find(x => x.Equals(item)).qty++;
                }
                else
                {
                    AllBucketItemList.Find(x => x.Equals(item)).qty += item.qty;
                }

                m_defaultItemList = null;
                m_allBucketItemListWODecorated = null;
                m_allBucketItemListWODecoratedNUnAvailable = null;
                m_allBucketItemListWOUnAvailable = null;

                IsChanged = true;
                isDirtyBucketItemSet = true;

                if (updateCached == true) { UpdateCache(); }
            }

            return;
        }

        // Under counting, a new entry starts at a qty of at least 1.
        if (IsUsingBrickCounting == true && item.qty <= 0) { item.qty = 1; }

        if (updateParent == true) { item.ParentCategory = this; }
        // IsASubmodelItem is copied even when updateParent is false.
        item.IsASubmodelItem = IsASubmodelPalette;

        AllBucketItemList.Add(item);
        // The new entry was appended last, so when the list was already at Capacity, this trim
        // removes that same entry.
        if (Capacity > 0 && AllBucketItemList.Count > Capacity)
        {
            AllBucketItemList.RemoveAt(AllBucketItemList.Count - 1);
        }

        m_defaultItemList = null;
        m_allBucketItemListWODecorated = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;
        m_allBucketItemListWOUnAvailable = null;

        IsChanged = true;
        isDirtyBucketItemSet = true;

        // Passing false lets a caller add many entries and then make one UpdateCache call for a
        // single sort and notification. Until then the list stays unsorted and no change is
        // raised.
        if (updateCached == true) { UpdateCache(); }
    }

    /// <summary>
    /// Sorts the master list with BucketItemsCompareMethod, drops the color map and raises
    /// onChange, which reruns the current search through OnChanged.
    /// </summary>
    public void UpdateCache()
    {
        AllBucketItemList.Sort(BucketItemsCompareMethod);
        m_AvailableColorDic = null;

        if (this.onChange != null)
        {
            this.onChange();
        }
    }

    /// <summary>
    /// Call after toggling item.IsPin. A pinned entry is moved to the end of the pinned block at
    /// the front. An unpinned entry goes through AddItemToFirst, which moves it to just after the
    /// pinned block.
    /// </summary>
    public void UpdatePinInfo(BucketItem item)
    {
        if (item.IsPin == true)
        {
            AllBucketItemList.Remove(item);
            AllBucketItemList.Insert(this.NonPinStartIndex, item);
            m_nonPinStartIndex = -1;

            if (this.onChange != null) { this.onChange(); }
        }
        else
        {
            m_nonPinStartIndex = -1;
            AddItemToFirst(item);
        }
    }

    /// <summary>
    /// Example: [pin, pin, unpinned, unpinned] gives 2, and an empty list gives 0.
    /// </summary>
    private void UpdatePinIndex()
    {
        if (AllBucketItemList.Count == 0)
        {
            m_nonPinStartIndex = 0;
            return;
        }

        for (int i = 0; i < AllBucketItemList.Count; ++i)
        {
            m_nonPinStartIndex = i;
            if (AllBucketItemList[i].IsPin == false) { break; }
        }
    }

    private int m_nonPinStartIndex = -1;
    private HashSet<string> bucketItemSet;
    /// <summary>
    /// Tests whether an LDraw part is in this palette. It uses the model's OriginalFilename when
    /// present and otherwise PartName, and rebuilds the key set first when entries changed since
    /// the last build.
    /// </summary>
    public bool Contains(LDrawPart part)
    {
        if ((bucketItemSet == null) || (isDirtyBucketItemSet == true))
        {
            BuildBucketItemSet();
        }

        return bucketItemSet.Contains(GenerateBucketItemKey(string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename, part.ColorCode));
    }

    private void BuildBucketItemSet()
    {
        if (bucketItemSet == null) { bucketItemSet = new HashSet<string>(); }
        else { bucketItemSet.Clear(); }

        foreach (BucketItem bucketItem in AllBucketItemList)
        {
            bucketItemSet.Add(GenerateBucketItemKey(bucketItem.ModelFileName, bucketItem.ColorCode));
        }

        isDirtyBucketItemSet = false;
    }

    /// <summary>
    /// Colored palettes key on file and color, unkeyed palettes on file alone. Example: "a.dat"
    /// with color 4 gives "a.dat_4" when IsHavingColoredBricks is true, and "a.dat" otherwise.
    /// </summary>
    private string GenerateBucketItemKey(string fileName, int colorCode)
    {
        if (IsHavingColoredBricks == true)
        {
            return fileName + "_" + colorCode;
        }

        return fileName;
    }

    private bool isDirtyBucketItemSet = false;
    /// <summary>
    /// Puts an entry at the front of the unpinned block.
    /// </summary>
    public void AddItemToFirst(BucketItem item)
    {
        if (AllBucketItemList.Contains(item))
        {
            // An existing pinned entry keeps its place. An existing unpinned one moves to the
            // start of the unpinned block. That move does not reset the filtered lists, so their
            // order is unchanged until they are rebuilt.
            if (AllBucketItemList[AllBucketItemList.IndexOf(item)].IsPin)   //pin 이면 무시한다.
                return;

            AllBucketItemList.Remove(item);
            AllBucketItemList.Insert(this.NonPinStartIndex, item);

            if (this.onChange != null)
            {
                this.onChange();
            }

            return;
        }

        item.ParentCategory = this;

        // A new entry is inserted at the start of the unpinned block. With a positive Capacity,
        // the trim drops whatever sits at the end of the list.
        if (AllBucketItemList.Count == 0) { AllBucketItemList.Add(item); }
        else { AllBucketItemList.Insert(this.NonPinStartIndex, item); }
        if (Capacity > 0 && AllBucketItemList.Count > Capacity)
        {
            AllBucketItemList.RemoveAt(AllBucketItemList.Count - 1);
        }

        m_defaultItemList = null;
        m_allBucketItemListWODecorated = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;
        m_allBucketItemListWOUnAvailable = null;
        IsChanged = true;
        isDirtyBucketItemSet = true;

        if (this.onChange != null)
        {
            this.onChange();
        }
    }

    /// <summary>
    /// Removes the entry from each filtered list that exists, rather than nulling them.
    /// m_defaultItemList refers to one of those lists or to AllBucketItemList, so it loses the
    /// entry without a rebuild. With notifyEvent false, cached search results may still hold the
    /// entry until the next onChange.
    /// </summary>
    public void RemoveItem(BucketItem item, bool notifyEvent = true)
    {
        AllBucketItemList.Remove(item);
        m_nonPinStartIndex = -1;
        if (m_allBucketItemListWODecorated != null)
        {
            m_allBucketItemListWODecorated.Remove(item);
        }

        if (m_allBucketItemListWODecoratedNUnAvailable != null)
        {
            m_allBucketItemListWODecoratedNUnAvailable.Remove(item);
        }

        if (m_allBucketItemListWOUnAvailable != null)
        {
            m_allBucketItemListWOUnAvailable.Remove(item);
        }

        IsChanged = true;
        isDirtyBucketItemSet = true;

        if ((this.onChange != null) && notifyEvent)
        {
            this.onChange();
        }
    }

    /// <summary>
    /// Empties the list and resets every derived view and the search cache. With notify false, the
    /// search is not rerun.
    /// </summary>
    public void Clear(bool notify = true)
    {
        AllBucketItemList.Clear();
        m_nonPinStartIndex = -1;
        m_defaultItemList = null;
        m_allBucketItemListWODecorated = null;
        m_allBucketItemListWODecoratedNUnAvailable = null;
        m_allBucketItemListWOUnAvailable = null;

        cachedSearchResultMap.Clear();
        IsChanged = true;
        isDirtyBucketItemSet = true;
        if ((this.onChange != null) && notify) { this.onChange(); }
    }

    /// <summary>
    /// Lets outside code trigger the same reset and re-search that OnChanged performs.
    /// </summary>
    public void NotifyOnChanged()
    {
        if (this.onChange != null) { this.onChange(); }
    }

    /// <summary>
    /// Checks a palette file from its first two bytes only. It rejects a missing file, a file
    /// shorter than two bytes, or a first byte that is neither '~' nor '-'. It then sets header
    /// flags on this bucket. The second-character flags are only ever turned on, never off, while
    /// IsHavingColoredBricks is set either way. A space as the second byte, as WriteToString writes
    /// for plain palettes, sets none of them.
    /// </summary>
    public bool CheckFileIsValid(string path)
    {
        if (_fileSystemService.FileExists(path) == false)
        {
            return false;
        }

        byte[] bytes;
        int number = _fileSystemService.ReadBytes(path, out bytes, 2);
        if (number < 2)
        {
            return false;
        }

        if ((bytes[0] != PALETTE_FLAG0_COLORED[0]) && (bytes[0] != PALETTE_FLAG0_NON_COLORED[0]))
        {
            return false;
        }

        IsChanged = false;

        if (bytes[0] == PALETTE_FLAG0_COLORED[0]) { IsHavingColoredBricks = true; }
        else { IsHavingColoredBricks = false; }

        if (bytes[1] == PALETTE_FLAG1_SUBMODEL[0])
        {
            IsASubmodelPalette = true;
        }
        if (bytes[1] == PALETTE_FLAG1_GROUPED[0])
        {
            IsUsingGroupedBrick = true;
        }
        if (bytes[1] == PALETTE_FLAG1_COUNTING[0])
        {
            IsUsingBrickCounting = true;
        }

        return true;
    }

    /// <summary>
    /// Reads a palette file into AllBucketItemList. The path is the argument, otherwise
    /// PalettePath, otherwise a file named after the bucket. Records start with "0 file" and may be
    /// followed by "1 description", "2 color" or "3 color", "4 qty" and "5 flags". Favorite lines
    /// may appear anywhere after the header. Entries are appended to whatever the list already
    /// holds.
    /// </summary>
    public void loadFromLocal(string path = null, bool isLoadFromScratch = true)
    {
        if (path == null)
        {
            path = this.PalettePath;

            if (path == null)
            {
                // Each '/' in the bucket name becomes '&' so the name stays a single file name
                // under Folders/. For example, "a/b" becomes "Folders/a&b".
                path = _studioPathInfoManager.BucketFolderDirectory + "Folders/" + this.BucketName.Replace('/', '&');
            }
        }

        if (_fileSystemService.FileExists(path) == false) { return; }

        int cur = 0;
        BucketItem part = null;

        string[] lines = _fileSystemService.ReadAllLines(path);

        if (lines.Length == 0)
        {
            return;
        }

        if ((lines[cur].StartsWith(PALETTE_FLAG0_COLORED) == false) &&
             (lines[cur].StartsWith(PALETTE_FLAG0_NON_COLORED) == false))
        {
            return;
        }

        // The second header character sets at most one of these flags, matching what
        // CheckFileIsValid reads from the same position.
        if (lines[cur].StartsWith(PALETTE_FLAG0_COLORED + PALETTE_FLAG1_GROUPED) ||
            lines[cur].StartsWith(PALETTE_FLAG0_NON_COLORED + PALETTE_FLAG1_GROUPED))
        {
            IsUsingGroupedBrick = true;
        }
        if (lines[cur].StartsWith(PALETTE_FLAG0_COLORED + PALETTE_FLAG1_SUBMODEL) ||
             lines[cur].StartsWith(PALETTE_FLAG0_NON_COLORED + PALETTE_FLAG1_SUBMODEL))
        {
            IsASubmodelPalette = true;
        }
        if (lines[cur].StartsWith(PALETTE_FLAG0_COLORED + PALETTE_FLAG1_COUNTING) ||
             lines[cur].StartsWith(PALETTE_FLAG0_NON_COLORED + PALETTE_FLAG1_COUNTING))
        {
            IsUsingBrickCounting = true;
        }

        // The name is taken from the file only when none is set. Substring(2) skips the two flag
        // characters.
        if (string.IsNullOrEmpty(bucketName) == true)
        {
            bucketName = lines[cur].Substring(2);
        }

        cur = 1;
        try
        {
            Index = int.Parse(lines[cur]);
            cur++;
        }
        catch
        {
            // We ignore the error and assume the -1 default if there's a problem reading the value.
            // However, we also need to handle that the value might not be present in the file so just
            // don't let the error happen and move on without updating the cursor
        }

        try
        {
            SubIndex = int.Parse(lines[cur]);
            cur++;
        }
        catch
        {
            // We ignore the error and assume the -1 default if there's a problem reading the value.
            // However, we also need to handle that the value might not be present in the file so just
            // don't let the error happen and move on without updating the cursor
        }

        // Holds "file_color" keys of records already added, so only the first occurrence of a file
        // and color pair is kept. File names are lowercased on creation, so the lowercased check
        // and the add use the same text.
        HashSet<string> hashSetAddBucketItem = new HashSet<string>();

        for (; cur < lines.Length; ++cur)
        {
            string line = lines[cur];

            if (line.StartsWith(FAVORITE_PREFIX))
            {
                // The substring starts at the first space, so the first token keeps a leading
                // space, which Int32.Parse accepts. Example: "Favorite_Shape 3;7;" gives " 3", "7"
                // and a trailing empty token that is skipped. A non-numeric token throws out of
                // loadFromLocal, because only the Index and SubIndex reads are guarded.
                string[] tokens = line.Substring(line.IndexOf(' ')).Split(';');
                if (line.StartsWith(FAVORITE_SHAPE))
                {
                    foreach (string token in tokens)
                    {
                        if (string.IsNullOrEmpty(token)) { continue; }

                        FavoriteCategoryList_Shape.Add(Int32.Parse(token));
                    }
                }
                else if (line.StartsWith(FAVORITE_XP))
                {
                    foreach (string token in tokens)
                    {
                        if (string.IsNullOrEmpty(token)) { continue; }

                        // XP and BL values are "a,b" pairs. Example: "Favorite_XP 1,2;3,4;" gives
                        // (1,2) and (3,4). A token without exactly one comma is skipped.
                        string[] token2 = token.Split(',');

                        if (token2.Length == 2)
                        {
                            FavoriteCategoryList_XP.Add(new KeyValuePair<int, int>(Int32.Parse(token2[0]), Int32.Parse(token2[1])));
                        }
                    }
                }
                else if (line.StartsWith(FAVORITE_BL))
                {
                    foreach (string token in tokens)
                    {
                        if (string.IsNullOrEmpty(token)) { continue; }

                        string[] token2 = token.Split(',');

                        if (token2.Length == 2)
                        {
                            FavoriteCategoryList_BL.Add(new KeyValuePair<int, int>(Int32.Parse(token2[0]), Int32.Parse(token2[1])));
                        }
                    }
                }
                else if (line.StartsWith(FAVORITE_COLOR))
                {
                    foreach (string token in tokens)
                    {
                        if (string.IsNullOrEmpty(token)) { continue; }

                        FavoriteCategoryList_Color.Add(Int32.Parse(token));
                    }
                }
            }
            else if (line.StartsWith("0 "))
            {
                if (part != null)                       // 0 행이 존재하면 무조건 추가하고 본다...
                {
                    // Before a new record starts, the previous one is flushed. When the part
                    // mapping has a non-empty BL number, that number and the mapped description
                    // replace ModelName and the description from the file.
                    PartInfo info = _partInfoService.GetFirstMappingInfoFromLDraw(part.ModelFileName);
                    string brickId = info?.BLItemNo;
                    string desc = info?.Description;
                    if (string.IsNullOrEmpty(brickId) == false)
                    {
                        part.ModelName = brickId;
                        part.Description = desc;
                    }

                    if (hashSetAddBucketItem.Contains(part.ModelFileName.ToLower() + "_" + part.ColorCode) == false)
                    {
                        hashSetAddBucketItem.Add(part.ModelFileName + "_" + part.ColorCode);
                        part.IsASubmodelItem = IsASubmodelPalette;
                        AllBucketItemList.Add(part);
                    }

                    part = null;
                }

                // Starts a new record. Lines that come before the first "0 " line are ignored by
                // the null checks below.
                part = new BucketItem();
                part.ModelFileName = line.Substring(2).ToLower();    // 0 ==> file name
            }
            else if (line.StartsWith("1 "))
            {
                if (part != null)
                {
                    // A single pass of Replace halves each run of spaces. For example, two spaces
                    // become one, and four become two.
                    part.Description = line.Substring(2).Replace("  ", " ");
                }
            }
            else if (line.StartsWith("2 "))
            {
                if (part != null)
                {
                    // "2 " and "3 " lines both set ColorCode, so the last one in a record wins. A
                    // non-numeric value throws out of loadFromLocal.
                    part.ColorCode = int.Parse(line.Substring(2).ToLower().Replace("  ", " "));
                }
            }
            else if (line.StartsWith("3 "))
            {
                if (part != null)
                {
                    part.ColorCode = int.Parse(line.Substring(2).ToLower().Replace("  ", " "));
                }
            }
            else if (line.StartsWith("4 "))
            {
                if (part != null)
                {
                    part.qty = int.Parse(line.Substring(2).ToLower().Replace("  ", " "));
                }
            }
            else if (line.StartsWith("5 "))
            {
                if (part != null)
                {
                    // If any space-separated token equals "pin", ignoring case, the entry is
                    // pinned; other tokens are ignored. WriteToString writes this line as "5 Pin".
                    string[] strings = line.Substring(2).ToLower().Trim().Split(' ');
                    for (int i = 0; i < strings.Length; i++)
                    {
                        if (strings[i] == "pin") part.IsPin = true;
                    }
                }
            }
        }

        // The record still open when the lines run out is added here, taking the mapped number and
        // description whenever BLItemNo is not null.
        if (part != null)                       // 0 행이 존재하면 무조건 추가하고 본다...
        {
            PartInfo info = _partInfoService.GetFirstMappingInfoFromLDraw(part.ModelFileName);
            string brickId = info?.BLItemNo;
            string desc = info?.Description;
            if (brickId != null)
            {
                part.ModelName = brickId;
                part.Description = desc;
            }

            part.IsASubmodelItem = IsASubmodelPalette;
            AllBucketItemList.Add(part);
        }

        // A load from scratch points cachedBucketItemList at the default list and marks the bucket
        // unchanged. A merging load leaves search results alone and marks it changed.
        if (isLoadFromScratch == true) { getBucketItemList(null); }

        part = null;
        IsLoaded = true;
        IsChanged = !isLoadFromScratch;
        if (this.IgnoreSorting == false)
        {
            this.AllBucketItemList.Sort(BucketItemsCompareMethod);
        }
    }

    /// <summary>
    /// For buckets filled in code through AddItem. It marks the bucket loaded and unchanged, and
    /// optionally sorts and notifies through UpdateCache.
    /// </summary>
    public void loadFromCode(bool updateCache = true)
    {
        IsLoaded = true;
        IsChanged = false;

        if (updateCache == true) { UpdateCache(); }
    }

    /// <summary>
    /// Maps each normalized keyword to its result list. OnChanged and Clear empty it, so an entry
    /// only serves searches over unchanged data.
    /// </summary>
    private readonly Dictionary<string, List<BucketItem>> cachedSearchResultMap = new Dictionary<string, List<BucketItem>>();
    /// <summary>
    /// Stored before normalization. OnChanged passes it back into getBucketItemList to redo the
    /// current search after a change.
    /// </summary>
    string lastKeyword = null;

    /// <summary>
    /// Sets cachedBucketItemList from a keyword and returns it. An empty keyword gives the default
    /// list. "=compatible(x)" and "=id(x)" look up a BL item number. Any other keyword is split
    /// into words that must all match, and its result is cached per normalized keyword.
    /// </summary>
    public List<BucketItem> getBucketItemList(string keyword)
    {
        lastKeyword = keyword;
        if (keyword == null || keyword.Length == 0)    //빈값이라면...
        {
            cachedBucketItemList = DefaultBucketItemList;
            m_GroupedBucketItemList = null;
            return cachedBucketItemList;
        }

        // Lowercases, halves runs of spaces and trims, so different spellings of a query can share
        // one cache entry.
        keyword = keyword.ToLower();
        keyword = keyword.Replace("  ", " ");  // 2개의 간격이 1개의 간격으로...
        keyword = keyword.Trim();

        string searchPattern = keyword.ToLower().Replace("\"", "");
        MatchCollection matchCollection = Regex.Matches(searchPattern, @"^=compatible\(\w+\)$");
        if (matchCollection.Count >= 1)
        {
            if (m_compatibleItemList == null) { m_compatibleItemList = new List<BucketItem>(); }
            cachedBucketItemList = m_compatibleItemList;
            cachedBucketItemList.Clear();
            m_GroupedBucketItemList = null;
            // "=compatible(" is 12 characters long, so Substring(12) and then dropping the last
            // character leave the id. For example, "=compatible(abc)" gives "abc". Default-list
            // entries are kept when their file name is among the coupled items of the id's mapped
            // LDraw number.
            string keywordMain = searchPattern.Substring(12);
            keywordMain = keywordMain.Substring(0, keywordMain.Length - 1);

            PartInfo partInfo = _partInfoService.GetFirstMappingInfoFromBLItemNo(keywordMain);
            if (partInfo != null && string.IsNullOrEmpty(partInfo.LDrawItemNo) == false)
            {
                // check compatible items and add items
                IEnumerable<string> coupledItems = _coupledBrickService.GetCoupledItems(partInfo.LDrawItemNo);
                if (coupledItems != null)
                {
                    foreach (BucketItem bucketItem in DefaultBucketItemList)
                    {
                        if (coupledItems.Contains(bucketItem.ModelFileName))
                        {
                            cachedBucketItemList.Add(bucketItem);
                        }
                    }
                }
            }

            return cachedBucketItemList;
        }

        matchCollection = Regex.Matches(searchPattern, @"^=id\(\w+\)$");
        if (matchCollection.Count >= 1)
        {
            if (m_compatibleItemList == null) { m_compatibleItemList = new List<BucketItem>(); }
            cachedBucketItemList = m_compatibleItemList;
            cachedBucketItemList.Clear();
            m_GroupedBucketItemList = null;
            // "=id(abc)" has length 8, so Substring(4, 3) gives "abc". Default-list entries are
            // kept only when their file name equals the mapped LDraw number exactly.
            string keywordMain = searchPattern.Substring(4, searchPattern.Length - 5);
            if (string.IsNullOrEmpty(keywordMain))
            {
                return cachedBucketItemList;
            }
            PartInfo partInfo = _partInfoService.GetFirstMappingInfoFromBLItemNo(keywordMain);
            if (partInfo != null && string.IsNullOrEmpty(partInfo.LDrawItemNo) == false)
            {
                foreach (BucketItem bucketItem in DefaultBucketItemList)
                {
                    if (partInfo.LDrawItemNo.Equals(bucketItem.ModelFileName))
                    {
                        cachedBucketItemList.Add(bucketItem);
                    }
                }
            }

            return cachedBucketItemList;
        }

        string[] keywords = keyword.Split(' ');

        keyword = "";

        // Puts spaces around an x that follows a digit, so "plate 2x4" becomes "plate 2 x 4" and
        // each size number is its own word.
        for (int j = 0; j < keywords.Length; j++)
        {
            foreach (Match m in Regex.Matches(keywords[j], @"[0-9][x]"))
            {
                keywords[j] = keywords[j].Replace(m.Value, m.Value.Replace("x", " x "));
            }
            keyword += keywords[j];
            if (j + 1 != keywords.Length)
            {
                keyword += " ";
            }
        }

        //캐쉬된 search result가 존재할 경우...
        List<BucketItem> cachedSearchResult = null;
        // A cached result is reused as is, and the grouping map is reset so it regroups from that
        // result.
        if (cachedSearchResultMap.TryGetValue(keyword, out cachedSearchResult) == true)
        {
            cachedBucketItemList = cachedSearchResult;
            m_GroupedBucketItemList = null;
            return cachedBucketItemList;
        }

        // The list goes into the map before it is filled. updateCachedBucketItems fills this same
        // instance in place, so the map entry ends up holding the results.
        cachedBucketItemList = new List<BucketItem>();
        cachedSearchResultMap[keyword] = cachedBucketItemList;

        keywords = keyword.Split(' ');

        // Counts how often each word occurs. Example: "2 x 2 plate" gives {"2":2, "x":1,
        // "plate":1}. TryGetValue sets count to 0 for a new word, which the check below raises to
        // 1.
        Dictionary<string, int> keywordMap = new Dictionary<string, int>();
        int count = 1;
        foreach (string a in keywords)
        {
            if (keywordMap.TryGetValue(a, out count) == true)
            {
                count++;
            }

            if (count < 1) { count = 1; }
            keywordMap[a] = count;  //a를  count개 등장해야 한다.
        }

        // Counts digit runs across the whole query. For example, "plate 2 x 14" gives {"2":1,
        // "14":1}. Each entry's isValidForNumberCount receives this map.
        Dictionary<string, int> keywordNumberMap = new Dictionary<string, int>();
        foreach (Match match in Regex.Matches(keyword, @"\d+"))
        {
            string a = match.Value;
            if (keywordNumberMap.TryGetValue(a, out count) == true)
            {
                keywordNumberMap[a] = count + 1;
            }
            else
            {
                keywordNumberMap[a] = 1;
            }
        }

        if (keywordMap.Count > 1)       //단어가 여러개는 각 단어별로 cache된 value의 최소 value를 찾아서 기준으로 그것만 돌도록 한다.
        {
            // Count > 1 means distinct words, so "2 2" takes the single-word branch. The start is
            // the smallest cached single-word result if any exists, and the default list
            // otherwise.
            int minCachedSize = DefaultBucketItemList.Count + 1;
            List<BucketItem> minCachedSearchResult = null;
            foreach (string a in keywordMap.Keys)
            {
                if (cachedSearchResultMap.TryGetValue(a, out cachedSearchResult) == true)
                {
                    if (minCachedSize > cachedSearchResult.Count)
                    {
                        minCachedSize = cachedSearchResult.Count;
                        minCachedSearchResult = cachedSearchResult;
                    }
                }
            }

            if (minCachedSearchResult != null)
            {
                lock (syncRoot)
                {
                    updateCachedBucketItems(minCachedSearchResult, keywordMap, keywordNumberMap);
                }
            }
            else
            {
                lock (syncRoot)
                {
                    updateCachedBucketItems(DefaultBucketItemList, keywordMap, keywordNumberMap);
                }
            }
        }
        else
        {
            lock (syncRoot)
            {
                updateCachedBucketItems(DefaultBucketItemList, keywordMap, keywordNumberMap);
            }
        }

        return cachedBucketItemList;
    }

    /// <summary>
    /// Clears cachedBucketItemList before reading repository, so repository must not be that same
    /// list. getBucketItemList guarantees this by assigning a fresh list first.
    /// </summary>
    private void updateCachedBucketItems(List<BucketItem> repository, Dictionary<string, int> keywordMap, Dictionary<string, int> keywordNumberMap)
    {
        cachedBucketItemList.Clear();
        m_GroupedBucketItemList = null;

        if (keywordMap == null || keywordMap.Count == 0)
        {
            cachedBucketItemList.AddRange(repository);
            return;
        }

        List<BucketItem> repo = repository;
        // Each word filters the previous word's output, so an entry must match every word.
        foreach (string keyword in keywordMap.Keys)
        {
            repo = getBucketItems(repo, keywordMap.Count, keyword, keywordMap[keyword], keywordNumberMap);
        }

        cachedBucketItemList.AddRange(repo);
    }

    /// <summary>
    /// Returns the entries of repository that match one word, requiring it to appear at least count
    /// times. Description and color are always checked. ModelName and ModelFileName are checked
    /// only for one-word queries.
    /// </summary>
    private List<BucketItem> getBucketItems(List<BucketItem> repository, int numOfKeyword, string keyword, int count, Dictionary<string, int> keywordNumberMap)
    {
        bool descriptionHave = false;
        bool modelNameHave = false;
        bool modelFileHave = false;
        bool ColorHave = false;
        List<BucketItem> ret = new List<BucketItem>();

        foreach (BucketItem a in repository)
        {
            descriptionHave = false;
            modelNameHave = false;
            modelFileHave = false;
            ColorHave = false;

            if (a.Description != null)
            {
                descriptionHave = true;
            }
            if (numOfKeyword == 1 && a.ModelName != null)
            {
                modelNameHave = true;
            }
            if (numOfKeyword == 1 && a.ModelFileName != null)
            {
                modelFileHave = true;
            }
            // The color name is checked only for codes other than 16 and -1 that the color library
            // knows.
            if (a.ColorCode != 16 && a.ColorCode != -1 && _colorLibrary.GetStudioColorForLDrawCode(a.ColorCode) != null)
            {
                ColorHave = true;
            }

            if (a.Description != null && descriptionHave == true)
            {
                if (a.DescriptionLowerCase.Contains(keyword) == false) descriptionHave = false;
                else
                {
                    // Splitting on the keyword gives one more piece than the number of
                    // occurrences, so Length <= count means fewer than count occurrences. Example:
                    // keyword "2" with count 2 in "plate 2 x 2" splits into 3 pieces, so the entry
                    // passes.
                    if (a.DescriptionLowerCase.Split(new string[] { keyword }, StringSplitOptions.None).Length <= count)
                    {
                        descriptionHave = false;
                    }
                }

                // keywordNumberMap holds counts for the whole query, not only for this word.
                if (descriptionHave == true)  //숫자인 경우. 6x4와 6x14 구분을 위한 조건 추가...
                {
                    descriptionHave = a.isValidForNumberCount(keywordNumberMap);
                }
            }

            if (a.ModelFileName != null && modelFileHave == true)
            {
                if (a.ModelFileName.Contains(keyword) == false) { modelFileHave = false; }
                else
                {
                    if (a.ModelFileName.Split(new string[] { keyword }, StringSplitOptions.None).Length <= count)
                    {
                        modelFileHave = false;
                    }
                }
            }
            if (a.ModelName != null && modelNameHave == true)
            {
                if (a.ModelName.Contains(keyword) == false)
                {
                    modelNameHave = false;
                }
                else
                {
                    if (a.ModelName.Split(new string[] { keyword }, StringSplitOptions.None).Length <= count)
                    {
                        modelNameHave = false;
                    }
                }
            }
            // The color passes on an exact name or any occurrence, regardless of count. For
            // example, "red" matches "dark red".
            if (ColorHave == true)
            {
                string colorName = _colorLibrary.GetStudioColorForLDrawCode(a.ColorCode).ColorName.ToLower();
                if (colorName.Equals(keyword) == false)
                {
                    if (colorName.Split(new string[] { keyword }, StringSplitOptions.None).Length <= 1)
                    {
                        ColorHave = false;
                    }
                }
            }

            // One matching field is enough for the entry to pass this word.
            if (modelFileHave == true || descriptionHave == true || modelNameHave == true || ColorHave == true)
                ret.Add(a);
        }

        return ret;
    }

    /// <summary>
    /// Builds the text that loadFromLocal reads: a header line, Index, SubIndex, the non-empty
    /// favorite lines, then one record per entry, all with CRLF line ends. Only one
    /// second-character flag fits in the header, so grouped wins over submodel, which wins over
    /// counting. A bucket with several of these flags reloads with only the highest one.
    /// </summary>
    public string WriteToString()
    {
        string ret = IsHavingColoredBricks ? PALETTE_FLAG0_COLORED : PALETTE_FLAG0_NON_COLORED;

        if (IsUsingGroupedBrick == true)
        {
            ret += PALETTE_FLAG1_GROUPED;
        }
        else if (IsASubmodelPalette == true)
        {
            ret += PALETTE_FLAG1_SUBMODEL;
        }
        else if (IsUsingBrickCounting == true)
        {
            ret += PALETTE_FLAG1_COUNTING;
        }
        else
        {
            ret += " ";
        }
        ret += bucketName + "\r\n";
        ret += Index + "\r\n";
        ret += SubIndex + "\r\n";

        if (FavoriteCategoryList_Shape.Count != 0)
        {
            ret += FAVORITE_SHAPE;
            foreach (int favorite_ID in FavoriteCategoryList_Shape)
            {
                ret += favorite_ID + ";";
            }

            ret += "\r\n";
        }

        if (FavoriteCategoryList_XP.Count != 0)
        {
            ret += FAVORITE_XP;
            foreach (KeyValuePair<int, int> favorite_ID in FavoriteCategoryList_XP)
            {
                ret += favorite_ID.Key + "," + favorite_ID.Value + ";";
            }

            ret += "\r\n";
        }

        if (FavoriteCategoryList_BL.Count != 0)
        {
            ret += FAVORITE_BL;
            foreach (KeyValuePair<int, int> favorite_ID in FavoriteCategoryList_BL)
            {
                ret += favorite_ID.Key + "," + favorite_ID.Value + ";";
            }

            ret += "\r\n";
        }

        if (FavoriteCategoryList_Color.Count != 0)
        {
            ret += FAVORITE_COLOR;
            foreach (int favorite_color in FavoriteCategoryList_Color)
            {
                ret += favorite_color + ";";
            }

            ret += "\r\n";
        }

        foreach (BucketItem item in AllBucketItemList)
        {
            ret += "0 " + item.ModelFileName + "\r\n";

            if (item.Description != null)
            {
                ret += "1 " + item.Description + "\r\n";
            }

            // A ColorCode of 16 gets no "2 " line, so on reload the entry keeps whatever code a
            // new BucketItem starts with. "3 " lines are never written.
            if (item.ColorCode != 16) { ret += "2 " + item.ColorCode + "\r\n"; }

            if (item.qty > 0)
            {
                ret += "4 " + item.qty + "\r\n";
            }

            if (item.IsPin == true)
            {
                ret += "5 Pin\r\n";
            }
        }
        // Producing the text marks the bucket unchanged.
        IsChanged = false;

        return ret;
    }
}
