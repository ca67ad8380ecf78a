/*
 * Holds one page of the instruction document: its layout template, the ordered slots that fill it,
 * the resize bars between those slots and the page's own style. Each style property reads the
 * shared StyleData of ParentInsData while IsUseGlobalStyle is true and its own field otherwise.
 * Any style setter first switches the page to its own style, which copies the global values in.
 * UpdateSlotLayout grows the slot list to the template's count and links each slot's four sides to
 * indexes in ResizebarList. InitWithXml and WriteToXml load and save the page, its bars, its style
 * when local, and its slots as child elements. Changes reach listeners through five events, and
 * the page listens to the document's content item collection until Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Script.InstructionMaker.DataV2;
using Studio.Application.Utility;
using UnityEngine;
using Zenject;

/// <summary>
/// 페이지에 대한 데이터를 담는 클래스
/// - 페이지 템플릿, 스타일, 슬롯 정보 관리
/// </summary>
public class Ins_PageItemData : GUIDBasedItemDataBase, IDisposable, IXMLInitializable, IXMLWritable
{
    /// <summary>
    /// Zenject factory that builds a page from its parent Ins_InsData, which becomes the
    /// constructor argument below.
    /// </summary>
    public class Factory : PlaceholderFactory<Ins_InsData, Ins_PageItemData>
    {
        
    }

    /// <summary>
    /// Raised by every page style setter except slot spacing, and only when the stored value
    /// actually changed.
    /// </summary>
    public event Action OnBgChanged;
    /// <summary>
    /// Raised when Template or CustomLayoutId changes, and at the end of UpdateSlotLayout when it
    /// runs in update mode.
    /// </summary>
    public event Action OnLayoutChanged;
    /// <summary>
    /// Raised only by the IsLocked setter, including when InitWithXml restores the lock state.
    /// </summary>
    public event Action OnLockChanged;
    /// <summary>
    /// Raised when the page switches between global and local style and when the local slot spacing
    /// changes.
    /// </summary>
    public event Action OnSlotSizeChanged;
    
    /// <summary>
    /// Raised only for content items whose ParentGUID is this page's GUID, not for items parented
    /// to a step inside a slot.
    /// </summary>
    public event Action OnContentItemChanged;
    
    /// <summary>
    /// Element name used by WriteToXml for the page node.
    /// </summary>
    public const string NodeName = "Page";
        
    /// <summary>
    /// XML attribute names for the page element; InitWithXml and WriteToXml must use the same
    /// strings, so renaming one makes saved pages lose that value on load.
    /// </summary>
    private const string k_TemplateAttributeName = "template";
    private const string k_CustomLayoutIdAttributeName = "customLayoutId";
    private const string k_ResizeBarsAttributeName = "resizeBars";
    private const string k_IsLockedAttributeName = "IsLocked";
    private const string k_IsUseBgColorAttributeName = "IsUseBgColor";
    private const string k_BgColorAttributeName = "BgColor";
    private const string k_BgImageAttributeName = "BgImage";
    private const string k_BgImageDisplayTAttributeName = "BgImageDisplayT";
    private const string k_BgImageScaleAttributeName = "BgImageScale";
    private const string k_IsUseBorderAttributeName = "IsUseBorder";
    private const string k_BorderColorAttributeName = "BorderColor";
    private const string k_BorderThicknessAttributeName = "BorderThickness";
    private const string k_BorderRadiusAttributeName = "BorderRadius";
    private const string k_IsUseLineSeparator_ColumnsAttributeName = "IsUseLineSeparatorColumns";
    private const string k_IsUseLineSeparator_RowsAttributeName = "IsUseLineSeparatorRows";
    /// <summary>
    /// The stored spelling of these two attribute names is part of the saved format, so it has to
    /// stay as it is for existing files to load.
    /// </summary>
    private const string k_LineSeparatorColorAttributeName = "LineSeperatorColor";
    private const string k_LineSeparatorThicknessAttributeName = "LineSeperatorThickness";
    private const string k_SlotSpacingInMiliAttributeName = "SlotSpacing";

    #region Fields

    /// <summary>
    /// Local background image bytes; the PageBgImageData getter returns them only while the page
    /// uses its own style and its own background flag is on.
    /// </summary>
    private byte[] _bgImageData;

    /// <summary>
    /// The local style fields below hold their defaults until the page leaves global style, at
    /// which point RevertToGlobal overwrites them with the global values.
    /// </summary>
    private Color m_bgColor = Color.white;

    private Ins_ImageDisplayT m_bgImageDisplayType;

    private float m_bgImageScale = 1f;

    private Color m_borderColor = Color.black;

    private int m_borderRadius;

    private int m_borderThickness;
    
    private string m_customLayoutId; // Custom 경우 사용되는 페이지 레이아웃 ID
    
    private bool m_isUseLineSeparator_Columns;
        
    private bool m_isUseLineSeparator_Rows;

    private int m_lineSeparatorThickness;

    /// <summary>
    /// Local line separator color, read through PageLineSeparatorColor while the page is not using
    /// global style.
    /// </summary>
    public Color m_lineSepratorColor;
    
    private bool m_locked;
    
    /// <summary>
    /// Resize bars shared by the slots; a slot side refers to one of them by its index, so
    /// reordering or removing entries changes which bar each slot follows.
    /// </summary>
    private List<Ins_PageItemData_ResizeBar> m_resizeBarList; // 페이지의 ResizeBar 리스트

    private List<Ins_SlotItemData> m_slotDataList; // 페이지의 SlotData 리스트
    
    /// <summary>
    /// Local slot spacing, kept in millimeters whatever unit the UI shows.
    /// </summary>
    private Vector2 m_slotSpacingInMili;

    private Ins_PageDesign_TemplateT m_template = Ins_PageDesign_TemplateT.OneByOne;

    private bool m_useBackground = true;

    private bool m_useBorder = true;

    /// <summary>
    /// Starts true, so a new page takes all its style from ParentInsData.StyleData until a style
    /// setter is used.
    /// </summary>
    private bool m_useGlobalStyle = true;
    
    #endregion Fields

    /// <summary>
    /// ParentInsData has to be set before anything else, because every style getter and the content
    /// item subscription go through it.
    /// </summary>
    public Ins_PageItemData(Ins_InsData parentInsData)
    {
        ParentInsData = parentInsData;
        m_slotDataList = new List<Ins_SlotItemData>();
        m_resizeBarList = new List<Ins_PageItemData_ResizeBar>();
        // The collection's event holds a reference to this page from here on; Dispose removes the
        // handler.
        ParentInsData.ContentItemCollectionData.OnContentItemChanged += HandleContentItemCollectionChanged;
    }
    
    /// <summary>
    /// Builds the page's content items in two passes: the items whose parent is the page GUID, then
    /// for each step slot the items whose parent is that slot's step GUID, appended in slot order.
    /// </summary>
    public List<IContentItemData> ContentItemDataList
    {
        get
        {
            // When the collection has no entry for this page, the result starts from an empty list
            // so that step items can still be added.
            if (!ParentInsData.ContentItemCollectionData.TryGetAllContentItemsForParent(GUID, out List<IContentItemData> allContentItem))
                allContentItem = new List<IContentItemData>();

            // 바로 페이지 아래에 있는 ContetnItem 처리
            
            // StepSlot에 속한 ContetnItem 처리
            // ContentItemCollectionData의 파라미터로 StepSlot의 GUID를 주었을 때 생기는 문제를 해결하기 위해서 StepItemData의 GUID로 지정한다.
            foreach (var slot in SlotDataList)
            {
                // Non-step slots add nothing here, and a step slot without an entry in the
                // collection is skipped.
                if (slot.IsForStep && ParentInsData.ContentItemCollectionData.TryGetAllContentItemsForParent(slot.StepItemData.GUID, out var stepContentItems))
                {
                    allContentItem.AddRange(stepContentItems);
                }
            }
            
            return allContentItem;
        }
    }

    /// <summary>
    /// 해당 페이지의 상위 data, 전체 페이지에 대한 InsData를 담고 있는 클래스
    /// </summary>
    public Ins_InsData ParentInsData { get; set; }

    #region Properties

    /// <summary>
    /// 페이지의 레이아웃
    /// </summary>
    public Ins_PageDesign_TemplateT Template
    {
        get { return m_template; }
        // Equal values return early, so assigning the current template raises no layout event; the
        // slots and bars are not rebuilt here and that takes a separate UpdateSlotLayout call.
        set
        {
            if (m_template == value)
                return;

            m_template = value;

            NotifyLayoutChanged();
        }
    }

    /// <summary>
    /// 존재하는 Custom Layout 데이터의 ID값
    /// </summary>
    public string CustomLayoutId
    {
        get { return m_customLayoutId; }
        // Plain string equality, so null and an empty string count as different values and
        // switching between them raises OnLayoutChanged.
        set
        {
            if (m_customLayoutId == value)
                return;

            m_customLayoutId = value;

            NotifyLayoutChanged();
        }
    }

    /// <summary>
    /// 전역 스타일 상속 여부
    /// </summary>
    public bool IsUseGlobalStyle
    {
        get { return m_useGlobalStyle; }
        // This flag is what every style getter checks before choosing between StyleData and the
        // local fields.
        set
        {
            if (m_useGlobalStyle == value) 
                return;
            
            // The field is set before RevertToGlobal runs; the style setters it calls then see the
            // flag already false and return early from their own switch, so there is no recursion.
            m_useGlobalStyle = value;
            // Turning global style off copies the current global values into the local fields, so
            // the page looks the same until something is edited; turning it on leaves the local
            // fields as they are.
            if (!m_useGlobalStyle)
                RevertToGlobal(false);
            // Raised on both directions of the switch, since the effective slot spacing may change
            // either way.
            NotifySlotSizeChanged();
        }
    }

    /// <summary>
    /// 페이지 단위의 배경 사용 여부
    /// </summary>
    public bool IsPageUseBgColor
    {
        get
        {
            // The same pattern repeats in every style getter below: global value while
            // IsUseGlobalStyle is true, local field otherwise.
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseBgColor;
            }
            return m_useBackground;
        }
        set
        {
            // Every style setter switches the page to local style first; on a page that was global
            // this copies all global values in and raises OnSlotSizeChanged before the new value
            // is stored.
            IsUseGlobalStyle = false;
            // Compares against the getter, which now reads the local field because the page was
            // just switched to local style.
            if (IsPageUseBgColor == value) 
                return;
            
            m_useBackground = value;
            
            NotifyBGChanged();
        }
    }
    
    /// <summary>
    /// 페이지 단위의 테두리 적용 여부
    /// </summary>
    public bool IsPageUseBorder
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseBorder;
            }
            return m_useBorder;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (IsPageUseBorder == value) 
                return;
            
            m_useBorder = value;
            
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// 페이지 배경 색상
    /// </summary>
    public Color PageBgColor
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgColor;
            }
            return m_bgColor;
        }
        set
        {
            IsUseGlobalStyle = false;
            // This and the later setters compare against the field directly, which gives the same
            // result here because the page is local by this point.
            if (m_bgColor == value) 
                return;
            
            m_bgColor = value;
            
            NotifyBGChanged();
        }
    }
    
    /// <summary>
    /// 페이지 배경이미지 Id
    /// </summary>
    public string PageBgImageId { get; set; }

    /// <summary>
    /// 페이지 배경이미지 데이터
    /// </summary>
    public byte[] PageBgImageData
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgImageData;
            }
            // With the background flag off the local image is hidden and null is returned, even
            // though the bytes stay in the field.
            return IsPageUseBgColor ? _bgImageData : null;
        }
        set
        {
            IsUseGlobalStyle = false;
            // Arrays are compared by reference, so assigning a new array with the same bytes still
            // stores it and raises OnBgChanged.
            if (_bgImageData == value) 
                return;
            
            _bgImageData = value;

            NotifyBGChanged();
        }
    }

    /// <summary>
    /// 페이지의 배경이미지 표시형식
    /// </summary>
    public Ins_ImageDisplayT PageBgImageDisplayType
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgImageDisplayType;
            }
            return m_bgImageDisplayType;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_bgImageDisplayType == value) 
                return;
            
            m_bgImageDisplayType = value;
            
            NotifyBGChanged();
        }
    }
    
    /// <summary>
    /// 페이지 배경이미지 배율
    /// </summary>
    public float PageBgImageScale
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBgImageScale;
            }
            return m_bgImageScale;
        }
        set
        {
            IsUseGlobalStyle = false;
            // Exact float comparison; a value that differs only by rounding still counts as a
            // change and raises OnBgChanged.
            if (m_bgImageScale == value) 
                return;
            
            m_bgImageScale = value;
            
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// 페이지 테두리 색상
    /// </summary>
    public Color PageBorderColor
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBorderColor;
            }
            return m_borderColor;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_borderColor == value) 
                return;
            
            m_borderColor = value;
            
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// 페이지 테두리 굵기
    /// </summary>
    public int PageBorderThickness
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBorderThickness;
            }
            return m_borderThickness;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_borderThickness == value) 
                return;
            
            m_borderThickness = value;
            
            NotifyBGChanged();
        }
    }
    
    /// <summary>
    /// 페이지 모서리 굽은 정도
    /// </summary>
    public int PageBorderRadius
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageBorderRadius;
            }
            return m_borderRadius;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_borderRadius == value) 
                return;
            
            m_borderRadius = value;
            
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// 페이지의 세로(|||) 구분선 적용 여부
    /// </summary>
    public bool IsPageUseLineSeparator_Columns
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseLineSeparator_Columns;
            }
            return m_isUseLineSeparator_Columns;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_isUseLineSeparator_Columns == value) 
                return;

            m_isUseLineSeparator_Columns = value;
            
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// 페이지의 가로(ㄴㄴㄴ) 구분선 적용 여부
    /// </summary>
    public bool IsPageUseLineSeparator_Rows
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.IsPageUseLineSeparator_Rows;
            }
            return m_isUseLineSeparator_Rows;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_isUseLineSeparator_Rows == value) 
                return;
            
            m_isUseLineSeparator_Rows = value;
            
            NotifyBGChanged();
        }
    }

    /// <summary>
    /// 페이지 구분선(Separator) 색상
    /// </summary>
    public Color PageLineSeparatorColor        
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageLineSeparatorColor;
            }
            return m_lineSepratorColor;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_lineSepratorColor == value) 
                return;
            
            m_lineSepratorColor = value;
            
            NotifyBGChanged();
        }
    }
    
    /// <summary>
    /// 페이지 구분선(Separator) 굵기
    /// </summary>
    public int PageLineSeparatorThickness        
    {
        get
        {
            if (IsUseGlobalStyle)
            {
                return ParentInsData.StyleData.PageLineSeparatorThickness;
            }
            return m_lineSeparatorThickness;
        }
        set
        {
            IsUseGlobalStyle = false;
            if (m_lineSeparatorThickness == value) 
                return;
            
            m_lineSeparatorThickness = value;
            
            NotifyBGChanged();
        }
    }
        
    /// <summary>
    /// 페이지 슬롯 간격 (px/mm)
    /// </summary>
    public Vector2 PageSlotSpacingInMili
    {
        get 
        {
            if (IsUseGlobalStyle) 
            {
                return ParentInsData.StyleData.PageSlotSpacingInMili;
            }
            return m_slotSpacingInMili;
        }
        set 
        {
            // Like the other style setters this makes the page local, but a change raises
            // OnSlotSizeChanged instead of OnBgChanged.
            IsUseGlobalStyle = false;
            if (m_slotSpacingInMili == value) 
                return;
            
            m_slotSpacingInMili = value;
            NotifySlotSizeChanged();
        }
    }

    /// <summary>
    /// 상속 설정의 영향을 받지 않는 저장값
    /// </summary>
    public Ins_StyleHelper.LengthUnitT PageSlotSpacingUnit
    {
        // Reads and writes the unit stored on the shared StyleData, so the value is the same for
        // every page of the document and no event of this page is raised.
        get
        {
            return ParentInsData.StyleData.PaddingUnit;
        }
        set
        {
            if (ParentInsData.StyleData.PaddingUnit == value) 
                return;
            
            ParentInsData.StyleData.PaddingUnit = value;
        }
    }
    
    /// <summary>
    /// 잠금 여부
    /// </summary>
    public bool IsLocked
    {
        // Lock state is per page and not part of the global style.
        get{ return m_locked;}
        set
        {
            if(m_locked == value)
                return;
            
            m_locked = value;
            
            OnLockChanged?.Invoke();
        }
    }
    
    /// <summary>
    /// 해당 페이지의 SlotData를 리스트로 반환
    /// </summary>
    public List<Ins_SlotItemData> SlotDataList { get { return m_slotDataList; } }

    /// <summary>
    /// ResizebarList
    /// </summary>
    public List<Ins_PageItemData_ResizeBar> ResizebarList { get { return m_resizeBarList; } }

    /// <summary>
    /// True when the page has no slots or more than one, or exactly one slot that is already for a
    /// step. For example, zero slots gives true, one slot with IsForStep false gives false, and
    /// three slots gives true.
    /// </summary>
    public bool CanHaveStep
    {
        get
        {
            return (m_slotDataList.Count == 1 && m_slotDataList[0].IsForStep) || m_slotDataList.Count != 1;
        }
    }

    public bool CanApplyTemplate
    {
        get
        {
            // A locked page never accepts a template, whatever its slots hold.
            return !IsLocked && CanHaveStep;
        }
    }

    /// <summary>
    /// Slot count that the current template asks for, with CustomLayoutId passed along so that
    /// custom layouts can report their own count.
    /// </summary>
    public int GetNumSlotsOfTemplate => Template.NumSubItems(CustomLayoutId);

    /// <summary>
    /// True when no slot has a StepItemData, which includes a page with no slots at all.
    /// </summary>
    public bool IsNonStepPage
    {
        get
        {
            foreach (var slotItemData in m_slotDataList)
            {
                if (slotItemData.StepItemData != null)
                {
                    return false;
                }
            }
            return true;
        }
    }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Counts the slots whose IsEmptySlot is false; a page with no slots gives 0.
    /// </summary>
    public int GetNumSlotsNonEmpty
    {
        get
        {
            int nonEmptyCount = 0;
            foreach (var slotData in m_slotDataList)
            {
                if (!slotData.IsEmptySlot)
                {
                    ++nonEmptyCount;
                }
            }
            return nonEmptyCount;
        }
    }
    
    /// <summary>
    /// Copies every global page style value into the local fields through the style setters, so
    /// each change raises its event. Called with false from the IsUseGlobalStyle setter; called
    /// with the default true it leaves the page global again with locals mirroring StyleData.
    /// </summary>
    public void RevertToGlobal(bool setUseGlobal = true)
    {
        // On a page that is still global, this first setter flips it to local, which runs
        // RevertToGlobal(false) once; the remaining assignments then find the values already equal
        // and change nothing.
        IsPageUseBgColor = ParentInsData.StyleData.IsPageUseBgColor;
        // The color values are read from the StyleData fields m_pageBgColor and m_pageBorderColor,
        // while the other values are read through their properties.
        PageBgColor = ParentInsData.StyleData.m_pageBgColor;
        PageBgImageData = ParentInsData.StyleData.PageBgImageData;
        PageBgImageDisplayType = ParentInsData.StyleData.PageBgImageDisplayType;
        PageBgImageScale = ParentInsData.StyleData.PageBgImageScale;
        IsPageUseBorder = ParentInsData.StyleData.IsPageUseBorder;
        PageBorderColor = ParentInsData.StyleData.m_pageBorderColor;
        PageBorderThickness = ParentInsData.StyleData.PageBorderThickness;
        PageBorderRadius = ParentInsData.StyleData.PageBorderRadius;
        IsPageUseLineSeparator_Columns = ParentInsData.StyleData.IsPageUseLineSeparator_Columns;
        IsPageUseLineSeparator_Rows = ParentInsData.StyleData.IsPageUseLineSeparator_Rows;
        PageLineSeparatorColor = ParentInsData.StyleData.PageLineSeparatorColor;
        PageLineSeparatorThickness = ParentInsData.StyleData.PageLineSeparatorThickness;
        PageSlotSpacingInMili = ParentInsData.StyleData.PageSlotSpacingInMili;

        // Raises OnSlotSizeChanged again when the flag flips back to true.
        if (setUseGlobal)
            IsUseGlobalStyle = true;
    }

    /// <summary>
    /// The reverse of RevertToGlobal: writes this page's effective style into the shared StyleData,
    /// so it becomes the default for every page that still uses global style.
    /// </summary>
    public void UpdateGlobal(bool setUseGlobal = true)
    {
        // Each getter reads whatever the page currently shows; on a page that is still global this
        // writes the global values back onto themselves.
        ParentInsData.StyleData.IsPageUseBgColor = IsPageUseBgColor;
        ParentInsData.StyleData.PageBgColor = PageBgColor;
        ParentInsData.StyleData.PageBgImageData = PageBgImageData;
        ParentInsData.StyleData.PageBgImageDisplayType = PageBgImageDisplayType;
        ParentInsData.StyleData.PageBgImageScale = PageBgImageScale;
        ParentInsData.StyleData.IsPageUseBorder = IsPageUseBorder;
        ParentInsData.StyleData.PageBorderColor = PageBorderColor;
        ParentInsData.StyleData.PageBorderThickness = PageBorderThickness;
        ParentInsData.StyleData.PageBorderRadius = PageBorderRadius;
        ParentInsData.StyleData.IsPageUseLineSeparator_Columns = IsPageUseLineSeparator_Columns;
        ParentInsData.StyleData.IsPageUseLineSeparator_Rows = IsPageUseLineSeparator_Rows;
        ParentInsData.StyleData.PageLineSeparatorColor = PageLineSeparatorColor;
        ParentInsData.StyleData.PageLineSeparatorThickness = PageLineSeparatorThickness;
        ParentInsData.StyleData.PageSlotSpacingInMili = PageSlotSpacingInMili;

        // Once the values have been pushed, the page can rely on the global style again and its
        // local fields stop being read.
        if (setUseGlobal)
            IsUseGlobalStyle = true;
    }

    /// <summary>
    /// These Notify methods are public so that other code can raise the events without changing any
    /// value, for example after editing slots directly.
    /// </summary>
    public void NotifyLayoutChanged()
    {
        OnLayoutChanged?.Invoke();
    }

    public void NotifySlotSizeChanged()
    {
        OnSlotSizeChanged?.Invoke();
    }

    public void NotifyBGChanged()
    {
        OnBgChanged?.Invoke();
    }

    /// <summary>
    /// Receives every change in the document's content item collection and keeps only the items
    /// that belong directly to this page.
    /// </summary>
    private void HandleContentItemCollectionChanged(IContentItemData contentItem)
    {
        // Items inside step slots have the step's GUID as their parent, so changes to them do not
        // raise OnContentItemChanged here.
        if (contentItem.ParentGUID == GUID)
            NotifyContentItemChanged();
    }

    
    public void NotifyContentItemChanged()
    {
        OnContentItemChanged?.Invoke();
    }
        
    /// <summary>
    /// 해당 페이지의 index를 리턴하는 함수
    /// </summary>
    /// <returns>해당 페이지의 index를 반환</returns>
    public int GetSlotIndex(Ins_SlotItemData slotData)
    {
        // Uses the list's equality lookup and returns -1 when the slot is not on this page.
        return m_slotDataList.IndexOf(slotData);
    }

    /// <summary>
    /// 해당 페이지의 지정된 Index의 위치에 SlotData를 추가
    /// </summary>
    /// <param name="index"></param>
    /// <param name="slotData"></param>
    public void InsertSlotData(int index, Ins_SlotItemData slotData)
    {
        // List.Insert throws when index is negative or larger than the count, and in that case the
        // slot's parent is not changed.
        m_slotDataList.Insert(index, slotData);
        
        // Setting the back reference after the insert keeps the slot from pointing at this page
        // unless it is really in the list; no event is raised, and callers that need a layout
        // refresh call UpdateSlotLayout or NotifyLayoutChanged.
        slotData.ParentPageItemData = this;
    }

    /// <summary>
    /// 해당 페이지의 SlotData를 추가하는 함수
    /// </summary>
    /// <param name="slotData"></param>
    public void AddSlotData(Ins_SlotItemData slotData)
    {
        // Appends at the end, so the new slot takes the last index that the template wiring refers
        // to.
        m_slotDataList.Add(slotData);
        
        slotData.ParentPageItemData = this;
    }

    /// <summary>
    /// 해당 페이지의 slotDataList를 통채로 추가하는 함수
    /// </summary>
    /// <param name="slotDataList"></param>
    public void AddSlotData(List<Ins_SlotItemData> slotDataList)
    {
        // A null list is ignored; an empty list adds nothing.
        if (slotDataList == null) 
            return;
        
        m_slotDataList.AddRange(slotDataList);
        
        // thumbnail image에 적용하기 위해 Page가 잘못 설정되어 있는 경우 고쳐준다.
        for (int i = 0; i < slotDataList.Count; i++)
        {
            // Every added slot points back to this page afterwards, whatever page it referred to
            // before.
            slotDataList[i].ParentPageItemData = this;
        }
    }

    /// <summary>
    /// 페이지에 Slot 데이터를 적용해주는 함수
    /// </summary>
    public void UpdateSlotLayout(bool isUpdate = true)
    {
        //*******************************
        // 1. 슬롯을 필요한 만큼 확보
        //*******************************
        int numSubItems = Template.NumSubItems(CustomLayoutId);
        // Only grows the list: if the template asks for 4 slots and the page has 1, three empty
        // slots are appended; if the page already has 6, none are added or removed.
        for (int i = m_slotDataList.Count; i < numSubItems; ++i)
        {
            AddSlotData(new Ins_SlotItemData());
        }
        
        //*******************************
        // 2. 템플릿에 맞게 슬롯 정보 구성 (ResizeBar 설정 및 서브 슬롯의 링크 업데이트 등)
        //*******************************
        Ins_CustomLayoutData customLayoutData = null;
        // Each case below indexes slots from 0 up to the template's count minus one, which the
        // growth step above guarantees as long as NumSubItems reports at least that many slots.
        switch (Template)
        {
            case Ins_PageDesign_TemplateT.OneByOne:
                // A single slot has no neighbours, so all four sides get -1, meaning no resize bar
                // on that side.
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Right = m_slotDataList[0].RefResizebarIndex_Bottom = -1;
                break;

            case Ins_PageDesign_TemplateT.TwoByOne: // "---"
                // With isUpdate false the bars are appended to whatever ResizebarList already
                // holds, so this mode is for first set-up; with true the existing bars are kept
                // and only the slot links are rewritten.
                if (!isUpdate)
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, .5f));
                
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Right = -1;
                // Slot 0 sits above bar 0 and slot 1 below it, so both follow the same horizontal
                // bar at offset 0.5.
                m_slotDataList[0].RefResizebarIndex_Bottom = 0;
                
                m_slotDataList[1].RefResizebarIndex_Left = m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Right = -1;
                m_slotDataList[1].RefResizebarIndex_Top = 0;
                break;

            case Ins_PageDesign_TemplateT.OneByTwo: // "|"
                if (!isUpdate)
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, .5f));
                
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Bottom = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 0;

                m_slotDataList[1].RefResizebarIndex_Top = m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Right = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 0;
                break;

            case Ins_PageDesign_TemplateT.ThreeByOne: // "---"
                if (!isUpdate)
                {
                    // Bar 0 at offset 0.66 borders slots 0 and 1, bar 1 at 0.33 borders slots 1
                    // and 2; the slot links below depend on this order.
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.66f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, 0.33f));
                }
                
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Right = -1;
                // The middle slot is the only one with two bar references: bar 0 on top and bar 1
                // on the bottom.
                m_slotDataList[0].RefResizebarIndex_Bottom = 0;
                m_slotDataList[1].RefResizebarIndex_Left = m_slotDataList[1].RefResizebarIndex_Right = -1;
                m_slotDataList[1].RefResizebarIndex_Top = 0; m_slotDataList[1].RefResizebarIndex_Bottom = 1;
                m_slotDataList[2].RefResizebarIndex_Left = m_slotDataList[2].RefResizebarIndex_Bottom = m_slotDataList[2].RefResizebarIndex_Right = -1;
                m_slotDataList[2].RefResizebarIndex_Top = 1;
                break;

            case Ins_PageDesign_TemplateT.OneByThree: // "III"
                if (!isUpdate)
                {
                    // Vertical bars at 0.33 and 0.66 split the page into three columns; slot 1
                    // lies between bar 0 and bar 1.
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.33f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, 0.66f));
                }
                
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Bottom = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 0;
                
                m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Top = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 0;
                m_slotDataList[1].RefResizebarIndex_Right = 1;
                
                m_slotDataList[2].RefResizebarIndex_Right = m_slotDataList[2].RefResizebarIndex_Top = m_slotDataList[2].RefResizebarIndex_Bottom = -1;
                m_slotDataList[2].RefResizebarIndex_Left = 1;
                break;

            case Ins_PageDesign_TemplateT.TwoByTwo: // "+"
                if (!isUpdate)
                {
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, .5f));
                    // Bar 0 spans the full width; bars 1 and 2 are vertical and carry reference 0
                    // in different positions, one for the upper row and one for the lower row.
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.5f));   // 위 블럭에서 왼쪽
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.5f));   // 아래 블럭에서 왼쪽
                }
                
                m_slotDataList[0].RefResizebarIndex_Left = m_slotDataList[0].RefResizebarIndex_Top = -1;
                // Upper row: slots 0 and 1 meet at bar 1 and both have bar 0 below them; lower
                // row: slots 2 and 3 meet at bar 2 and both have bar 0 above them.
                m_slotDataList[0].RefResizebarIndex_Right = 1;
                m_slotDataList[0].RefResizebarIndex_Bottom = 0;
                
                m_slotDataList[1].RefResizebarIndex_Right = m_slotDataList[1].RefResizebarIndex_Top = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 1;
                m_slotDataList[1].RefResizebarIndex_Bottom = 0;
                
                m_slotDataList[2].RefResizebarIndex_Bottom = m_slotDataList[2].RefResizebarIndex_Left = -1;
                m_slotDataList[2].RefResizebarIndex_Right = 2;
                m_slotDataList[2].RefResizebarIndex_Top = 0;
                
                m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Right = -1;
                m_slotDataList[3].RefResizebarIndex_Left = 2;
                m_slotDataList[3].RefResizebarIndex_Top = 0;
                break;
            
            case Ins_PageDesign_TemplateT.TwoByTwo_Col: // "=="
                if (!isUpdate)
                {
                    // Column split first: bar 0 is vertical, and bars 1 and 2 are horizontal bars
                    // for the left and right column, with slots 0 and 1 in the left column and
                    // slots 2 and 3 in the right.
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, .5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.5f));
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.5f));
                }
                
                m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
                m_slotDataList[0].RefResizebarIndex_Right = 0;
                m_slotDataList[0].RefResizebarIndex_Bottom = 1;
                
                m_slotDataList[1].RefResizebarIndex_Bottom = m_slotDataList[1].RefResizebarIndex_Left = -1;
                m_slotDataList[1].RefResizebarIndex_Right = 0;
                m_slotDataList[1].RefResizebarIndex_Top = 1;
                
                m_slotDataList[2].RefResizebarIndex_Right = m_slotDataList[2].RefResizebarIndex_Top = -1;
                m_slotDataList[2].RefResizebarIndex_Left = 0;
                m_slotDataList[2].RefResizebarIndex_Bottom = 2;
                
                m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Right = -1;
                m_slotDataList[3].RefResizebarIndex_Left = 0;
                m_slotDataList[3].RefResizebarIndex_Top = 2;
                break;

            case Ins_PageDesign_TemplateT.TwoByThree: // "=|"
                if (!isUpdate)
                {
                    // Five bars: one full-width horizontal bar and two vertical bars for each row;
                    // the list order fixes the indexes that the slot links below refer to.
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, -1, .5f));          // 0번
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.33f));    // 1번. 위 블럭에서 좌우  
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, 0, -1, 0.66f));    // 2번. 위 블럭에서 좌우
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.33f));    // 3번. 아래 블럭에서 좌우   
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, 0, 0.66f));    // 4번. 아래 블럭에서 좌우
                }

                // 1행
                m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
                // Row one is slots 0 to 2 with bars 1 and 2 between them and bar 0 below; row two
                // is slots 3 to 5 with bars 3 and 4 between them and bar 0 above.
                m_slotDataList[0].RefResizebarIndex_Right = 1;
                m_slotDataList[0].RefResizebarIndex_Bottom = 0; // 가로 블럭1
                
                m_slotDataList[1].RefResizebarIndex_Right = m_slotDataList[1].RefResizebarIndex_Top = -1;
                m_slotDataList[1].RefResizebarIndex_Left = 1;
                m_slotDataList[1].RefResizebarIndex_Right = 2;
                m_slotDataList[1].RefResizebarIndex_Bottom = 0; // 가로 블럭1
                
                m_slotDataList[2].RefResizebarIndex_Top = m_slotDataList[2].RefResizebarIndex_Right = -1;
                m_slotDataList[2].RefResizebarIndex_Left = 2;
                m_slotDataList[2].RefResizebarIndex_Bottom = 0;

                // 2행
                m_slotDataList[3].RefResizebarIndex_Bottom = m_slotDataList[3].RefResizebarIndex_Left = -1;
                m_slotDataList[3].RefResizebarIndex_Right = 3;
                m_slotDataList[3].RefResizebarIndex_Top = 0; // 가로 블럭2
                
                m_slotDataList[4].RefResizebarIndex_Bottom = -1;
                m_slotDataList[4].RefResizebarIndex_Left = 3;
                m_slotDataList[4].RefResizebarIndex_Right = 4;
                m_slotDataList[4].RefResizebarIndex_Top = 0; // 가로 블럭2
                
                m_slotDataList[5].RefResizebarIndex_Bottom = m_slotDataList[5].RefResizebarIndex_Right = -1;
                m_slotDataList[5].RefResizebarIndex_Left = 4;
                m_slotDataList[5].RefResizebarIndex_Top = 0;
                break;

            case Ins_PageDesign_TemplateT.ThreeByTwo: // "≡"
                if (!isUpdate)
                {
                    // The column version of the case above: bar 0 is vertical, bars 1 and 2 split
                    // the left column, and bars 3 and 4 split the right column.
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(true, -1, -1, .5f));            // 0번
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.66f));    // 1번. 위 블럭에서 좌우
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, -1, 0, 0.33f));    // 2번. 위 블럭에서 좌우
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.66f));    // 3번. 아래 블럭에서 좌우
                    ResizebarList.Add(new Ins_PageItemData_ResizeBar(false, 0, -1, 0.33f));    // 4번. 아래 블럭에서 좌우
                }
                
                // 1열
                m_slotDataList[0].RefResizebarIndex_Top = m_slotDataList[0].RefResizebarIndex_Left = -1;
                // Slots 0 to 2 run down the left column with bar 0 on their right; slots 3 to 5
                // run down the right column with bar 0 on their left.
                m_slotDataList[0].RefResizebarIndex_Right = 0;
                m_slotDataList[0].RefResizebarIndex_Bottom = 1; // 세로 블럭1
                
                m_slotDataList[1].RefResizebarIndex_Left = -1;
                m_slotDataList[1].RefResizebarIndex_Right = 0;
                m_slotDataList[1].RefResizebarIndex_Top = 1;
                m_slotDataList[1].RefResizebarIndex_Bottom = 2; // 세로 블럭1
                
                m_slotDataList[2].RefResizebarIndex_Left = -1;
                m_slotDataList[2].RefResizebarIndex_Right = 0;
                m_slotDataList[2].RefResizebarIndex_Top = 2;
                m_slotDataList[2].RefResizebarIndex_Bottom = -1; // 세로 블럭1
                
                // 2열
                m_slotDataList[3].RefResizebarIndex_Top = m_slotDataList[3].RefResizebarIndex_Right = -1;
                m_slotDataList[3].RefResizebarIndex_Left = 0;
                m_slotDataList[3].RefResizebarIndex_Bottom = 3; // 세로 블럭2
                
                m_slotDataList[4].RefResizebarIndex_Left = 0;
                m_slotDataList[4].RefResizebarIndex_Right = -1;
                m_slotDataList[4].RefResizebarIndex_Top = 3;
                m_slotDataList[4].RefResizebarIndex_Bottom = 4; // 세로 블럭2
                
                m_slotDataList[5].RefResizebarIndex_Bottom = m_slotDataList[5].RefResizebarIndex_Right = -1;
                m_slotDataList[5].RefResizebarIndex_Left = 0;
                m_slotDataList[5].RefResizebarIndex_Top = 4;
                break;

            // Custom layouts come from the preferences store instead of fixed wiring; if no layout
            // is found, the slots keep their previous links.
            case Ins_PageDesign_TemplateT.Custom:
                // An id with a space is read as two parts: the first must match the Unity device
                // unique identifier and the second is the layout key; an id without a space is
                // used as the key directly.
                var _customLayoutInfo = CustomLayoutId.Split(' ');
                if (_customLayoutInfo.Length > 1)
                {
                    // On another device the first part does not match, customLayoutData stays null
                    // and the wiring is skipped.
                    if (SystemInfo.deviceUniqueIdentifier.Equals(_customLayoutInfo[0]))
                    {
                        customLayoutData = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(_customLayoutInfo[1]);
                    }
                }
                else
                    customLayoutData = Preferences.Instance.InstructionMakerPref.GetCustomLayoutData(CustomLayoutId);
                
                // This break only leaves the switch, so in update mode NotifyLayoutChanged is
                // still raised.
                if (customLayoutData == null)
                    break;
                
                // Bars are copied field by field from the stored layout (isVertical, refIndex1,
                // refIndex2, offset), which gives the argument order of the resize bar
                // constructor.
                if (!isUpdate)
                {
                    for (int i = 0; i < customLayoutData.resizeBars.Count; i++)
                    {
                        var src = customLayoutData.resizeBars[i];
                        ResizebarList.Add(new Ins_PageItemData_ResizeBar(src.isVertical, src.refIndex1, src.refIndex2, src.offset));
                    }
                }
                // Each rect reference is a four-component value whose components map in the order
                // x to left, y to right, z to bottom and w to top, cast to int as bar indexes.
                for (int i = 0; i < customLayoutData.rectRefs.Count; i++)
                {
                    var src = customLayoutData.rectRefs[i];
                    // Indexes slots by position in rectRefs, so the stored layout must not have
                    // more rects than the page has slots.
                    m_slotDataList[i].RefResizebarIndex_Left = (int)src.x;
                    m_slotDataList[i].RefResizebarIndex_Right = (int)src.y;
                    m_slotDataList[i].RefResizebarIndex_Bottom = (int)src.z;
                    m_slotDataList[i].RefResizebarIndex_Top = (int)src.w;
                }
                break;
        }
        
        // In set-up mode no event is raised, because callers such as Initialize are still building
        // the page.
        if(isUpdate)
            NotifyLayoutChanged();
    }

    /// <summary>
    /// Xml 파일로 부터 페이지 데이터를 받아와 초기화 하는 함수
    /// </summary>
    /// <param name="xmlElement">xmlDoc에서 Slot에 해당하는 ele</param>
    public void InitWithXml(XmlElement xmlElement)
    {
        // GUID
        string _val = xmlElement.GetAttribute("GUID");
        // A missing attribute leaves GUID unchanged, while a malformed one makes Guid.Parse throw
        // and stops the whole load.
        if (!string.IsNullOrEmpty(_val))
            GUID = Guid.Parse(_val);
        
        // template (4x4-custom)
        _val = xmlElement.GetAttribute(k_TemplateAttributeName);
        // A page without a template attribute loads as a single slot with no custom id; the fields
        // are written directly, so no layout event is raised.
        if (string.IsNullOrEmpty(_val))
        {
            m_template = Ins_PageDesign_TemplateT.OneByOne;
            m_customLayoutId = null;
        }
        else
        {
            // Enum.Parse throws on an unknown template name, which stops the load at this point.
            m_template = (Ins_PageDesign_TemplateT)Enum.Parse(typeof(Ins_PageDesign_TemplateT), _val);
            m_customLayoutId = xmlElement.GetAttribute(k_CustomLayoutIdAttributeName);
        }
        
        // resizeBar
        _val = xmlElement.GetAttribute(k_ResizeBarsAttributeName);
        // The bar list is a flat run of four tokens per bar. A missing attribute reads as an empty
        // string, which splits to one token, so the guard below breaks at once and no bar is
        // added.
        var _resizeBarsStringArr = _val.Split(' ');
        for (int i = 0; i < _resizeBarsStringArr.Length; i += 4)
        {
            // A trailing group with fewer than four tokens is dropped; for example, 6 tokens give
            // one bar and the last two tokens are ignored.
            if (_resizeBarsStringArr.Length < i+4) // SSR
                break;
            // Bars are appended to the existing list. Commas are turned into dots so that offsets
            // written with a comma decimal separator still parse under the invariant culture, and
            // a bad token makes Parse throw.
            ResizebarList.Add(new Ins_PageItemData_ResizeBar(Boolean.Parse(_resizeBarsStringArr[i]), Int32.Parse(_resizeBarsStringArr[i+1]), Int32.Parse(_resizeBarsStringArr[i+2]), Single.Parse(_resizeBarsStringArr[i+3].Replace(',', '.'), CultureInfo.InvariantCulture)));
        }

        // locked
        _val = xmlElement.GetAttribute(k_IsLockedAttributeName);
        // Going through the setter raises OnLockChanged when the loaded value differs.
        if (Boolean.TryParse(_val, out bool _isLocked))
            IsLocked = _isLocked;

        // UseBackground
        _val = xmlElement.GetAttribute(k_IsUseBgColorAttributeName);
        // This is the first style attribute read; going through the setter switches the page to
        // local style, copying the global values in before the loaded value is applied, so a file
        // without style attributes leaves the page global.
        if (Boolean.TryParse(_val, out bool _isUseBackground))
            IsPageUseBgColor = _isUseBackground;

        // pageBG
        _val = xmlElement.GetAttribute(k_BgColorAttributeName);
        Color _pageBg = default;
        // The setter is only called when the text parses as a color, so a missing or unreadable
        // value keeps the current one.
        if (_val.TryParseStringToColor(ref _pageBg))
            PageBgColor = _pageBg;
        
        // pageBGFilePath
        _val = xmlElement.GetAttribute(k_BgImageAttributeName);
        if (string.IsNullOrEmpty(_val) == false)
        {
            PageBgImageId = _val;
            // The attribute first works as a key into the document's image resources, and that
            // image wins over a file of the same name.
            if (ParentInsData.ImageResourceCollection.TryGetImageData(PageBgImageId, out byte[] imgData))
            {
                _bgImageData = imgData;
                // The image bytes were written into the field without the setter, so the page is
                // marked as using its own style here.
                IsUseGlobalStyle = false;
            }
            else
            {
                // Falls back to reading the value as a file path; if neither lookup finds
                // anything, the id is kept but no image data is loaded.
                if (System.IO.File.Exists(_val))
                {
                    _bgImageData = System.IO.File.ReadAllBytes(_val);
                }
            }
        }

        // pageBGDisplayType
        _val = xmlElement.GetAttribute(k_BgImageDisplayTAttributeName);
        if (string.IsNullOrEmpty(_val) == false)
        {
            try
            {
                // An unknown display type name is logged and skipped, so the rest of the page
                // still loads.
                var _displayT = (Ins_ImageDisplayT)Enum.Parse(typeof(Ins_ImageDisplayT), _val);
                PageBgImageDisplayType = _displayT;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        // pageBGScale
        _val = xmlElement.GetAttribute(k_BgImageScaleAttributeName);
        // Accepts comma or dot decimals; on failure the current scale is kept.
        if (float.TryParse(_val.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float _scale))
        {
            PageBgImageScale = _scale;
        }
 
        // useBorder
        _val = xmlElement.GetAttribute(k_IsUseBorderAttributeName);
        // Like the background flag, a parsed value goes through the setter and so leaves the page
        // on local style.
        if (Boolean.TryParse(_val, out bool _isUseBorder))
            IsPageUseBorder = _isUseBorder;

        // borderColor
        _val = xmlElement.GetAttribute(k_BorderColorAttributeName);
        Color _color = default;
        if (_val.TryParseStringToColor(ref _color))
            PageBorderColor = _color;

        // borderThickness
        _val = xmlElement.GetAttribute(k_BorderThicknessAttributeName);
        try
        {
            // Int32.Parse throws on an empty or missing attribute; the catch keeps the current
            // thickness, and the same applies to the radius and separator thickness below.
            var _thickness = Int32.Parse(_val);
            PageBorderThickness = _thickness;
        }
        catch (Exception)
        {
            // ignored
        }
        
        // borderRadius
        _val = xmlElement.GetAttribute(k_BorderRadiusAttributeName);
        try
        {
            var _radius = Int32.Parse(_val);
            PageBorderRadius = _radius;
        }
        catch (Exception)
        {
            // ignored
        }
        
        // useLineSeperator_columns
        _val = xmlElement.GetAttribute(k_IsUseLineSeparator_ColumnsAttributeName);
        if (Boolean.TryParse(_val, out bool _isUseLineSep_columns))
            IsPageUseLineSeparator_Columns = _isUseLineSep_columns;
        
        // useLineSeperator_rows
        _val = xmlElement.GetAttribute(k_IsUseLineSeparator_RowsAttributeName);
        if (Boolean.TryParse(_val, out bool _isUseLineSep_rows))
            IsPageUseLineSeparator_Rows = _isUseLineSep_rows;
        
        // LineSeperatorColor
        _val = xmlElement.GetAttribute(k_LineSeparatorColorAttributeName);
        Color _lineSepColor = _color;
        if (_val.TryParseStringToColor(ref _lineSepColor))
            PageLineSeparatorColor = _lineSepColor;
        
        // LineSeperatorThickness
        _val = xmlElement.GetAttribute(k_LineSeparatorThicknessAttributeName);
        try
        {
            var _thickness = Int32.Parse(_val);
            PageLineSeparatorThickness = _thickness;
        }
        catch (Exception)
        {
            // ignored
        }

        // SlotSpacing
        _val = xmlElement.GetAttribute(k_SlotSpacingInMiliAttributeName);
        if (string.IsNullOrEmpty(_val) == false)
        {
            // Spacing is stored as two space-separated numbers; any other count of parts is
            // ignored, and an unparsable number throws out of the load.
            var _splitVal = _val.Split(' ');
            if (_splitVal.Length == 2)
            {
                // SlotSpacing은 쓰였던 unit과 만든 버전에 따라 명세가 다르기 때문에, 수정이 발생한 경우 Setter를 타도록 수정되었으나,
                // 기존 저장하는 값 형식이 unit에 따라 다르지 않고 항상 mm를 써왔기에 Setter 호출 시 유닛에 따른 단위 변경이 이루어지도록 수정되었음.
                // 따라서 Setter를 호출하지 않고, m_slotSpacingInMili에 직접 기입하도록 수정.
                m_slotSpacingInMili.x = Single.Parse(_splitVal[0].Replace(',', '.'), CultureInfo.InvariantCulture);
                // Because the field is written directly, loading the spacing neither raises
                // OnSlotSizeChanged nor switches the page to local style.
                m_slotSpacingInMili.y = Single.Parse(_splitVal[1].Replace(',', '.'), CultureInfo.InvariantCulture);
            }
        }

        // Slot data
        var _slotNodes = xmlElement.SelectNodes("Slot");
        // Each Slot child element becomes a new slot appended in document order, after any slots
        // the page already had.
        for (var i = 0; i < _slotNodes.Count; i++)
        {
            // The slot builds itself from its own element and the parent document, so it can reach
            // document-level data while loading.
            var slot = new Ins_SlotItemData(ParentInsData, _slotNodes.Item(i) as XmlElement);
            slot.ParentPageItemData = this;
            AddSlotData(slot);
        }
    }

    /// <summary>
    /// Xml 파일로 페이지 데이터를 저장하는 함수
    /// </summary>
    /// <param name="xmlDoc"></param>
    /// <param name="parentNode"></param>
    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // Page
        XmlElement pageNode = xmlDoc.CreateElement(NodeName);
        // The page element is attached before its attributes and children are added.
        parentNode.AppendChild(pageNode);

        // Page GUID
        pageNode.SetAttribute("GUID", GUID.ToString());
        
        // template
        pageNode.SetAttribute(k_TemplateAttributeName, m_template.ToString());
        // The custom id is saved only for Custom pages, so loading a non-custom page reads an
        // empty string for it.
        if (m_template == Ins_PageDesign_TemplateT.Custom)
            pageNode.SetAttribute(k_CustomLayoutIdAttributeName, m_customLayoutId);

        // resizeBar
        var _resizeBars = "";
        // Writes the format that InitWithXml reads: four tokens per bar, every token separated by
        // single spaces. For example, two horizontal bars give "False -1 -1 0.66 False -1 -1
        // 0.33".
        for (var i = 0 ; i < ResizebarList.Count; i++)
        {
            // Offsets are written with at most two decimals in the invariant culture, so 0.333 is
            // saved as 0.33 and a dot is always the separator.
            _resizeBars += $"{ResizebarList[i].isVertical} {ResizebarList[i].refIndex1} {ResizebarList[i].refIndex2} {ResizebarList[i].offset.ToString("0.##", CultureInfo.InvariantCulture)}";
            if (ResizebarList.Count - 1 != i)
                _resizeBars += " ";
        }
        // With no bars the attribute is left out, and loading then adds none.
        if (!string.IsNullOrEmpty(_resizeBars))
            pageNode.SetAttribute(k_ResizeBarsAttributeName, _resizeBars);
        
        // locked
        pageNode.SetAttribute(k_IsLockedAttributeName, IsLocked.ToString());
        
        // Style attributes are saved only for pages with local style; on load, their presence is
        // what switches the page back to local style.
        if (m_useGlobalStyle == false)
        {
            // UseBackground
            pageNode.SetAttribute(k_IsUseBgColorAttributeName, IsPageUseBgColor.ToString());
            
            // pageBG
            pageNode.SetAttribute(k_BgColorAttributeName, PageBgColor.ColorToString());
            
            // pageBGFilePath
            pageNode.SetAttribute(k_BgImageAttributeName, PageBgImageId); // 이미지 찾을 id 경로를 xml에 저장
            
            // pageBGDisplayType
            pageNode.SetAttribute(k_BgImageDisplayTAttributeName, PageBgImageDisplayType.ToString());
            
            // pageFillMode
            pageNode.SetAttribute(k_BgImageScaleAttributeName, PageBgImageScale.ToString(CultureInfo.InvariantCulture));

            // useBorder
            pageNode.SetAttribute(k_IsUseBorderAttributeName, IsPageUseBorder.ToString());

            // borderColor
            pageNode.SetAttribute(k_BorderColorAttributeName, PageBorderColor.ColorToString());
            
            // borderThickness
            pageNode.SetAttribute(k_BorderThicknessAttributeName, PageBorderThickness.ToString());
            
            // borderRadius
            pageNode.SetAttribute(k_BorderRadiusAttributeName, PageBorderRadius.ToString());
            
            // useLineSeperator_columns
            pageNode.SetAttribute(k_IsUseLineSeparator_ColumnsAttributeName, IsPageUseLineSeparator_Columns.ToString());
            
            // useLineSeperator_rows
            pageNode.SetAttribute(k_IsUseLineSeparator_RowsAttributeName, IsPageUseLineSeparator_Rows.ToString());
            
            // LineSeperatorColor
            pageNode.SetAttribute(k_LineSeparatorColorAttributeName, PageLineSeparatorColor.ColorToString());
            
            // LineSeperatorThickness
            pageNode.SetAttribute(k_LineSeparatorThicknessAttributeName, PageLineSeparatorThickness.ToString());
            
            // SlotSpacing
            pageNode.SetAttribute(k_SlotSpacingInMiliAttributeName, Ins_StyleHelper.StringFormatter.Vector2(PageSlotSpacingInMili));
        }

        // Slot data
        for (int i = 0; i < SlotDataList.Count; i++)
        {
            // Slots write themselves as children of the page node in list order, which is the
            // order in which InitWithXml appends them again.
            SlotDataList[i].WriteToXml(xmlDoc, pageNode);
        }
    }

    public void CompactContentsItem()
    {
    }

    #endregion Methods

    public void Dispose()
    {
        // Removes the handler added in the constructor, so the collection no longer calls into
        // this page.
        ParentInsData.ContentItemCollectionData.OnContentItemChanged -= HandleContentItemCollectionChanged;
    }

    /// <summary>
    /// Sets up a single-slot page; with a fresh page the template and custom id already hold these
    /// values, so their setters raise no events, and no resize bars are created.
    /// </summary>
    public void Initialize(Ins_SlotItemData slotData, ICollection<IContentItemData> contentItemDataList = null)
    {
        // Both values go through their setters, so a page that had another layout raises
        // OnLayoutChanged.
        Template = Ins_PageDesign_TemplateT.OneByOne;
        CustomLayoutId = null;
        AddSlotData(slotData);
    }

    /// <summary>
    /// Sets the template and custom id first, because UpdateSlotLayout reads them to know how many
    /// slots and bars to build.
    /// </summary>
    public void Initialize(
        Ins_PageDesign_TemplateT template, string customLayoutId,
        List<Ins_SlotItemData> slotDataList, ICollection<IContentItemData> contentItemDataList = null)
    {
        Template = template;
        CustomLayoutId = customLayoutId;
        
        AddSlotData(slotDataList);
        // Runs in set-up mode: missing slots are added, the template's bars are appended to
        // ResizebarList and the slots are linked to them, without a further layout event.
        UpdateSlotLayout(false);
    }
}
