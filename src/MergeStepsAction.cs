using System.Collections.Generic;


/// <summary>
/// Undo entry for merging instruction steps. The first step in the list is the one that survives
/// the merge, and the other steps are folded into it.
/// </summary>
public class MergeStepsAction : UndoAction
{
    List<LDrawStep> stepList;

    Dictionary<LDrawStep, int> stepToIndexMap;

    Dictionary<LDrawStep, List<LDrawPart>> stepToPartMap;
    public MergeStepsAction()
    {
        stepList = new List<LDrawStep>();
        stepToIndexMap = new Dictionary<LDrawStep, int>();
        stepToPartMap = new Dictionary<LDrawStep, List<LDrawPart>>();
    }
    public MergeStepsAction(List<LDrawStep> stepList) : this()
    {

        foreach (LDrawStep step in stepList)
        {
            this.stepList.Add(step);
            // The index is captured now, before the merge, so that undo can reinsert each step at
            // the position it held originally.
            stepToIndexMap[step] = step.ParentModel.Steps.IndexOf(step);
            // The parts are recorded per step so that undo can hand each step back exactly the
            // bricks that it owned before the merge.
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
        //Revert from the last merged step (the one with only reference).
        for (int i = 1; i < stepList.Count; i++)
        {
            LDrawStep step = stepList[i];
            // The bricks are removed from the merged step first, then the step is reinsertion, and
            // only then are the bricks added back to it. Adding them before the step exists would
            // leave them without a parent step.
            BelleMexWrapper.Instance.removeBricks(stepToPartMap[step], false, true, true);
            BelleMexWrapper.Instance.insertStep(stepToIndexMap[step], step, false, true);
            BelleMexWrapper.Instance.addBricks(step, stepToPartMap[step], false, true);

        }
    }

    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        // mergeSteps receives the whole list and merges it in one call, as the merge itself did.
        BelleMexWrapper.Instance.mergeSteps(stepList, false);
    }
}
