/// <summary>
/// Undo entry for renaming a model. The old name is read from FileName when the action is created.
/// </summary>
public class RenameModelAction : UndoAction
{
    /// <summary>
    /// internal model reference.
    /// </summary>
    LDrawModel model;

    string oldName;

    string newName;

    public RenameModelAction()
    {
    }

    public RenameModelAction(LDrawModel model, string newName) : this()
    {
        this.model = model;
        oldName = model.FileName;
        this.newName = newName;
    }

    public override void undo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        // Undo and redo both apply a stored name, so repeating either one gives the same result.
        BelleMexWrapper.Instance.renameModel(model, oldName, false, true);
    }

    public override void redo()
    {
        // Restore to the selecting editing part before the action.
        setEditingPart();
        BelleMexWrapper.Instance.renameModel(model, newName, false, true);
    }
}
