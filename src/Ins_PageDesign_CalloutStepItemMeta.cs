/*
 * Wraps a callout step's data and tracks a cached preview texture together with whether that
 * preview is stale. A data change marks the preview dirty, then notifies onChanged and the parent
 * callout's style notification. Assigning a new preview clears the dirty flag and raises
 * onCachedStepPreviewChanged.
 */
using PriviNex;
using System;
using UnityEngine;


/// <summary>
/// ステップ内のコールアウトを管理するクラス
/// </summary>
public class Ins_PageDesign_CalloutStepItemMeta : Ins_IPageDesign_ContentItemMeta
{
    // Delegate
    public delegate void VoidDelegate();
    public VoidDelegate onChanged = null;
    public VoidDelegate onCachedStepPreviewChanged = null;

    // Members
    Ins_CalloutStepItemData m_ItemData;

    /// <summary>
    /// The flag starts true, so the first refresh always renders.
    /// </summary>
    bool m_isCachedStepPreviewDirty = true;
    UnityEngine.Texture m_CachedStepPreview;

    // Functions
    public Ins_CalloutStepItemData ItemData
    {
        get { return m_ItemData; }
        set
        {
            if (m_ItemData == value) return;
            if (m_ItemData != null)
            {
                RemoveEventHandler();
            }
            m_ItemData = value;
            // Listeners are notified before the new handlers are attached; this also marks the
            // preview dirty.
            NotifyChanged();
            if (m_ItemData != null)
            {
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
            ItemData = (Ins_CalloutStepItemData)value;
        }
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public Ins_PageDesign_CallOutItemMeta ParentCalloutMeta { get; set; }


    public UnityEngine.Texture CachedStepPreview
    {
        get
        {
            return m_CachedStepPreview;
        }
        set
        {
            // Assigning the same texture again returns here, so it does not clear the dirty flag.
            if (value == m_CachedStepPreview) return;
            m_CachedStepPreview = value;
            IsCachedStepPreviewDirty = false;
            if (onCachedStepPreviewChanged != null) onCachedStepPreviewChanged.Invoke();
        }
    }

    public bool IsCachedStepPreviewDirty
    {
        get
        {
            // A missing preview counts as dirty whatever the flag says, so assigning null clears
            // the flag but still reads as dirty.
            return CachedStepPreview == null || m_isCachedStepPreviewDirty;
        }
        set
        {
            m_isCachedStepPreviewDirty = value;
        }
    }

    //Constructor
    public Ins_PageDesign_CalloutStepItemMeta()
    {
        // Without an argument, the meta starts with a fresh empty data object.
        ItemData = new Ins_CalloutStepItemData();
    }

    public Ins_PageDesign_CalloutStepItemMeta(Ins_CalloutStepItemData data)
    {
        ItemData = data;
    }

    //イベントハンドル
    void AddEventHandler()
    {
        m_ItemData.onDataChanged += NotifyChanged;
    }

    //イベントハンドルの解除
    void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= NotifyChanged;
    }

    public void NotifyChanged()
    {
        // The preview is marked dirty before the listeners run, so a refresh they trigger renders
        // again.
        IsCachedStepPreviewDirty = true;

        if (onChanged != null) onChanged.Invoke();

        // コールアウトに対しても通知
        if(ParentCalloutMeta != null)
        {
            // Step changes are reported to the callout as a style change, which the callout passes
            // on to its parent step.
            ParentCalloutMeta.NotifyStyleChanged();
            
        }
    }

    public void Destroy()
    {
        // RemoveEventHandler dereferences m_ItemData, so Destroy needs data to be assigned.
        RemoveEventHandler();
    }


    // Properties
    public int StepNumber
    {
        get;
        set;
    }
}
