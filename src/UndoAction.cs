/*
 * The constructor snapshots the active model, the submodel editing history and the assembly
 * editing part, and setEditingPart puts them back so that a subclass's undo or redo runs in the
 * context it was recorded in.
 */
using System.Collections.Generic;

public abstract class UndoAction : IUndoAction
{
    private readonly LDrawPart assemblyEditingPart;
    private readonly LDrawModel avtiveModel;
    private List<LDrawPart> submodelEditingHList;

    public UndoAction()
    {
        avtiveModel = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel;
        if (SubModelEditingManager.Instance.EditingPartHistoryList != null)
        {
            // This is a copy, so later changes to the manager's list do not alter this snapshot.
            submodelEditingHList = new List<LDrawPart>(SubModelEditingManager.Instance.EditingPartHistoryList);
        }
        assemblyEditingPart = AssemblyManager.Instance.EditingPart;
    }

    public bool IsSubAction { get; set; }
    /// <summary>
    /// Set back to the editing part after the action.
    /// Even if the original editing part is not available, we should correct the tracking.
    /// </summary>
    public void setEditingPart()
    {
        if (avtiveModel != Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel)
        {
            Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = avtiveModel;
        }
        SubModelEditingManager.Instance.EditingPart = null;
        if (submodelEditingHList != null 
            && submodelEditingHList.Count > 0)
        {
            // After the reset to null, each recorded part is assigned in order, so the last one
            // ends as the editing part; with no history it stays null.
            foreach (LDrawPart editingPart in submodelEditingHList)
            {
                SubModelEditingManager.Instance.EditingPart = editingPart;
            }
        }
        AssemblyManager.Instance.EditingPart = assemblyEditingPart;
    }

    public abstract void undo();

    public abstract void redo();
}
