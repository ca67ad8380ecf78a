/*
 * Holds the page-design state of one color guide: its data, selection and editing flags, and four
 * change delegates. Data changes, style changes and depth changes on the data, plus the shared
 * part color guide style event, are relayed to listeners. Each of those relays also tells the
 * parent page that a child changed; selection changes go only to listeners.
 */
using System.Collections.Generic;

public class Ins_PageDesign_ColorGuideItemMeta : Ins_IPageDesign_ContentItemMeta
{
	public delegate void VoidDelegate();
	public VoidDelegate onChanged;
	public VoidDelegate onStyleChanged;
	public VoidDelegate onDepthChanged;
	public VoidDelegate onSelectionStateChanged;

	private bool m_isSelected;
	private bool m_isEditing;

	public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

	private Ins_ColorGuideItemData m_ItemData;
	public Ins_ColorGuideItemData ItemData
	{
		// Assigning the same object is ignored. Otherwise handlers leave the old data, listeners
		// are notified, and handlers attach to the new data; a null value clears the data after
		// notifying.
		set
		{
			if (m_ItemData == value)
			{
				return;
			}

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
		get
		{
			return m_ItemData;
		}
	}

	public bool IsSelected
	{
		get
		{
			return m_isSelected;
		}
		// Deselecting also ends editing, and every assignment, even of an unchanged value, fires
		// the selection event.
		set
		{
			m_isSelected = value;

			if (!m_isSelected)
			{
				m_isEditing = false;
			}

			NotifyChangedSelectionState();
		}
	}
	public bool IsEditing
	{
		get
		{
			return m_isEditing;
		}
		// Editing implies selection, so starting to edit also selects the item.
		set
		{
			m_isEditing = value;

			if (m_isEditing)
			{
				IsSelected = true;
			}
		}
	}

	void AddEventHandler()
	{
		m_ItemData.onDataChanged += NotifyChanged;
		m_ItemData.onStyleChanged += NotifyStyleChanged;
		m_ItemData.onComponentDepthChanged += NotifyDepthChanged;

		// Also listens to the shared style event, so global color guide style changes restyle this
		// item.
		EventDelegate.Add(Ins_StyleData.onChangedPartColorGuide, NotifyStyleChanged);
	}

	void RemoveEventHandler()
	{
		m_ItemData.onDataChanged -= NotifyChanged;
		m_ItemData.onStyleChanged -= NotifyStyleChanged;
		m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
		EventDelegate.Remove(Ins_StyleData.onChangedPartColorGuide, NotifyStyleChanged);
	}

	public void NotifyChanged()
	{
		if (onChanged != null)
		{
			onChanged();
		}

		if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	public void NotifyStyleChanged()
	{
		if (onStyleChanged != null)
		{
			onStyleChanged();
		}

		if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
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

		if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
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

	/// <summary>
	/// Assigns the field directly, so no handlers attach and no notification fires.
	/// </summary>
	public Ins_PageDesign_ColorGuideItemMeta()
	{
		m_ItemData = new Ins_ColorGuideItemData();
	}

	/// <summary>
	/// Goes through the ItemData setter, so handlers attach to the given data.
	/// </summary>
	public Ins_PageDesign_ColorGuideItemMeta(Ins_ColorGuideItemData data)
	{
		ItemData = data;
	}

	public void Destroy()
	{
		RemoveEventHandler();
	}

	public long ContentsKey
	{
		get
		{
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
			// The value is cast to Ins_ColorGuideItemData, so any other content type throws
			// InvalidCastException.
			ItemData = (Ins_ColorGuideItemData)value;
		}
	}
}
