/*
 * Wraps one Ins_PageDesign_PageItemMeta for a thumbnail card and re-raises its events. Lock,
 * layout, child and content changes become onChanged, and selection changes become
 * onSelectionStateChanged, which the card turns into redraw flags. Each change drops CachedTexture
 * and stamps LastChangedTime, which marks the card's thumbnail as stale. The meta also deselects
 * itself when the list raises onPrepareClearSelection.
 */
using UnityEngine;

public class Ins_PageDesign_PageCardItemMeta
{
    public Ins_PageDesign_PageCardItemMeta() {}
    public Ins_PageDesign_PageCardItemMeta(Ins_PageDesign_PageItemMeta pageItemMeta) {
        PageItemMeta = pageItemMeta;
    }

    public VoidDelegate onChanged;
    public VoidDelegate onSelectionStateChanged;
    public delegate void VoidDelegate();

    private bool m_isSelected;
    public bool IsSelected {
        get => m_isSelected;
        set {
            // Setting the same value raises nothing, so HandlePrepareClearSelection only notifies
            // cards that were selected.
            if ( m_isSelected == value ) {return;}
            m_isSelected = value;
            NotifyChangedSelectionState();
        }
    }

    public Texture CachedTexture { get; set; }

    private Ins_PageDesign_PageItemMeta m_ItemMeta;
    public Ins_PageDesign_PageItemMeta PageItemMeta {
        get => m_ItemMeta;
        set {
            // Notifies even when the new page is null, so the card drops its old thumbnail.
            if (m_ItemMeta == value) {return;}
            RemoveEventHandler();
            m_ItemMeta = value;
            AddEventHandler();
            NotifyChanged();
        }
    }

    private void AddEventHandler()
    {
        if (m_ItemMeta == null) {return;}
        m_ItemMeta.OnLockChanged += HandleChanged;
        m_ItemMeta.OnLayoutChanged += HandleChanged;
        m_ItemMeta.OnChildStateChanged += HandleChanged;
        m_ItemMeta.OnSelectionStateChanged += HandleChangedSelectionState;
        m_ItemMeta.OnContentItemsChanged += HandleChanged;
        // This subscription is on a static list, so it stays until RemoveEventHandler runs through
        // a page swap or Destroy.
        EventDelegate.Add(Ins_PageDesign_PageCardList.onPrepareClearSelection, HandlePrepareClearSelection);
    }

    private void RemoveEventHandler()
    {
        if (m_ItemMeta == null) {return;}
        m_ItemMeta.OnLockChanged -= HandleChanged;
        m_ItemMeta.OnLayoutChanged -= HandleChanged;
        m_ItemMeta.OnChildStateChanged -= HandleChanged;
        m_ItemMeta.OnSelectionStateChanged -= HandleChangedSelectionState;
        m_ItemMeta.OnContentItemsChanged -= HandleChanged;
        EventDelegate.Remove(Ins_PageDesign_PageCardList.onPrepareClearSelection, HandlePrepareClearSelection);
    }

    private void HandlePrepareClearSelection()
    {
        IsSelected = false;
    }

    private void HandleChanged() { NotifyChanged(); }
    private void HandleChangedSelectionState() { NotifyChangedSelectionState(); }

    /// <summary>
    /// Frame counts from Time.frameCount; the card compares the two to decide whether CachedTexture
    /// can be reused.
    /// </summary>
    public int LastChangedTime { get; set; }
    public int LastRenderTime { get; set; }
    public void NotifyChanged()
    {
        CachedTexture = null;
        LastChangedTime = Time.frameCount;
        if (onChanged != null) { onChanged();}
    }

    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null) { onSelectionStateChanged();}
    }

    public void Destroy()
    {
        RemoveEventHandler();
    }
}
