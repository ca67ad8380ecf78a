/*
 * Records relinking a set of parts to one submodel, keeping each part's previous submodel and
 * transform. The constructor reads each part's current transform as the new one, so it must run
 * after the relinking. The lists are indexed in parallel and held by reference, not copied.
 */
using System.Collections.Generic;
using UnityEngine;

public class LinkSubmodelsAction: UndoAction
{
    private List<LDrawModel> oldModelList;
    private LDrawModel newModel;

    private List<LDrawPart> partList;

    private List<Matrix4x4> oldTransformList;
    private List<Matrix4x4> newTransformList;

    public LinkSubmodelsAction() { }

    public LinkSubmodelsAction(List<LDrawPart> partList, List<LDrawModel> oldModelList,List<Matrix4x4> oldTransformList, LDrawModel newModel):this()
    {
        this.oldModelList = oldModelList;
        this.newModel = newModel;
        this.partList = partList;
        this.oldTransformList = oldTransformList;
        newTransformList = new List<Matrix4x4>();
        foreach (var lDrawPart in partList)
        {
            newTransformList.Add(lDrawPart.TransformMatrix);
        }
    }

    public override void undo()
    {
        this.setEditingPart();
        for (int i = 0; i < partList.Count; i++)
        {
            // Parts already on their target model are skipped, and their transform is left as it
            // is.
            if (partList[i].Model != oldModelList[i])
            {
                // The transform is set after relinking, so the recorded matrix is the one that
                // remains.
                BelleMexWrapper.Instance.linkAPartToSubModel(partList[i], oldModelList[i], false);
                partList[i].TransformMatrix = oldTransformList[i];
            }
        }
    }

    public override void redo()
    {
        this.setEditingPart();
        for (int i = 0; i < partList.Count; i++)
        {
            if (partList[i].Model != newModel)
            {
                BelleMexWrapper.Instance.linkAPartToSubModel(partList[i],newModel,false);
                partList[i].TransformMatrix = newTransformList[i];
            }
        }
    }
}
