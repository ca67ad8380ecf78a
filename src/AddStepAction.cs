/// <summary>
/// 스텝을 추가하는 명령.
/// </summary>
public class AddStepAction : UndoAction
{

    /// <summary>
    /// The same step object is removed by undo and added back by redo. Both calls pass false as the
    /// second argument.
    /// </summary>
    private LDrawStep step;

    public AddStepAction()
    {
        
    }

    public AddStepAction(LDrawStep step) : this()
    {
        this.step = step;
    }
    
    public override void undo()
    {
        setEditingPart();
        
        BelleMexWrapper.Instance.removeStep(step, false);        
    }

    public override void redo()
    {
        setEditingPart();
        
        BelleMexWrapper.Instance.addStep(step, false);
    }
}
