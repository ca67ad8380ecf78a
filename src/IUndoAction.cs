/// <summary>
/// One undoable change. A sub action is undone and redone together with the action before it.
/// </summary>
public interface IUndoAction
{
    bool IsSubAction { get; set; }

    void undo();

    void redo();
}
