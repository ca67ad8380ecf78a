/*
 * Holds the editor state of one arrow around its Ins_ArrowItemData: the selection flag and the
 * selected point and segment indexes. It passes the data's change and depth events on through its
 * own delegates, which the scene view subscribes to. Change and depth notices also reach the page
 * of the parent slot, if there is one.
 */
using Script.InstructionMaker.PageDesign;
public class Ins_PageDesign_ArrowItemMeta : Ins_PageDesign_IContentItemMetaNew, Ins_IPageDesign_ContentItemMeta
{
    public delegate void VoidDelegate();

    public VoidDelegate onChanged;
    public VoidDelegate onDepthChanged;
    public VoidDelegate onSelectionStateChanged;

    bool m_isSelected = false;
    int m_SelectedPointIndex = -1;
    int m_SelectedSegmentIndex = -1;

    Ins_ArrowItemData m_ItemData;

    /// <summary>
    /// Swapping the data moves the two subscriptions to the new object and fires NotifyChanged
    /// once, even when the new value is null.
    /// </summary>
    public Ins_ArrowItemData ItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            if (m_ItemData == value) return;
            if (m_ItemData != null)
            {
                RemoveEventHandler();
            }
            m_ItemData = value;
            NotifyChanged();
            if (m_ItemData != null)
            {
                AddEventHandler();
            }
        }
    }

    public long ContentsKey
    {
        // Always -1 for arrows.
        get { return -1; }
    }

    public Ins_PageDesign_PageItemMeta ParentPageMeta
    {
        get;
        set;
    }

    /// <summary>
    /// This explicit interface property is a separate stored value, not linked to m_ItemData.
    /// </summary>
    Ins_IContentItemData Ins_IPageDesign_ContentItemMeta.ContentsItemData
    {
        get; set;
    }
    public Script.InstructionMaker.DataV2.IContentItemData ContentsItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            // Casts to Ins_ArrowItemData, so any other data type throws.
            this.ItemData = (Ins_ArrowItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta
    {
        get;
        set;
    }

    public bool IsSelected
    {
        // Fires onSelectionStateChanged on every set, even when the value is unchanged.
        set
        {
            m_isSelected = value;
            NotifyChangedSelectionState();
        }
        get
        {
            return m_isSelected;
        }
    }

    public int SelectedPointIndex
    {
        // The point and segment indexes use -1 for none and fire no event; views read them on
        // their next redraw.
        set
        {
            m_SelectedPointIndex = value;
        }
        get
        {
            return m_SelectedPointIndex;
        }
    }
    public int SelectedSegmentIndex
    {
        set
        {
            m_SelectedSegmentIndex = value;
        }
        get
        {
            return m_SelectedSegmentIndex;
        }
    }

    void AddEventHandler()
    {
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
    }

    void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
    }


    public void NotifyChanged()
    {
        if (onChanged != null)
        {
            onChanged();
        }

        if ((ParentSlotMeta != null) && (ParentSlotMeta.ParentPageMeta != null))
        {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyDepthChanged()
    {
        if (onDepthChanged != null)
        {
            onDepthChanged();
        }

        if ((ParentSlotMeta != null) && (ParentSlotMeta.ParentPageMeta != null))
        {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }


    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null)
        {
            onSelectionStateChanged();
        }
    }

    public Ins_PageDesign_ArrowItemMeta(Ins_ArrowItemData data)
    {
        ItemData = data;
    }

    /// <summary>
    /// Detaches from the current data's events.
    /// </summary>
    public void Destroy()
    {
        RemoveEventHandler();
    }
}
