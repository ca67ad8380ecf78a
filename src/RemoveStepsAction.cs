using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Undo entry for removing several steps. The indexes are captured before any step is removed.
/// </summary>
public class RemoveStepsAction : UndoAction
{
    ICollection<LDrawStep> stepList;

    Dictionary<LDrawStep, int> stepToIndexMap;

    Dictionary<LDrawStep, List<LDrawPart>> stepToPartMap;
    public RemoveStepsAction()
    {
        stepList = new List<LDrawStep>();
        stepToIndexMap = new Dictionary<LDrawStep, int>();
        stepToPartMap = new Dictionary<LDrawStep, List<LDrawPart>>();
    }
    public RemoveStepsAction(ICollection<LDrawStep> stepList) : this()
    {

        foreach (LDrawStep step in stepList)
        {
            this.stepList.Add(step);
            // Each index is recorded while all of the steps are still present. Undo reinserts them
            // in ascending index order, so each lands at its recorded index.
            stepToIndexMap[step] = step.ParentModel.Steps.IndexOf(step);
            stepToPartMap[step] = new List<LDrawPart>();
            foreach (LDrawPrimitive prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    stepToPartMap[step].Add(prim as LDrawPart);
                }
            }
        }
    }

    public override void undo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        foreach (LDrawStep step in stepList.OrderBy(s => stepToIndexMap[s]))
        {
            // For each step, its bricks are removed, the step is reinserted, and then the bricks
            // are added to it. Adding bricks before the step exists would leave them without a
            // parent step.
            BelleMexWrapper.Instance.removeBricks(stepToPartMap[step], false, true, true);
            BelleMexWrapper.Instance.insertStep(stepToIndexMap[step], step, false, true);
            BelleMexWrapper.Instance.addBricks(step, stepToPartMap[step], false, true);
        }
    }

    /// <summary>
    /// Local operation, no sending commands to the server to perform this action.
    /// </summary>
    public void undoLocally()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        foreach (LDrawStep step in stepList.OrderBy(s => stepToIndexMap[s]))
        {
            // This is the same sequence as undo, but with the last argument set to false on each
            // call.
            BelleMexWrapper.Instance.removeBricks(stepToPartMap[step], false, true, false);
            BelleMexWrapper.Instance.insertStep(stepToIndexMap[step], step, false, false);
            BelleMexWrapper.Instance.addBricks(step, stepToPartMap[step], false, false);
        }
    }

    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        // Redo removes the steps again one at a time, in the stored order.
        foreach (LDrawStep step in stepList)
        {
            BelleMexWrapper.Instance.removeStep(step, false);
        }
    }
}
