
/// <summary>
/// Undo step that moves one step between two recorded indexes with changeStepIndex after calling
/// setEditingPart. Undo targets fromIndex and redo targets toIndex. Each direction then tells the
/// step editor, if one is open, that the current step changed.
/// </summary>
public class ChangeStepIndexAction : UndoAction {
	private LDrawStep step;

	private int fromIndex;

	private int toIndex;

	public ChangeStepIndexAction ()
	{
	}

	public ChangeStepIndexAction (LDrawStep step,
		int fromIndex,
		int toIndex) : this ()
	{
		this.step = step;
		this.fromIndex = fromIndex;
		this.toIndex = toIndex;
	}

	public override void undo ()
	{
		setEditingPart ();
		BelleMexWrapper.Instance.changeStepIndex (step, fromIndex, false);
		if (Ins_StepEditor.Current != null) {
			Ins_StepEditor.Current.NotifyCurrentStepModified();
		}
	}

	public override void redo ()
	{
		setEditingPart ();
		BelleMexWrapper.Instance.changeStepIndex (step, toIndex, false);
		if (Ins_StepEditor.Current != null) {
			Ins_StepEditor.Current.NotifyCurrentStepModified();
		}
	}
}
