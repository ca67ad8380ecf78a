using System.Collections.Generic;


/// <summary>
/// Undo entry for removing one step. The step's index and its parts are captured when the action is
/// constructed.
/// </summary>
public class RemoveStepAction : UndoAction
{
    LDrawStep step;

    int stepIndex;

    List<LDrawPart> partList;
    public RemoveStepAction()
    {
        partList = new List<LDrawPart>();
    }
    public RemoveStepAction(LDrawStep step) : this()
    {
        this.step = step;
        stepIndex = step.ParentModel.Steps.IndexOf(step);
        foreach (LDrawPrimitive prim in step.SubPrimitives)
        {
            if (prim is LDrawPart)
            {
                partList.Add(prim as LDrawPart);
            }
        }
    }

    public override void undo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        // The bricks are detached from wherever they are now, then the step is reinserted, and
        // then the bricks are added back to it. This order ensures the step exists before the
        // bricks are added to it.
        BelleMexWrapper.Instance.removeBricks(partList, false, true, true);
        BelleMexWrapper.Instance.insertStep(stepIndex, step, false, true);
        BelleMexWrapper.Instance.addBricks(step, partList, false, true);
    }

    /// <summary>
    /// Local operation, no sending commands to the server to perform this action.
    /// </summary>
    public void undoLocally()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        // This mirrors undo, but with the last argument set to false on each call.
        BelleMexWrapper.Instance.removeBricks(partList, false, true, false);
        BelleMexWrapper.Instance.insertStep(stepIndex, step, false, false);
        BelleMexWrapper.Instance.addBricks(step, partList, false, false);
    }

    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        BelleMexWrapper.Instance.removeStep(step, false);
    }
}
