/*
 * Holds one arrow's data and relays its changes. Any onDataChanged from the data, and any
 * assignment of new data, calls NotifyChanged. NotifyChanged first fires onChanged, which the
 * arrow view listens to, and then asks the parent callout meta to refresh its style.
 */
using UnityEngine;

public class Ins_PageDesign_CalloutArrowItemMeta : Ins_IPageDesign_ContentItemMeta
{
    public delegate void VoidDelegate();
    public VoidDelegate onChanged;

    private Ins_CalloutArrowItemData m_ItemData;
    public Ins_CalloutArrowItemData ItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            // Reassigning the same object returns early, which avoids a double subscription.
            if (m_ItemData == value)
            {
                // no changed
                return;
            }

            // remove prev event
            if (m_ItemData != null)
            {
                // The old data is unsubscribed before it is replaced.
                RemoveEventHandler();
            }

            // assign new
            m_ItemData = value;

            // notify
            NotifyChanged();

            // add events
            if (m_ItemData != null)
            {
                // Subscribes after the notification, and only when the new data is not null.
                AddEventHandler();
            }
        }
    }

    public Ins_IContentItemData ContentsItemData
    {
        get
        {
            return m_ItemData;
        }
        set
        {
            // Data of any other type makes this explicit cast throw; null passes through.
            ItemData = (Ins_CalloutArrowItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }
    public Ins_PageDesign_CallOutItemMeta ParentCalloutMeta { get; set; }

    private void AddEventHandler()
    {
        m_ItemData.onDataChanged += NotifyChanged;
    }
    private void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= NotifyChanged;
    }
    /// <summary>
    /// Listeners on this meta are notified before the parent callout meta.
    /// </summary>
    public void NotifyChanged()
    {
        if (null != onChanged)
        {
            onChanged();
        }
        if (ParentCalloutMeta != null)
        {
            ParentCalloutMeta.NotifyStyleChanged();
        }
    }

    /// <summary>
    /// At construction onChanged and ParentCalloutMeta are still null, so the initial notification
    /// reaches nobody.
    /// </summary>
    public Ins_PageDesign_CalloutArrowItemMeta()
    {
        ItemData = new Ins_CalloutArrowItemData();
    }
    public Ins_PageDesign_CalloutArrowItemMeta(Ins_CalloutArrowItemData data)
    {
        ItemData = data;
    }
    /// <summary>
    /// Expects ItemData to be non-null when called.
    /// </summary>
    public void Destroy()
    {
        RemoveEventHandler();
    }
}
