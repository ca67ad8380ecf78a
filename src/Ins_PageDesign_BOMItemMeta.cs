/*
 * Wraps one Ins_BOMItemData for the page designer and relays its data, depth, parts-list and style
 * events through its own delegates, which the on-page BOM item listens to. After each relay, if a
 * parent slot is set, the parent page meta is told that a child changed. Subscriptions to the data
 * follow ItemData assignment and are released by Destroy.
 */
#region

using UnityEngine;
using Zenject;

#endregion

public class Ins_PageDesign_BOMItemMeta : Ins_IPageDesign_ContentItemMeta
{
	public delegate void VoidDelegate();

	/// <summary>
	/// Plain delegate fields, invoked only when non-null; several listeners can be combined with
	/// +=.
	/// </summary>
	public VoidDelegate onChanged;
	public VoidDelegate onDepthChanged;
	public VoidDelegate onStyleChanged;
	public VoidDelegate onPartsListChanged;

	//---------------------------
	// variables
	//---------------------------
	Ins_BOMItemData m_ItemData;

	//---------------------------
	// public properties
	//---------------------------
	public Ins_BOMItemData ItemData
	{
		get { return m_ItemData; }
		set
		{
			// Reassigning the same data is ignored. Otherwise the old data loses its handlers,
			// NotifyChanged fires even if the new value is null, and only then are handlers added
			// to the new data.
			if (m_ItemData == value)
				return;

			if (m_ItemData != null) {
				RemoveEventHandler();
			}
			m_ItemData = value;
			NotifyChanged();

			if (m_ItemData != null) {
				AddEventHandler();
			}
		}
	}

	public long ContentsKey => -1;

	public Ins_IContentItemData ContentsItemData
	{
		get { return m_ItemData; }
		// An explicit cast, so passing another content type throws InvalidCastException.
		set { ItemData = (Ins_BOMItemData)value;}
	}

	public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }
	public bool IsSelected { get; set; }

	//---------------------------
	// private methods
	//---------------------------
	void AddEventHandler()
	{
		if (m_ItemData == null)
		{
			return;
		}

		m_ItemData.onDataChanged += NotifyChanged;
		m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
		m_ItemData.onPartsListChanged += NotifyPartsListChanged;
		m_ItemData.onStyleChanged += NotifyStyleChanged;
	}

	void RemoveEventHandler()
	{
		if (m_ItemData == null)
		{
			return;
		}

		m_ItemData.onDataChanged -= NotifyChanged;
		m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
		m_ItemData.onPartsListChanged -= NotifyPartsListChanged;
		m_ItemData.onStyleChanged -= NotifyStyleChanged;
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

	public void NotifyChanged()
	{
		if (onChanged != null)
		{
			onChanged();
		}

		if (ParentSlotMeta != null)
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

		if (ParentSlotMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	public void NotifyPartsListChanged()
	{
		if (onPartsListChanged != null)
		{
			onPartsListChanged();
		}

		if (ParentSlotMeta != null)
		{
			ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
		}
	}

	//---------------------------
	// public methods
	//---------------------------
	public Ins_PageDesign_BOMItemMeta()
	{
		// The data object is assigned directly, not through ItemData, so its subscriptions
		// are added here.
		m_ItemData = new Ins_BOMItemData();
		AddEventHandler();
	}

	public Ins_PageDesign_BOMItemMeta(Ins_BOMItemData data)
	{
		// Goes through the ItemData setter, so handlers are attached; no listeners or parent slot
		// exist yet, so its notification reaches nobody.
		ItemData = data;
	}

	public void Destroy()
	{
		// Detaches from the data so the data no longer calls into this meta; the meta's own
		// delegates are left in place.
		RemoveEventHandler();
	}
}
