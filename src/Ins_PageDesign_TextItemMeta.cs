/*
 * Wraps a text item's data for the page designer. It forwards the data's change and depth events
 * to its own events and to the parent page meta. It also holds view-only state: whether the item
 * is selected or being edited, and its font family. The ItemData setter moves the event handlers
 * from the old data object to the new one, so only the current data can raise events here.
 * Selection and editing are kept consistent: deselecting ends editing, and starting to edit
 * selects the item. Destroy detaches from the data.
 */
using Script.InstructionMaker.PageDesign;
using Script.InstructionMaker.DataV2;
using System;


public class Ins_PageDesign_TextItemMeta : Ins_PageDesign_IContentItemMetaNew, Ins_IPageDesign_ContentItemMeta
{
    /// <summary>
    /// The event handlers are attached to this object only while it is non-null.
    /// </summary>
    private Ins_TextItemData m_ItemData = null;

    public event Action OnChanged = null;
    public event Action OnDepthChanged = null;

    public event Action OnSelectionStateChanged = null;

    //viewmodel
    private bool _isSelected = false;
    private bool _isEditing = false;
    private int selectionStart;
    private int selectionEnd;

    string m_currentFontFamily = "";

    public Ins_TextItemData ItemData
    {
        get { return m_ItemData; }
        set
        {
            // Assigning the same instance again does nothing, so handlers are never attached twice
            // and no extra notification fires.
            if (this.m_ItemData == value)
                return;

            if (m_ItemData != null)
            {
                // update 방식
                RemoveEventHandler();
            }

            m_ItemData = value;
            // Listeners are notified even when the new data is null.
            NotifyChanged();

            if (m_ItemData != null)
                AddEventHandler();
        }
    }

    /// <summary>
    /// This wrapper always reports a contents key of -1.
    /// </summary>
    public long ContentsKey => -1;

    /// <summary>
    /// This explicit interface property has its own storage and is not linked to ItemData.
    /// </summary>
    Ins_IContentItemData Ins_IPageDesign_ContentItemMeta.ContentsItemData { get; set; }

    /// <summary>
    /// Assigning data of another content type throws an InvalidCastException from the cast, while
    /// null is passed through to ItemData.
    /// </summary>
    public IContentItemData ContentsItemData { get => m_ItemData; set => ItemData = (Ins_TextItemData)value; }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; } = null;
    public Ins_PageDesign_PageItemMeta ParentPageMeta { get; set; } = null;

    public bool IsSelected
    {
        get { return _isSelected; }
        set
        {
            // The selection event fires on every assignment, even when the value does not change.
            _isSelected = value;

            if (!_isSelected)
                _isEditing = false;

            NotifyChangedSelectionState();
        }
    }

    public bool IsEditing
    {
        get { return _isEditing; }
        set 
        { 
            // Setting this to false does not deselect the item, but setting it to true also
            // selects it and raises the selection event.
            _isEditing = value;

            if(_isEditing == true)
                IsSelected = true;
        }
    }

    public string CurrentFontFamily
    {
        get { return m_currentFontFamily; }
        set { m_currentFontFamily = value; }
    }

    public Ins_PageDesign_TextItemMeta()
    {
        // This constructor sets the field directly and attaches handlers so events are relayed.
        m_ItemData = new Ins_TextItemData();
        AddEventHandler();
    }

    public Ins_PageDesign_TextItemMeta(Ins_TextItemData data)
    {
        // This goes through the setter, so a null argument leaves no handlers attached and a
        // non-null one gets them attached.
        this.ItemData = data;
    }


    //이벤트 핸들러 연결,해제
    private void AddEventHandler()
    {
        m_ItemData.OnDataChanged += NotifyChanged;
        m_ItemData.OnComponentDepthChanged += NotifyDepthChanged;
    }

    private void RemoveEventHandler()
    {
        m_ItemData.OnDataChanged -= NotifyChanged;
        m_ItemData.OnComponentDepthChanged -= NotifyDepthChanged;
    }

    private void NotifyChanged()
    {
        OnChanged?.Invoke();
        // The parent page meta is told too, so the page can react to any child changing.
        ParentPageMeta?.NotifyChildStateChanged();
    }

    private void NotifyDepthChanged()
    {
        OnDepthChanged?.Invoke();
        ParentPageMeta?.NotifyChildStateChanged();
    }

    private void NotifyChangedSelectionState()
    {
        OnSelectionStateChanged?.Invoke();
    }

    /// <summary>
    /// Removes the handlers so the data no longer calls into this wrapper.
    /// </summary>
    public void Destroy()
    {
        RemoveEventHandler();
    }

}
