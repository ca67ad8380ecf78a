/*
 * Keeps a count of how many parts of each name and color are in the loaded file's first submodel,
 * and rebuilds that count only when someone asks for it. Primitive add, remove and recolor
 * signals, a completed file load and a palette change only mark the counts stale and raise
 * OnChanged. The table is rebuilt on the next GetPartQuantity call, using the part-out service's
 * flattening. Initialize subscribes to the signals; Dispose drops the static Instance and the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using Script.Services;
using Script.Services.WantedLists;
using Zenject;
using Script.StudioZenject.Signals.Model;
using Studio.Application.Signals.FileState;

public class LoadedModelPartManager : IDisposable, IInitializable
{
    /// <summary>
    /// Points at the most recently constructed manager until Dispose clears it.
    /// </summary>
    public static LoadedModelPartManager Instance { get; private set; }

    private readonly ILoadedFileService _loadedFileService;
    private readonly IPartOutService _partOutService;
    private readonly Preferences _preferences;
    private readonly SignalBus _signalBus;

    /// <summary>
    /// Counts keyed by GenerateKey, so each part and color pair shares one entry; only ReloadAll
    /// fills it.
    /// </summary>
    private readonly Dictionary<string, int> _itemToQtyDic = new Dictionary<string, int>();
   
    private bool _isDirty;
    /// <summary>
    /// Setting true raises OnChanged every time, even when already dirty; setting false is silent,
    /// so the rebuild in ReloadAll notifies no one.
    /// </summary>
    private bool IsDirty
    {
        get
        {
            return _isDirty;
        }
        set
        {
            _isDirty = value;
            if (_isDirty)
            {
                NotifyEvent();
            }
        }
    }

    public LoadedModelPartManager(ILoadedFileService loadedFileService, IPartOutService partOutService, Preferences preferences, SignalBus signalBus)
    {
        Instance = this;
        _loadedFileService = loadedFileService;
        _partOutService = partOutService;
        _preferences = preferences;
        _signalBus = signalBus;
    }

    public event Action OnChanged;

    void AddEventListener()
    {
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleChangedActiveBuildingPaletteForInsert;
        _signalBus.Subscribe<PrimitivesAddedSignal>(HandlePrimitivesChanged);
        _signalBus.Subscribe<PrimitivesRemovedSignal>(HandlePrimitivesChanged);
        _signalBus.Subscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChanged);
        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleCompleteOpenModel);
    }

    void RemoveEventListener()
    {
        _preferences.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleChangedActiveBuildingPaletteForInsert;
        _signalBus.TryUnsubscribe<PrimitivesAddedSignal>(HandlePrimitivesChanged);
        _signalBus.TryUnsubscribe<PrimitivesRemovedSignal>(HandlePrimitivesChanged);
        _signalBus.TryUnsubscribe<PrimitivesColorChangedSignal>(HandlePrimitivesChanged);
        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleCompleteOpenModel);
    }

    /// <summary>
    /// Rebuilds first if stale; an unknown part or color gives 0, because TryGetValue leaves qty at
    /// its default.
    /// </summary>
    public int GetPartQuantity(string partName, int colorCode)
    {
        if (IsDirty)
        {
            ReloadAll();
        }
        int qty;
        _itemToQtyDic.TryGetValue(GenerateKey(partName, colorCode), out qty);
        return qty;
    }

    /// <summary>
    /// Joins name and color with an underscore, e.g. "partA" and 4 give "partA_4".
    /// </summary>
    private static string GenerateKey(string partName, int colorCode)
    {
        return string.Format("{0}_{1}", partName, colorCode);
    }

    private static string GenerateKey(LDrawPart part)
    {
        return GenerateKey(part.Model.OriginalFilenameIfExist, part.ColorCode);
    }

    void ReloadAll()
    {
        // While the first submodel is still loading, return without clearing the flag or the old
        // counts, so the next query tries again.
        if (!_loadedFileService.LoadedFile.SubModels[0].IsFullyLoaded)
        {
            return;
        }
        
        IsDirty = false;
        _itemToQtyDic.Clear();

        Dictionary<LDrawPart, int> itemToQtyDic;
        List<LDrawPart> lists;
        // The flattened list is not used; only the per-part totals are copied, each re-keyed by
        // file name and color.
        _partOutService.FlattenToListAndDictionary(_loadedFileService.LoadedFile.SubModels[0], out lists, out itemToQtyDic);
        foreach (var kvp in itemToQtyDic)
        {
            _itemToQtyDic.Add(GenerateKey(kvp.Key), kvp.Value);
        }
    }

    void HandleCompleteOpenModel()
    {
        IsDirty = true;
    }

    void HandleChangedActiveBuildingPaletteForInsert()
    {
        IsDirty = true;
    }

    void HandlePrimitivesChanged()
    {
        IsDirty = true;
    }

    void NotifyEvent()
    {
        if (OnChanged != null)
        {
            OnChanged();
        }
    }

    public void Initialize()
    {
        AddEventListener();
        // Covers a file that was already open before this manager started; otherwise the first
        // FileFullyLoadedSignal marks the counts dirty.
        if (_loadedFileService.LoadedFile != null)
        {
            ReloadAll();
        }
    }

    public void Dispose()
    {
        Instance = null;
        RemoveEventListener();
    }
}
