/*
 * Holds the data behind one step card in the step editor list: the step, its title and depth, a
 * cached texture and part list, and a link to its card UI. Assigning Step moves the step-event
 * subscriptions to the new step. Those events are re-raised through onStepContentsChanged and
 * onStepDescChanged.
 */
using Studio.View;
using System.Collections.Generic;
using UnityEngine;

// STEP CARD ITEM META DATA
public class Ins_StepEditor_StepItemMeta : StepList_ItemMeta
{
	public Ins_StepEditor_StepItemMeta(LDrawStep step, int index = 0, int depth = 0)
		: base(MetaTypeT.EmptyStep)
	{
		// The base is built as an empty step, and the type is then switched to step item.
		MetaType = MetaTypeT.StepItem;
		Step = step;
		Depth = depth;

		// With index 3 the title is "Step 3"; the default index gives "Step 0".
		Title = "Step " + index.ToString();
	}

	// parent model item meta
	public Ins_StepEditor_SubModelItemMeta ParentModelItemMeta
	{
		get; set;
	}

	// cached texture
	public Texture CachedTexture
	{
		get; set;
	}

	// cached part list to show
	public List<LDrawPart> CachedPartListToShow
	{
		get; set;
	}

	// step item ui
	private Ins_StepEditor_StepCardItem m_stepItem;
	public Ins_StepEditor_StepCardItem StepItem
	{
		get { return m_stepItem; }
		set
		{
			if (m_stepItem == value)
				return;

			m_stepItem = value;
		}
	}

	private LDrawStep m_step;
	public LDrawStep Step
	{
		get { return m_step; }
		set
		{
			// Unhooking the previous step first keeps a replaced step from still raising events
			// into this meta.
			if(m_step != null)
			{
				m_step.onChangedSubPrimitive -= HandleStepContentsChanged;
				m_step.onChangedDesc -= HandleStepDescChanged;
			}

			m_step = value;

			if(m_step != null)
			{
				m_step.onChangedSubPrimitive += HandleStepContentsChanged;
				m_step.onChangedDesc += HandleStepDescChanged;
			}
		}
	}

	public override void UpdateState()
	{
		if( StepItem != null)
		{
			// If UpdateAll returns false the flag stays set, so the update is tried again later;
			// with no card there is nothing to refresh.
			if (StepItem.UpdateAll() == true)
				IsNeedUpdateState = false;
		}
		else
		{
			IsNeedUpdateState = false;
		}
	}

	public override void ApplyChanges()
	{
		IsNeedApplyChanges = false;
	}

	private void HandleStepContentsChanged(LDrawPrimitive primitive)
	{
		// The changed primitive is dropped, so listeners only learn that the contents changed.
		NotifyStepContentsChanged();
	}

	public void NotifyStepContentsChanged()
	{
		if (onStepContentsChanged != null) onStepContentsChanged();
	}

	private void HandleStepDescChanged()
	{
		if (onStepDescChanged != null) onStepDescChanged();
	}

	public StepList_ItemMeta.VoidDelegate onStepContentsChanged;
	public StepList_ItemMeta.VoidDelegate onStepDescChanged;
}
