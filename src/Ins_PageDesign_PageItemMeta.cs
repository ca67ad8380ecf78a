/*
 * Wraps one page's Ins_PageItemData for the page-design UI. It relays the data's events and the
 * global page-background style event as its own events. The constructor builds one slot meta per
 * slot data entry. Page-level content metas are reconciled with the data whenever the data object
 * is swapped, the Contents container is replaced, or the data reports a content change.
 * Subscriptions follow the current data object, so Destroy must run before the meta is dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Script.InstructionMaker.DataV2;
using Script.InstructionMaker.PageDesign;

public class Ins_PageDesign_PageItemMeta
{
    
    public event Action OnLayoutChanged;
    public event Action OnSlotSizeChanged;
    public event Action OnBgChanged;
    public event Action OnLockChanged;
    public event Action OnSelectionStateChanged;
    public event Action OnChildStateChanged;
    public event Action OnContentItemsChanged;


    #region Property

    // model
    private Ins_PageItemData _pageItemData;

    // IContentItemData
    private Ins_PageDesign_ContentMetasNew _contentItemMetas;

    // ui
    private bool m_isSelected = false;



    /// <summary>
    /// Unsubscribes from the old object before subscribing to the new one, so the meta never
    /// listens to two pages. It then clears IsValid and reconciles content metas by reading the new
    /// value's ContentItemDataList.
    /// </summary>
    public Ins_PageItemData PageItemData
    {
        get { return _pageItemData; }
        set
        {
            if (_pageItemData == value) return;

            if(_pageItemData != null)
                RemoveEventHandler();

            _pageItemData = value;

            NotifyLayoutChanged();

            if (_pageItemData != null)
                AddEventHandler();

            UpdateContentItemsMetas();
        }
    }

    /// <summary>
    /// The getter creates an empty container on first read, so callers never get null. Assigning a
    /// different container reconciles it at once with the data.
    /// </summary>
    public Ins_PageDesign_ContentMetasNew Contents
    {
        get
        {
            if (_contentItemMetas == null)
                _contentItemMetas = new Ins_PageDesign_ContentMetasNew();
            return _contentItemMetas; 
        }
        set
        {
            if(_contentItemMetas == value) return;
            _contentItemMetas = value;
            UpdateContentItemsMetas();
        }
    }

    public List<Ins_PageDesign_SlotItemMeta> SlotMetaList
    {
        get { return m_slotMetaList; }
    }

    public int PageNum { get; set; }

    public bool IsValid { get; set; }

    public bool IsSelected
    {
        get => m_isSelected;
        set
        {
            if (m_isSelected == value)
                return;
            m_isSelected = value;
            NotifyChangedSelectionState();
        }
    }
    #endregion

    /// <summary>
    /// Setting PageItemData clears IsValid, and it is set back to true only after the slot metas
    /// exist. m_slotMetaList is usable here because its field initializer runs before the
    /// constructor body.
    /// </summary>
    public Ins_PageDesign_PageItemMeta(Ins_PageItemData pageItemData)
    {
        PageItemData = pageItemData;
        _pageItemData.CompactContentsItem();

        for (int i = 0; i < pageItemData.SlotDataList.Count; i++)
        {
            var slotItemMeta = new Ins_PageDesign_SlotItemMeta(pageItemData.SlotDataList[i]);
            slotItemMeta.ParentPageMeta = this;
            m_slotMetaList.Add(slotItemMeta);
        }

        IsValid = true;
    }

    

    /// <summary>
    /// Requires PageItemData to be non-null, because RemoveEventHandler dereferences it. The
    /// destroyed slot metas stay in SlotMetaList.
    /// </summary>
    public void Destroy()
    {
        RemoveEventHandler();
        foreach (var meta in m_slotMetaList)
        {
            meta.Destroy();
        }
        
    }


    private List<Ins_PageDesign_SlotItemMeta> m_slotMetaList = new List<Ins_PageDesign_SlotItemMeta>();

    #region Event Handler

    
    private void AddEventHandler()
    {
        
        _pageItemData.OnLayoutChanged += NotifyLayoutChanged;
        _pageItemData.OnSlotSizeChanged += NotifySlotSizeChanged;
        _pageItemData.OnBgChanged += NotifyBgChanged;
        _pageItemData.OnLockChanged += NotifyLockChanged;
        _pageItemData.OnContentItemChanged += UpdateContentItemsMetas;

        // Only pages using the global style listen to the style's background event.
        // NotifyBgChanged and NotifySlotSizeChanged re-check the flag and add or remove that
        // subscription.
        if (_pageItemData.IsUseGlobalStyle)
        {
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }
    }

    private void RemoveEventHandler()
    {                  
        _pageItemData.OnLayoutChanged -= NotifyLayoutChanged;
        _pageItemData.OnSlotSizeChanged -= NotifySlotSizeChanged;
        _pageItemData.OnBgChanged -= NotifyBgChanged;
        _pageItemData.OnLockChanged -= NotifyLockChanged;
        _pageItemData.OnContentItemChanged -= UpdateContentItemsMetas;

        if (_pageItemData.IsUseGlobalStyle)
        {
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }
                    
    }

    public void NotifyChildStateChanged()
    {
        OnChildStateChanged?.Invoke();
    }

    /// <summary>
    /// Only clears IsValid and raises no event.
    /// </summary>
    public void NotifyLayoutChanged()
    {
        IsValid = false;
    }

    public void NotifySlotSizeChanged()
    {
        // Step 이 가지고 있던 2D 프리뷰를 리셋한다.
        foreach (Ins_PageDesign_SlotItemMeta slotMeta in m_slotMetaList)
        {
            // Only content metas inside slots are scanned. Page-level Contents keep their cached
            // previews.
            foreach(Ins_IPageDesign_ContentItemMeta metaContent in slotMeta.Contents.ContentsList)
            {
                if(metaContent is Ins_PageDesign_StepItemMeta)
                    ((metaContent as Ins_PageDesign_StepItemMeta)).ClearCachedStepPreview();
            }
        }


        // 글로벌 스타일 사용여부에 따라 스타일의 슬롯 사이즈가 변경됩니다.
        if (_pageItemData.IsUseGlobalStyle)
        {
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }
        else
        {
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifySlotSizeChanged);
        }

        // NotifySlotSizeChanged 이벤트 전에 이벤트 핸들러를 지우거나 추가해 줘야 안전합니다.
        OnSlotSizeChanged?.Invoke();
        NotifyChildStateChanged();

    }

    public void NotifyBgChanged()
    {
        // 글로벌 스타일 사용여부에 따라 스타일의 배경 구독이 변경됩니다.
        if (_pageItemData.IsUseGlobalStyle)
        {
            EventDelegate.Add(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
        }
        else
        {
            EventDelegate.Remove(Ins_StyleData.onChangedPageBackground, NotifyBgChanged);
        }

        // OnBgChanged 이벤트 전에 이벤트 핸들러를 지우거나 추가해 줘야 안전합니다.
        OnBgChanged?.Invoke();
        NotifyChildStateChanged();
    }


    public void NotifyLockChanged()
    {
        OnLockChanged?.Invoke();
    }

    public void NotifyChangedSelectionState()
    {
        OnSelectionStateChanged?.Invoke();
    }

    public void NotifyContentItemsChanged()
    {
        OnContentItemsChanged?.Invoke();
    }

    #endregion


    private void UpdateContentItemsMetas()
    {
        // Example: the data holds A, B, C and the metas hold A, D. D is removed because its data
        // is gone, A is struck from the targets, and metas for B and C are added. Remove strikes
        // one entry per meta, so data listing A twice with one A meta still gets a second A meta.
        List<IContentItemData> createTargets = new List<IContentItemData>(PageItemData.ContentItemDataList);

        if (_contentItemMetas != null)
        {
            _contentItemMetas.ContentsList.RemoveAll(obj => PageItemData.ContentItemDataList.Contains(obj.ContentsItemData) == false);
            foreach (var meta in _contentItemMetas.ContentsList)
            {
                createTargets.Remove(meta.ContentsItemData);
            }
        }

        foreach (var createTarget in createTargets)
        {
            // Going through Contents creates the container if it is still null, so the first call
            // adds a meta for every item.
            Contents.AddContent(createTarget);
        }

        // Raised even when nothing was added or removed.
        NotifyContentItemsChanged();
    }

    public Ins_IPageDesign_ContentItemMeta AddContent(IContentItemData contentData)
    {
        return Contents.AddContent(contentData);
    }

    #region Validation 체크

    // 빈 페이지 또는 BOM만 있는 페이지인지 확인한다.
    public bool IsEmptyOrBOMPage()
    {
        // Stays true unless a non-BOM item is found. A page with no slots, or whose slot contents
        // are all null or empty, counts as true. Only slot contents are checked; page-level
        // Contents are ignored, unlike in IsEmptyPage.
        bool isEmptyOrBOMPage = true;

        // Content의 Type이 다른 것이 하나라도 존재하면 빈페이지기 아니므로 false를 반환
        foreach (var meta in SlotMetaList)
        {
            if (meta.Contents == null || meta.Contents.ContentsList.Count == 0)
                continue;

            for (int i = 0; i < meta.Contents.ContentsList.Count; i++)
            {
                // BOM Item이 존재할 경우 exception.
                if (!(meta.Contents.ContentsList[i] is Ins_PageDesign_BOMItemMeta))
                    return false;
            }
        }

        return isEmptyOrBOMPage;
    }


    // Empty 페이지인지 확인한다.
    public bool IsEmptyPage()
    {
        // True only when every slot's contents are null or empty and the page-level list is empty
        // too. The first non-empty slot ends the loop. Reading Contents creates its container if
        // it was null.
        bool isEmptyPage = true;

        // content가 존재하면 빈페이지기 아니므로 false
        foreach (var meta in SlotMetaList)
        {
            if (meta.Contents == null || meta.Contents.ContentsList.Count == 0)
                continue;

            isEmptyPage = false;
            {
                break;
            }
        }

        if (Contents.ContentsList.Count != 0)
        {
            isEmptyPage = false;
        }


        return isEmptyPage;
    }

    #endregion
}

/// <summary>
/// Zenject placeholder factory: Create takes a GameObject and returns an Ins_PageDesign_PageItem
/// built according to the container's binding for this factory.
/// </summary>
public class Ins_PageDesign_PageItem_Factory : Zenject.PlaceholderFactory<UnityEngine.GameObject, Ins_PageDesign_PageItem>
{
}
