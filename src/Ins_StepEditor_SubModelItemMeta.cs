/*
 * Represents a submodel entry in the step editor list, built either from a part that references a
 * model or, in file mode, directly from a model. Handlers for part and model events retitle the
 * entry or raise IsNeedUpdateState and IsNeedApplyChanges. UpdateState and ApplyChanges clear
 * those flags, and OnDestroy detaches the handlers from the part and its model.
 */
using Script.Services;
using Studio.View;
using UnityEngine;




/// <summary>
/// set part item meta
/// </summary>
public class Ins_StepEditor_SubModelItemMeta : Ins_StepEditor_PartItemMeta
{
	public delegate void SubModelItemDelegate(Ins_StepEditor_SubModelItemMeta submodelItemMeta);

	#region public property
	//model
	private LDrawModel m_Model = null;
	public LDrawModel Model
	{
		get
		{
			// Once Part is assigned, a model stored through the setter is shadowed by the part's
			// own model.
			if (Part != null)
				return Part.Model;

			return m_Model;
		}
		set { m_Model = value; }
	}
	#endregion





	#region callback handler
	void OnHandleModelNameChanged(LDrawPart part)
	{
		Title = part.Model.ModelName;
		IsNeedUpdateState = true;
	}

	void OnHandleStateChanged(LDrawPart part)
	{
		IsNeedUpdateState = true;
	}

	void OnModelRenamed(LDrawPart part)
	{
		Title = part.PartName;
	}

	protected new void OnDestroy()
	{
		if (m_part == null)
			return;
		m_part.onHideChanged -= OnHandleStateChanged;
		m_part.onColorChanged -= OnHandleStateChanged;
		m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;
		m_part.onModelRenamed -= OnHandleModelNameChanged;
		m_part.onModelModified -= OnHandleStateChanged;
		if (m_part.Model != null)
		{
			// The model's handlers are removed only while the part still has a model.
			EventDelegate.Remove(m_part.Model.onMetaInfoModified,OnHandleMetaInfoModified);
			EventDelegate.Remove(m_part.Model.onStepIndexModified,OnHandleStepIndexModified);
		}
	}

	void OnHandleStepIndexModified()
	{
		IsNeedApplyChanges = true;
	}
	#endregion





	#region constructor
	public Ins_StepEditor_SubModelItemMeta()
		: base()
	{
		MetaType = MetaTypeT.SubModelItem;
	}

	/// <summary>
	/// part
	/// </summary>
	/// <param name="part"></param>
	/// <param name="depth"></param>
	public Ins_StepEditor_SubModelItemMeta(LDrawPart part, int depth = 0)
		: this()
	{
		this.Part = part;
		Depth = depth;
		// A part without a model is titled by its part name, a user-level submodel by its model
		// name, and any other model by its description.
		if (part.Model == null)
			Title = part.PartName;
		else if (part.Model.IsUserLevelSubModel)
			Title = part.Model.ModelName;
		else
			Title = part.Model.Description;
	}

	/// <summary>
	/// file mode
	/// </summary>
	/// <param name="model"></param>
	public Ins_StepEditor_SubModelItemMeta(LDrawModel model)
		: this()
	{
		// A file-mode entry is always top level, so its depth is fixed at 0.
		Depth = 0;
		this.Model = model;
		Title = model.ModelName;
	}
	#endregion





	#region public method
	public override void UpdateState()
	{
		// Both branches clear the flag, so the update is treated as done whether or not a part
		// card exists.
		if (PartItem != null)
		{
			IsNeedUpdateState = false;
		}
		else
			IsNeedUpdateState = false;
	}

	public override void ApplyChanges()
	{
		IsNeedApplyChanges = false;
	}
	#endregion
}
