/*
 * Holds the data behind one part row: the LDrawPart, its step, its parent step meta and the
 * visible row showing it. Changes to the part's visibility, colour, selection or meta info only
 * set IsNeedUpdateState. UpdateState later pushes those changes into the row through UpdateAll.
 * OnDestroy removes the handlers that the Part setter attached.
 */
using UnityEngine;
using Modules.UI;

/// <summary>
/// For UI display.
/// </summary>
public class Ins_StepEditor_PartItemMeta : StepList_ItemMeta
{
	private Ins_IStepEditor_PartItem m_partItem = null;
	public Ins_IStepEditor_PartItem PartItem
	{
		get
		{
			return m_partItem;
		}
		set
		{
			if (m_partItem == value)
				return;
			m_partItem = value;
		}
	}
	
	public Ins_StepEditor_StepItemMeta ParentStepItemMeta { get; set; }
	public Ins_StepEditor_StepCardItem ParentStepItem
	{
		get
		{
			if (ParentStepItemMeta == null)
				return null;
			return ParentStepItemMeta.StepItem;
		}
		set
		{
			if (ParentStepItemMeta == null)
				return;
			ParentStepItemMeta.StepItem = value;
		}
	}

	protected LDrawPart m_part;
	public LDrawPart Part
	{
		get
		{
			return m_part;
		}
		set
		{
			m_part = value;
			m_part.onHideChanged += OnHandleStateChanged;
			m_part.onSelectionStateChanged += OnHandleSelectionStateChanged;
			m_part.onColorChanged += OnHandleStateChanged;
			if (m_part.Model != null)
			{
				EventDelegate.Add(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
			}
			// Raises the flag right away so that a newly assigned part gets drawn.
			OnHandleStateChanged();
			if (m_part.Model != null && m_part.Model.isNullModel) {
				this.m_isShowWarningIcon = true;
			}
		}
	}

	protected LDrawStep m_step;
	public LDrawStep Step
	{
		get
		{
			return m_step;
		}
		set
		{
			m_step = value;
		}
	}

	protected bool m_isShowWarningIcon = false;

	public bool IsShowWarningIcon
	{
		get
		{
			return m_isShowWarningIcon;
		}
		set
		{
			m_isShowWarningIcon = value;
		}
	}

	protected void OnHandleSelectionStateChanged(LDrawPart part)
	{
		IsNeedUpdateState = true;
	}
	protected void OnHandleStateChanged()
	{
		IsNeedUpdateState = true;
	}

	protected void OnHandleMetaInfoModified()
	{
		IsNeedUpdateState = true;
	}

	#region Constructor

	/// <summary>
	/// The base is built as EmptyStep and then retagged as PartItem.
	/// </summary>
	public Ins_StepEditor_PartItemMeta() : base(MetaTypeT.EmptyStep)
	{
		MetaType = MetaTypeT.PartItem;
	}

	public Ins_StepEditor_PartItemMeta(LDrawPart part, int depth = 0) : this()
	{
		Part = part;
		// A missing model gives the part name as title plus a warning. A null model gives "name:
		// description" plus a warning. Otherwise the title is the model description.
		if (part.Model == null)
		{
			this.Title = part.PartName;
			this.IsShowWarningIcon = true;
		}
		else if (part.Model.isNullModel) {
			this.Title = part.PartName + ": " + part.Model.Description;
			this.IsShowWarningIcon = true;
		}
		else
		{
			Title = part.Model.Description;
		}

		Depth = depth;
	}
	#endregion

	public void OnDestroy()
	{
		if (m_part != null)
		{
			m_part.onHideChanged -= OnHandleStateChanged;
			m_part.onColorChanged -= OnHandleStateChanged;
			m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;
			if (m_part.Model != null)
			{
				EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
			}
		}
	}

	/// <summary>
	/// The flag is cleared only when the row accepted the update. With no row attached there is
	/// nothing to draw, so the flag is simply dropped.
	/// </summary>
	public override void UpdateState()
	{
		if (PartItem != null)
		{
			if (PartItem.UpdateAll())
				IsNeedUpdateState = false;
		}
		else
		{
			this.IsNeedUpdateState = false;
		}
	}
}
