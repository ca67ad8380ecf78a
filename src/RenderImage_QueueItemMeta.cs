/*
 * Pairs a RenderQueueItem with per-row UI state and reports changes through two callbacks.
 * onChanged fires for content or status changes of the job. onSelectionStateChanged fires for the
 * selected, move-to-last and missing-data flags. Each setter fires only when its value actually
 * changes.
 */
using UnityEngine;

public class RenderImage_QueueItemMeta
{
	public delegate void VoidDelegate();

	bool m_isSelected;
	public VoidDelegate onChanged;

	public VoidDelegate onSelectionStateChanged;

	RenderQueueItem m_RenderQueueItem;

	public bool IsSelected
	{
		get { return m_isSelected; }
		set
		{
			if (m_isSelected == value) return;
			m_isSelected = value;
			NotifyChangedSelectionState();
		}
	}

	public bool IsEnabledMoveToLast
	{
		get { return m_IsEnabledMoveToLast; }
		set
		{
			if (m_IsEnabledMoveToLast == value) return;
			m_IsEnabledMoveToLast = value;
			NotifyChangedSelectionState();
		}
	}

	private bool m_IsDataFileMissing;

	public bool IsDataFileMissing
	{
		get { return m_IsDataFileMissing; }
		set
		{
			if (m_IsDataFileMissing == value) return;
			m_IsDataFileMissing = value;
			NotifyChangedSelectionState();
		}
	}

	/// <summary>
	/// Moves the status subscription to the new item and raises onChanged. When called from the
	/// constructor no listener exists yet, so that call only stamps the time.
	/// </summary>
	public RenderQueueItem RenderQueueItem
	{
		get { return m_RenderQueueItem; }
		set
		{
			if (m_RenderQueueItem == value) return;
			RemoveEventHander();
			m_RenderQueueItem = value;
			AddEventHandler();
			NotifyChanged();
		}
	}

	void AddEventHandler()
	{
		if (m_RenderQueueItem == null) return;
		m_RenderQueueItem.onChangeStatus += HandleChanged;
	}

	void RemoveEventHander()
	{
		if (m_RenderQueueItem == null) return;
		m_RenderQueueItem.onChangeStatus -= HandleChanged;
	}

	void HandleChanged(bool shouldFlush)
	{
		NotifyChanged();
	}

	void HandleChangedSelectionState()
	{
		NotifyChangedSelectionState();
	}

	public int LastChangedTime { get; set; }

	public RenderImage_QueueItemMeta(RenderQueueItem renderQueueItem)
	{
		RenderQueueItem = renderQueueItem;
	}

	/// <summary>
	/// The queue item's event holds a reference back to this meta, so Destroy must be called to
	/// detach it.
	/// </summary>
	public void Destroy()
	{
		RemoveEventHander();
	}

	public void NotifyChanged()
	{
		// Records the frame number of the most recent content change.
		LastChangedTime = Time.frameCount;
		if (onChanged != null)
			onChanged();
	}

	public void NotifyChangedSelectionState()
	{
		if (onSelectionStateChanged != null)
			onSelectionStateChanged();
	}

	private bool m_IsEnabledMoveToLast = true;
}
