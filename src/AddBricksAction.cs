/*
 * Records the parts added to a step, so that undo removes them and redo adds them back to that
 * step. undo and undoLocally save the first part's parent step before removing the parts. redo
 * adds the parts back into that saved step, so an undo must run first to give redo its target.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// 특정 스텝에 벽돌들을 추가하는 명령
/// </summary>
public class AddBricksAction : UndoAction
{
    // 파츠 추가 Undo 하려면 부모 스텝 필요
    private LDrawStep parentStep;
    /// <summary>
    /// The list constructor copies parts in one by one, so later changes to the caller's list do
    /// not alter what this action undoes.
    /// </summary>
    private List<LDrawPart> partList = new List<LDrawPart>();

    public AddBricksAction()
    {
        
    }

    public AddBricksAction(LDrawPart part) : this()
    {
        partList.Add(part);
    }

    public AddBricksAction(List<LDrawPart> partList) : this()
    {
        foreach (var part in partList)
        {
            this.partList.Add(part);
        }
    }

    public override void undo()
    {
        setEditingPart();

        if (partList.Count == 0) return;
        
        // All parts are put back into the first part's step. It is read here, before removeBricks
        // runs, so redo can re-add the parts where they were.
        parentStep = partList[0].ParentStep;

        BelleMexWrapper.Instance.removeBricks(partList, false, false, true);
    }

    public void undoLocally()
    {
        setEditingPart();

        if (partList.Count == 0) return;
        
        parentStep = partList[0].ParentStep;

        // Differs from undo only in passing false as the last argument to removeBricks.
        BelleMexWrapper.Instance.removeBricks(partList, false, false, false);
    }


    public override void redo()
    {
        setEditingPart();

        if (partList.Count == 0) return;
        
        // parentStep is still null here unless undo or undoLocally has run on this instance.
        BelleMexWrapper.Instance.addBricks(parentStep, partList, false, true);
    }
}
