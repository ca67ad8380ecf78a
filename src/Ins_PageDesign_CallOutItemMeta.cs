/*
 * Wraps a callout's data object and passes its data, style and depth change events on to this
 * object's delegates and up to the parent step or page meta. The constructor assigns the data
 * first, which subscribes to its events. It then builds one child meta for each callout step and
 * each callout arrow in the data, and each child points back to this object. Shared style events
 * from Ins_StyleData are also routed to the style notification. Destroy unsubscribes everything
 * and destroys every child meta in turn.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


/// <summary>
/// コールアウトアイテムのデータ管理クラス
/// </summary>
public class Ins_PageDesign_CallOutItemMeta : Ins_IPageDesign_ContentItemMeta
{
    // Delegate
    public delegate void VoidDelegate();
    public VoidDelegate onChanged = null;
    public VoidDelegate onStyleChanged = null;
    public VoidDelegate onDepthChanged = null;


    // Members
    CallOutItemData m_ItemData;


    // Functions
    public CallOutItemData ItemData
    {
        get { return m_ItemData; }
        set
        {
            // Assigning the same object again returns early, so the same handlers are never
            // subscribed twice.
            if (m_ItemData == value) return;
            if(m_ItemData != null)
            {
                // The old data is unsubscribed before it is replaced, so its events stop reaching
                // this meta.
                RemoveEventHandler();
            }
            m_ItemData = value;
            // Listeners are notified before the new handlers are attached. During construction
            // onChanged and ParentStepMeta are still null, so this call does nothing there.
            NotifyChanged();
            if(m_ItemData != null)
            {
                AddEventHandler();
            }
        }
    }

    public long ContentsKey
    {
        get
        {
            // Callouts report a fixed key of -1 rather than one taken from their data.
            return -1;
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
            // A non-null value of another type throws InvalidCastException here. A null value
            // passes through and only detaches the handlers.
            ItemData = (CallOutItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public Ins_PageDesign_StepItemMeta ParentStepMeta { get; set; }

    /*
     * Callout step
     */

    List<Ins_PageDesign_CalloutStepItemMeta> m_calloutStepMetaList = new List<Ins_PageDesign_CalloutStepItemMeta>();
    public List<Ins_PageDesign_CalloutStepItemMeta> CalloutStepMetaList
    {
        get
        {
            return m_calloutStepMetaList;
        }
    }

    /*
     * Callout Arrow
     */
    List<Ins_PageDesign_CalloutArrowItemMeta> m_calloutArrowMetaList = new List<Ins_PageDesign_CalloutArrowItemMeta>();
    public List<Ins_PageDesign_CalloutArrowItemMeta> CalloutArrowMetaList
    {
        get
        {
            return m_calloutArrowMetaList;
        }
    }


    //Constructor
    public Ins_PageDesign_CallOutItemMeta(CallOutItemData data)
    {
        ItemData = data;

        // The setter above accepts null, but this loop dereferences data, so the constructor needs
        // a non-null argument.
        foreach(Ins_CalloutStepItemData stepData in data.GetCalloutStepDataList())
        {
            Ins_PageDesign_CalloutStepItemMeta meta = new Ins_PageDesign_CalloutStepItemMeta(stepData);
            meta.ParentSlotMeta = ParentSlotMeta;
            meta.ParentCalloutMeta = this;
            m_calloutStepMetaList.Add(meta);
        }
        foreach(Ins_CalloutArrowItemData arrowData in data.GetCalloutArrowDataList())
        {
            Ins_PageDesign_CalloutArrowItemMeta arrowMeta = new Ins_PageDesign_CalloutArrowItemMeta(arrowData);
            arrowMeta.ParentSlotMeta = ParentSlotMeta;
            arrowMeta.ParentCalloutMeta = this;
            m_calloutArrowMetaList.Add(arrowMeta);
        }
    }

    // イベントハンドル
    void AddEventHandler()
    {
        m_ItemData.DataChanged += NotifyChanged;
        m_ItemData.StyleChanged += NotifyStyleChanged;
        m_ItemData.DepthChanged += NotifyDepthChanged;
        // Besides the data's own events, three shared Ins_StyleData events also trigger
        // NotifyStyleChanged on this callout.
        EventDelegate.Add(Ins_StyleData.onChanged, NotifyStyleChanged);
        EventDelegate.Add(Ins_StyleData.onChangedCalloutStyle, NotifyStyleChanged);
        EventDelegate.Add(Ins_StyleData.onChangedCallout, NotifyStyleChanged);
    }

    // イベントハンドルの解除
    void RemoveEventHandler()
    {
        m_ItemData.DataChanged -= NotifyChanged;
        m_ItemData.StyleChanged -= NotifyStyleChanged;
        m_ItemData.DepthChanged -= NotifyDepthChanged;
        // These removals must mirror AddEventHandler exactly, or the static style events keep
        // calling this meta after Destroy.
        EventDelegate.Remove(Ins_StyleData.onChanged, NotifyStyleChanged);
        EventDelegate.Remove(Ins_StyleData.onChangedCalloutStyle, NotifyStyleChanged);
        EventDelegate.Remove(Ins_StyleData.onChangedCallout, NotifyStyleChanged);
    }

    public void NotifyChanged()
    {
        if (onChanged != null) onChanged.Invoke();

        if(ParentStepMeta != null)
        {
            // Any data change also asks the parent step to refresh all of its callouts.
            ParentStepMeta.NotifyChangedCalloutAll();
        }

    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null) onStyleChanged.Invoke();

        if (ParentStepMeta != null)
        {
            ParentStepMeta.NotifyChangedCalloutStyle();
        }
    }

    public void NotifyDepthChanged()
    {
        if (onDepthChanged != null) onDepthChanged.Invoke();
        // Depth changes go up to the page through the slot, and both links are checked for null.
        if(ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
        {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void Destroy()
    {
        // RemoveEventHandler dereferences m_ItemData, so Destroy needs data to be assigned.
        RemoveEventHandler();
        foreach(Ins_PageDesign_CalloutStepItemMeta stepMeta in m_calloutStepMetaList)
        {
            stepMeta.Destroy();
        }
        foreach(Ins_PageDesign_CalloutArrowItemMeta arrowMeta in m_calloutArrowMetaList)
        {
            arrowMeta.Destroy();
        }
    }
}
