/*
 * Lays out a bill of materials for the loaded model across one or more BOM page items. Part counts
 * for the loaded file's first submodel are flattened after a file load, on the next GetPartsList
 * call rather than at load time. Items sharing an ID are kept sorted by Index. UpdatePageListFor
 * sorts the whole part pool by the first item's order type and lets each item in turn take as many
 * parts as fit its content area, creating extra items when parts remain. Results are cached per
 * item until the counts are rebuilt or an item reports a change, and Initialize must run first to
 * subscribe to file signals and publish Instance.
 */
using System.Collections.Generic;
using Script;
using Script.InstructionMaker;
using Script.Services.WantedLists;
using Studio.Application.Signals.FileState;
using UnityEngine;
using Zenject;

public class BOMManager : IInitializable, System.IDisposable
{
    private readonly IFontManager _fontManager;
    private readonly BelleMex _belleMex;
    private readonly Script.Services.ILoadedFileService _loadedFileService;
    private readonly IPartOutService _partOutService;
    private readonly SignalBus _signalBus;
    /// <summary>
    /// Scratch list for the line of parts being placed by CalculatePartsListPerBOM. It is static,
    /// so all calls share it, and every path out of that method leaves it empty.
    /// </summary>
    private static readonly List<BOMManager.PartQuantity> s_CurrentLineList = new List<PartQuantity>();

    public BOMManager(IFontManager insFontManager, BelleMex belleMex, Script.Services.ILoadedFileService loadedFileService, IPartOutService partOutService, SignalBus signalBus)
    {
        _fontManager = insFontManager;
        _belleMex = belleMex;
        _loadedFileService = loadedFileService;
        _partOutService = partOutService;
        _signalBus = signalBus;
    }

    /// <summary>
    /// Set by Initialize and cleared by Dispose, so it is null outside that span.
    /// </summary>
    public static BOMManager Instance { get; private set; }

    /// <summary>
    /// Pre-increments, so each read is one above the previous. Register raises the counter to the
    /// largest registered ID, so after registering IDs 3 and 7 the next read returns 8.
    /// </summary>
    public int GenerateID { 
        get {
            idGenerator++;
            return idGenerator;
        }
    }

    /// <summary>
    /// Set when a file finishes loading. GetPartsList checks it and calls BuildBOM before reading
    /// any cached list.
    /// </summary>
    private bool IsNeedRebuildBOM { get; set; }

    /// <summary>
    /// A part with its count in the flattened model. Equality and hashing use only Part, so
    /// List.Remove of a PartQuantity removes the first entry for the same part whatever its
    /// quantity.
    /// </summary>
    public struct PartQuantity {
        public LDrawPart Part { get; }
        public int Quantity { get; }

        public PartQuantity(LDrawPart part, int quantity) {
            Part = part;
            Quantity = quantity;
        }

        public bool Equals(PartQuantity other)
        {
            return object.Equals(Part, other.Part);
        }

        public override bool Equals(object obj)
        {
            if (obj is PartQuantity partQuantity)
            {
                return Equals(partQuantity);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return (Part != null ? Part.GetHashCode() : 0);
        }
    }

    /// <summary>
    /// Parts placed on each BOM item. An entry exists only after that item has been laid out, and
    /// only BuildBOM and the onDataChanged handler set up in Register clear entries.
    /// </summary>
    private Dictionary<Ins_BOMItemData, List<PartQuantity>> m_bomDataToPartsListDic = new Dictionary<Ins_BOMItemData, List<PartQuantity>>();
    /// <summary>
    /// BOM items grouped by ID and kept sorted by Index, so position 0 holds the lowest Index and
    /// decides the sort order for the whole group.
    /// </summary>
    private Dictionary<int, List<Ins_BOMItemData>> m_idToBOMDataDic = new Dictionary<int, List<Ins_BOMItemData>>();

    /// <summary>
    /// Quantity of each distinct part in the loaded file's first submodel, filled by BuildBOM.
    /// Every layout starts from a copy of these values.
    /// </summary>
    private Dictionary<LDrawPart, PartQuantity> m_partToQtyDic = new Dictionary<LDrawPart, PartQuantity>();
    /// <summary>
    /// On a cache miss this lays out the whole group sharing bomData.ID, not just this item.
    /// Returns null when the item still has no entry, for instance when its ID was never
    /// registered, or when an item with a zero-width or zero-height content rect stopped the layout
    /// at or before it.
    /// </summary>
    public List<PartQuantity> GetPartsList(Ins_BOMItemData bomData)
    {
        if(IsNeedRebuildBOM) {
            BuildBOM();
        }
        if(!m_bomDataToPartsListDic.TryGetValue(bomData, out var ret)) {
            UpdatePageListFor(bomData.ID);
        }
        if(!m_bomDataToPartsListDic.TryGetValue(bomData, out ret))
        {
            ret = null;
        }
        return ret;
    }

    /// <summary>
    /// Returns the stored list itself, or null for an unknown ID, so later layouts that append
    /// overflow items or drop empty ones change what the caller holds.
    /// </summary>
    public List<Ins_BOMItemData> GetBomDataList(int id)
    {
        List<Ins_BOMItemData> ret = null;
        m_idToBOMDataDic.TryGetValue(id, out ret);
        return ret;
    }

    /// <summary>
    /// Does nothing for an unregistered ID. Items are handled in Index order, each taking parts
    /// from one shared pool, so an item's contents depend on every item before it.
    /// </summary>
    private void UpdatePageListFor(int id)
    { 
        if (!m_idToBOMDataDic.TryGetValue(id, out var dataList))
        {
            return;
        }
        var sortedParts = new List<PartQuantity>();
        sortedParts.AddRange(m_partToQtyDic.Values);
        if(dataList.Count > 0)
        {
            // Only the first item's order type applies to the group. Any other order type keeps
            // the dictionary's enumeration order.
            switch(dataList[0].OrderType)
            {
                case Ins_BOMItemData.OrderT.Color_Size_Ascending:
                {
                    sortedParts.Sort((x, y) => {
                        // Keys in turn are color type, color group, brightness, color code, then
                        // bounds size. Brightness differences are scaled by 100 and truncated, so
                        // a gap under 0.01 falls through to the color code. Sizes are truncated
                        // too, so 3.9 and 3.2 tie and keep no defined order, since List.Sort is
                        // unstable.
                        var ret = (int)x.Part.LDrawColor.ColorType - (int)y.Part.LDrawColor.ColorType;
                        if (ret != 0) { return ret; }
                        ret = x.Part.LDrawColor.ColorGroupIndex - y.Part.LDrawColor.ColorGroupIndex;
                        if (ret != 0) { return ret; }
                        ret = (int)((x.Part.LDrawColor.Brightness - y.Part.LDrawColor.Brightness) * 100);
                        if (ret != 0) { return ret; }
                        ret = x.Part.ColorCode - y.Part.ColorCode;
                        if (ret != 0) { return ret; }
                        ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        return ret;
                    });
                    break;
                }
                case Ins_BOMItemData.OrderT.Color_Size_Descending:
                {
                    sortedParts.Sort((x, y) => {
                        var ret = (int)x.Part.LDrawColor.ColorType - (int)y.Part.LDrawColor.ColorType;
                        if (ret != 0) { return ret; }
                        ret = x.Part.LDrawColor.ColorGroupIndex - y.Part.LDrawColor.ColorGroupIndex;
                        if (ret != 0) { return ret; }
                        ret = (int)((x.Part.LDrawColor.Brightness - y.Part.LDrawColor.Brightness) * 100);
                        if (ret != 0) { return ret; }
                        ret = x.Part.ColorCode - y.Part.ColorCode;
                        if (ret != 0) { return ret; }
                        ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        // Only the final size key is negated, so color keys stay ascending and the
                        // descending order applies within a color only.
                        return -ret;
                    });
                    break;
                }
                case Ins_BOMItemData.OrderT.Part_Size_Ascending:
                {
                    // Parts with PartInfo come first, ordered by category index then size. Parts
                    // without it follow, ordered by size alone, and size gaps below 1 truncate to
                    // a tie.
                    sortedParts.Sort((x, y) => {
                        var ret = 0;
                        if(x.Part.Model.PartInfo != null && y.Part.Model.PartInfo != null)
                        {
                            ret = x.Part.Model.PartInfo.BLCategoryIndex.CompareTo(y.Part.Model.PartInfo.BLCategoryIndex);
                            if (ret != 0) { return ret; }
                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }
                        else
                        {
                            if(x.Part.Model.PartInfo != null) { return -1; }
                            if(y.Part.Model.PartInfo != null) { return 1; }
                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }
                        return ret;
                    });
                    break;
                }
                case Ins_BOMItemData.OrderT.Part_Size_Descending:
                {
                    sortedParts.Sort((x, y) => {
                        var ret = 0;
                        if(x.Part.Model.PartInfo != null && y.Part.Model.PartInfo != null)
                        {
                            ret = x.Part.Model.PartInfo.BLCategoryIndex.CompareTo(y.Part.Model.PartInfo.BLCategoryIndex);
                            if (ret != 0) { return ret; }
                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }
                        else
                        {
                            if(x.Part.Model.PartInfo != null) { return -1; }
                            if(y.Part.Model.PartInfo != null) { return 1; }
                            ret = (int)(x.Part.Model.Bounds.size.magnitude - y.Part.Model.Bounds.size.magnitude);
                        }
                        // Only the size comparison reaches this negation. The category comparison
                        // and the missing-PartInfo cases return earlier, so they stay ascending.
                        return -ret; 
                    });
                    break;
                }
            }
        }

        List<PartQuantity> sortedPartsList = null;
        foreach(var dt in dataList)
        {
            // An item that is already cached removes its parts from the pool, so later items do
            // not repeat them.
            if(m_bomDataToPartsListDic.TryGetValue(dt, out sortedPartsList))
            {
                foreach(var pt in sortedPartsList)
                {
                    sortedParts.Remove(pt);
                }
            }
            else {
                // Stopping here leaves this and every later item uncached and skips both the
                // overflow items and the pruning below, so GetPartsList returns null for those
                // items.
                if(dt.ContentRect.width == 0 || dt.ContentRect.height == 0) {
                    // Return when contentRect is incompleted.
                    return;
                }
                // Lays the item out and removes the placed parts from sortedParts.
                UpdatePartsListPerBOM(sortedParts, dt);
            }
        }
        // Leftover parts get new items cloned from the last one, with Index last+1, last+2 and so
        // on. A last Index of 4 with two pages of leftovers gives items 5 and 6. The loop ends
        // because each layout of a non-empty pool places at least its first part.
        if(dataList.Count > 0 && sortedParts.Count > 0) {
            var backBomData = dataList[dataList.Count - 1];
            backBomData.IsHasNewlyAddedFollowingBOMData = true;
            var bomIdx = 1;
            while(sortedParts.Count > 0) {
                var newBom = new Ins_BOMItemData(backBomData);
                newBom.Index = backBomData.Index + bomIdx;
                // Register adds the clone to the list for its ID, sorts that list by Index, and
                // raises the ID counter.
                Register(newBom);
                UpdatePartsListPerBOM(sortedParts, newBom);
                bomIdx++;
            }
        }
        // Drops items that got no parts, which are items reached after the pool ran out. They keep
        // their empty cache entry. Every item still in the list has an entry here, because the
        // early return above exits before this line.
        dataList.RemoveAll(obj => m_bomDataToPartsListDic[obj].Count == 0);
    }

    /// <summary>
    /// Dictionary.Add throws if the item is already cached, so callers pass only items without an
    /// entry.
    /// </summary>
    private void UpdatePartsListPerBOM(List<PartQuantity> partList, Ins_BOMItemData bomData)
    {
        var bomResult = CalculatePartsListPerBOM(_fontManager, TextureSizeManager.Instance, partList, bomData);
        m_bomDataToPartsListDic.Add(bomData, bomResult);
    }

    /// <summary>
    /// Fills one item's content area from the front of partList, wrapping to a new line when a line
    /// is full and stopping when a line would not fit. Placed parts are removed from partList and
    /// returned in order. IsShownAsRow swaps the two axes, so the same code fills the other
    /// direction.
    /// </summary>
    public static List<PartQuantity> CalculatePartsListPerBOM(IFontManager fontManager, ITextureSizeCalculator textureSizeCalculator, List<PartQuantity> partList, Ins_BOMItemData bomData)
    {
        var isShownPartNo = bomData.IdStyle;
        var idStrCount = 1;
        // Number of font-height lines reserved under each part image, according to the ID style
        // shown in its label.
        switch(isShownPartNo)
        {
            case Ins_BOMItemData.IdStyleT.DoNotShow:
                idStrCount = 1;
                break;
            case Ins_BOMItemData.IdStyleT.ElementID:
                idStrCount = 2;
                break;
            case Ins_BOMItemData.IdStyleT.ItemNo_ColorCode:
                idStrCount = 2;
                break;
            case Ins_BOMItemData.IdStyleT.ItemNo_ColorName:
                idStrCount = 3;
                break;
            default:
                idStrCount = 1;
                break;
        }
        var addedHeight = Ins_FontManager.ConvertFontSizePointsToPixels(bomData.FontSize) * idStrCount;

        var partsSize = new List<PartQuantity>();
        var partMargin = Ins_StyleHelper.LengthUnit.ConvertUnits(bomData.MarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels);
        var rowMargin = bomData.IsShownAsRow ? partMargin.y : partMargin.x;
        var columnMargin = bomData.IsShownAsRow ? partMargin.x : partMargin.y;
        // Padding is read as left, right, top and bottom from x, y, z and w.
        var paddingVec = Ins_StyleHelper.LengthUnit.ConvertUnits(bomData.PaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels);
        var paddingLeft = paddingVec.x;
        var paddingRight = paddingVec.y;
        var paddingTop = paddingVec.z;
        var paddingBottom = paddingVec.w;
        // Usable area inside the padding. maxHeight is the length of one line, and maxWidth is the
        // room for stacking lines.
        var width = bomData.ContentRect.width - (paddingLeft + paddingRight);
        var height = bomData.ContentRect.height - (paddingTop + paddingBottom);
        var maxWidth = bomData.IsShownAsRow ? height : width;
        var maxHeight = bomData.IsShownAsRow ? width : height;
        var model_scale = Ins_PageDesign_BOMItem.BOMItemScaleBase * bomData.ItemScale;
        var large_model_scale = bomData.EnableLargeBrickScale ? model_scale * bomData.LargeBrickScale : model_scale;

        s_CurrentLineList.Clear();
        var extendedHeight = 0f;
        var extendedWidth = 0f;
        var curRowHeight = 0f;
        for (var i = 0; i < partList.Count; i++)
        {
            var curPart = partList[i];
            var lPart = curPart.Part;
            var isLargePart = Ins_PageDesign_BOMItem.IsLargePart(lPart);
            // With separate large-part pages, a large part is placed only as the first part of an
            // item. If it is met later it ends the item before it, and if it is met first it is
            // placed alone by the check after Add.
            if(isLargePart && bomData.EnableLargeBrickSeparatePage && i > 0)
            {
                break;
            }
            var part_scale = isLargePart ? large_model_scale : model_scale;
            var partSize = textureSizeCalculator.GetSize(lPart, part_scale);
            // The cell is at least the image width plus 8 and at least FontSize × (digits in
            // quantity + 1). A quantity of 12 gives log10 ≈ 1.08, floored to 1, so the width is 3
            // × FontSize. The measured label width can widen it further.
            var textureWidth = Mathf.Max((int)partSize.x + 8, bomData.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(curPart.Quantity))));
            textureWidth = Mathf.Max(textureWidth, fontManager.GetTextWidth(Ins_PageDesign_BOMItem_PartItem.GetLabel(bomData.IdStyle, lPart), bomData.FontFamilty, bomData.FontStyle, bomData.FontSize));
            var rect = new Vector2(textureWidth, partSize.y + 8 + addedHeight);
            var curRowWidth = bomData.IsShownAsRow ? rect.y : rect.x;
            var curColumnHeight = bomData.IsShownAsRow ? rect.x : rect.y;

            // Wraps when this part would overrun the line. The i > 0 test here and partsSize.Count
            // > 0 below make the first part always placed, even if it is larger than the area.
            // Margin is added after every part, so with a line length of 100, margin 10 and parts
            // 40 long, two fit (0→50→100) and the third wraps.
            if (extendedWidth + curColumnHeight > maxHeight && i > 0)
            {
                extendedHeight += (curRowHeight + rowMargin);
                extendedWidth = 0f;
                curRowHeight = 0f;
                partsSize.AddRange(s_CurrentLineList);
                s_CurrentLineList.Clear();
            }

            // Completed lines stay. The unfinished line's parts, this one included, are dropped
            // and remain in partList for the next item.
            if (extendedHeight + curRowWidth > maxWidth && partsSize.Count > 0)
            {
                s_CurrentLineList.Clear();
                break; // do not add
            }

            extendedWidth += (curColumnHeight + columnMargin);
            // A line is as deep as its deepest part.
            curRowHeight = Mathf.Max(curRowHeight, curRowWidth);
            s_CurrentLineList.Add(curPart);
            if(isLargePart && bomData.EnableLargeBrickSeparatePage) {
                break;
            }
        }
        // Commits the last line when the loop ended without an overflow.
        if (s_CurrentLineList.Count > 0)
        {
            partsSize.AddRange(s_CurrentLineList);
            s_CurrentLineList.Clear();
        }

        // Removal matches by part, see PartQuantity.
        foreach(var size in partsSize)
        {
            partList.Remove(size);
        }
        bomData.NotifyPartsListChanged();
        return partsSize;
    }

    /// <summary>
    /// Forgets every registered group when a file starts loading. Their cached lists stay until
    /// BuildBOM clears the cache.
    /// </summary>
    private void HandlePrepareOpenModel()
    {
        m_idToBOMDataDic.Clear();
    }

    /// <summary>
    /// Only flags the rebuild. The work happens on the next GetPartsList.
    /// </summary>
    private void HandleCompleteOpenModel()
    {
        IsNeedRebuildBOM = true;
    }

    /// <summary>
    /// The flag is cleared before the null check, so with no loaded file the counts stay empty
    /// until the next load and the per-item cache is left as it was.
    /// </summary>
    private void BuildBOM()
    {
        IsNeedRebuildBOM = false;
        m_partToQtyDic.Clear();
        if(_loadedFileService.LoadedFile == null) {
            return;
        }

        _partOutService.FlattenToListAndDictionary(_loadedFileService.LoadedFile.SubModels[0], out var partList, out var partToQtyDic);
        foreach (var item in partToQtyDic)
        {
            m_partToQtyDic.Add(item.Key, new PartQuantity(item.Key, item.Value));
        }
        m_bomDataToPartsListDic.Clear();
        _signalBus.Fire(new Studio.Application.Signals.ContextSignal() { Context = this });
    }

    /// <summary>
    /// Adds the item to its ID's group and re-sorts the group by Index. Each call also subscribes a
    /// handler that, on change, drops cached lists for the group's entries at list positions
    /// data.Index onward, so those are laid out again. Registering the same item twice adds it
    /// twice and subscribes twice.
    /// </summary>
    public void Register(Ins_BOMItemData data)
    {
        if(!m_idToBOMDataDic.TryGetValue(data.ID, out var bomDataList))
        {
            bomDataList = new List<Ins_BOMItemData>();
            m_idToBOMDataDic.Add(data.ID, bomDataList);
        }
        
        bomDataList.Add(data);
        bomDataList.Sort((Ins_BOMItemData x, Ins_BOMItemData y) => {
            return x.Index - y.Index;
        });
        data.onDataChanged += () => {
            if(m_idToBOMDataDic.TryGetValue(data.ID, out bomDataList)){
                for(var i = data.Index; i< bomDataList.Count; i++)
                {
                    m_bomDataToPartsListDic.Remove(bomDataList[i]);
                }
            }
        };

        idGenerator = Mathf.Max(data.ID, idGenerator);
    }

    /// <summary>
    /// Removes the group only. Cached part lists for its items remain until BuildBOM clears them.
    /// </summary>
    public void UnRegister(int id)
    {
        if (m_idToBOMDataDic.ContainsKey(id))
        {
            m_idToBOMDataDic.Remove(id);
        }
    }

    private int idGenerator;

    /// <summary>
    /// The direct HandleCompleteOpenModel call makes the first GetPartsList build the counts even
    /// if no load signal arrives after startup.
    /// </summary>
    public void Initialize()
    {
        _signalBus.Subscribe<FileLoadingSignal>(HandlePrepareOpenModel);
        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleCompleteOpenModel);
        Instance = this;
        HandleCompleteOpenModel();
    }

    public void Dispose()
    {
        _signalBus.TryUnsubscribe<FileLoadingSignal>(HandlePrepareOpenModel);
        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleCompleteOpenModel);
        Instance = null;
    }
}
