/*
 * Records a "from" and a "to" transform matrix for each part. On undo or redo it builds matching
 * part and matrix lists from one of the maps, passes them to BelleMexWrapper.translateBricks, and
 * then calls SelectionManager.updateInitialTransform. Either both maps are filled at construction,
 * or the list-only constructor captures each part's current matrix as "from" and UpdateToTransform
 * must be called after the change. Until then, redo returns without moving anything.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransformBricksAction : UndoAction
{
    Dictionary<LDrawPart, Matrix4x4> partToFromTransform;
    Dictionary<LDrawPart, Matrix4x4> partToToTransform;
    public TransformBricksAction()
    {
        partToFromTransform = new Dictionary<LDrawPart, Matrix4x4>();
        partToToTransform = new Dictionary<LDrawPart, Matrix4x4>();
    }

    public TransformBricksAction(LDrawPart part, Matrix4x4 fromTransform, Matrix4x4 toTransform) : this()
    {
        partToFromTransform.Add(
            part,
            fromTransform);
        partToToTransform.Add(
            part,
            toTransform);
    }

    /// <summary>
    /// Values are paired by index, so both matrix lists need at least partList.Count entries, and
    /// Add throws if a part appears twice.
    /// </summary>
    public TransformBricksAction(List<LDrawPart> partList, List<Matrix4x4> fromTransforms, List<Matrix4x4> toTransforms) : this()
    {
        for (int i = 0; i < partList.Count; i++)
        {
            partToFromTransform.Add(
                partList[i],
                fromTransforms[i]);
            partToToTransform.Add(
                partList[i],
                toTransforms[i]);
        }
    }

    public TransformBricksAction(List<LDrawPart> partList) : this()
    {
        // Only partToFromTransform is set. VToTransform should be set later.
        // The usage is for any change on transform.
        for (int i = 0; i < partList.Count; i++)
        {
            // The indexer is used here, so a repeated part is stored once without throwing.
            partToFromTransform[partList[i]] = partList[i].TransformMatrix;
        }
    }

    public void UpdateToTransform(List<LDrawPart> partList)
    {
        for (int i = 0; i < partList.Count; i++)
        {
            partToToTransform[partList[i]] = partList[i].TransformMatrix;
        }
    }

    public override void undo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        // An empty map means nothing was recorded; the editing context has still been restored
        // above.
        if (partToFromTransform.Count == 0)
        {
            return;
        }
        List<LDrawPart> partList = new List<LDrawPart>();
        List<Matrix4x4> transformList = new List<Matrix4x4>();
        // Filling both lists in the same loop keeps each matrix at its part's index; for example,
        // part B at index 1 gets B's matrix at index 1.
        foreach (LDrawPart part in partToFromTransform.Keys)
        {
            partList.Add(part);
            transformList.Add(partToFromTransform[part]);
        }
        // Disable snap.
        BelleMexWrapper.Instance.translateBricks(partList, transformList, false, true);
        SelectionManager.Instance.updateInitialTransform();
    }

    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();

        if (partToToTransform.Count == 0)
        {
            return;
        }
        List<LDrawPart> partList = new List<LDrawPart>();
        List<Matrix4x4> transformlList = new List<Matrix4x4>();
        foreach (LDrawPart part in partToToTransform.Keys)
        {
            partList.Add(part);
            transformlList.Add(partToToTransform[part]);
        }
        // Disable snap.
        BelleMexWrapper.Instance.translateBricks(partList, transformlList, false, true);
        SelectionManager.Instance.updateInitialTransform();
    }
}
