namespace Studio.Application.Actions
{
    public enum UndoType
    {
        /// <summary>
        /// Being the default, None lets an omitted or uninitialised value be detected.
        /// </summary>
        None, // placeholder value to enforce passing in a value.
        NewAction, // change will be recorded with a new action. User can undo/redo.
        SubAction // change will be recorded within an existing action. Call should not be undone/redone directly.
    }
}
