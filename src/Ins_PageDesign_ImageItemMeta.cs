/*
 * Wraps one Ins_ImageItemData and turns its data, depth and style events into its own VoidDelegate
 * callbacks, which the view component uses as refresh flags. These three notifications also tell
 * the page reached through ParentSlotMeta that a child changed, while selection changes are raised
 * only locally. Replacing ItemData moves the subscriptions to the new data and raises a change,
 * and Destroy removes them.
 */
using UnityEngine;
using Script.InstructionMaker.PageDesign;
using Script.InstructionMaker.DataV2;

public class Ins_PageDesign_ImageItemMeta : Ins_PageDesign_IContentItemMetaNew, Ins_IPageDesign_ContentItemMeta
{
    #region
    public delegate void VoidDelegate();

    /// <summary>
    /// Public delegate fields, each invoked only when it has a subscriber.
    /// </summary>
    public VoidDelegate onChanged;
    public VoidDelegate onDepthChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onSelectionStateChanged;
    #endregion

    #region Private Variables

    private bool m_isSelected;
    private Ins_ImageItemData m_ItemData;

    #endregion

    #region Private Methods

    #region Event Handler functions

    private void AddEventHandler()
    {
        if (m_ItemData == null)
        {
            return;
        }

        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
        m_ItemData.onStyleChanged += NotifyStyleChanged;
    }

    private void RemoveEventHandler()
    {
        if (m_ItemData == null)
        {
            return;
        }

        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
        m_ItemData.onStyleChanged -= NotifyStyleChanged;
    }
    #endregion

    public void NotifyChanged()
    {
        if (onChanged != null)
        {
            onChanged();
        }

        // Only the page reached through the slot is notified; the ParentPageMeta property is not
        // consulted, and a meta without a slot notifies no page.
        if (this.ParentSlotMeta != null && this.ParentSlotMeta.ParentPageMeta != null)
        {
            this.ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyDepthChanged()
    {
        if (onDepthChanged != null)
        {
            onDepthChanged();
        }

        if (this.ParentSlotMeta != null && this.ParentSlotMeta.ParentPageMeta != null)
        {
            this.ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null)
        {
            onStyleChanged();
        }

        if (this.ParentSlotMeta != null && this.ParentSlotMeta.ParentPageMeta != null)
        {
            this.ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null)
        {
            onSelectionStateChanged();
        }
    }

    #endregion

    #region Public Variables
    /// <summary>
    /// Get, Set 내에서 null 처리
    /// </summary>
    public Ins_ImageItemData ItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            // Assigning the same reference neither resubscribes nor notifies.
            if (m_ItemData == value)
            {
                return;
            }

            if (m_ItemData != null)
            {
                RemoveEventHandler();
            }
            m_ItemData = value;
            // Fires after the swap even when the new value is null, before the new data is
            // subscribed.
            NotifyChanged();
            if (m_ItemData != null)
            {
                AddEventHandler();
            }
        }
    }

    public byte[] CahcedImageData
    {
        get
        {
            if (m_ItemData != null)
            {
                return m_ItemData.CachedImageData;
            }
            return null;
        }
    }

    /// <summary>
    /// Always -1 for image items.
    /// </summary>
    public long ContentsKey
    {
        get
        {
            return -1;
        }
    }

    public Ins_PageDesign_PageItemMeta ParentPageMeta { get; set; }

    /// <summary>
    /// Explicit interface property with its own storage, independent of ItemData.
    /// </summary>
    Ins_IContentItemData Ins_IPageDesign_ContentItemMeta.ContentsItemData { get; set; }

    public IContentItemData ContentsItemData
    {
        set
        {
            // A null value passes through as null; any other type throws InvalidCastException.
            ItemData = (Ins_ImageItemData)value;
        }
        get
        {
            return ItemData;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            // Notifies on every assignment, even when the value is unchanged.
            m_isSelected = value;
            NotifyChangedSelectionState();
        }
    }
    #endregion

    #region Public Methods

    public Ins_PageDesign_ImageItemMeta()
    {
        // Assigns the field directly, so no change is raised for this
        // default data.
        m_ItemData = new Ins_ImageItemData();
        AddEventHandler();
    }

    public Ins_PageDesign_ImageItemMeta(Ins_ImageItemData data)
    {
        // Goes through the setter, so handlers are attached and a change is raised while nothing
        // is subscribed yet.
        ItemData = data;
    }

    public void Destroy()
    {
        // Detaches only from the data; this meta's own delegate fields keep their subscribers.
        RemoveEventHandler();
    }
    #endregion
}
