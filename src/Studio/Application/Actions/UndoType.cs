namespace Studio.Application.Actions
{
    public enum UndoType
    {
        /// <summary>
        /// Being the default, None lets an omitted or uninitialised value be detected.
        /// </summary>
        None, // placeholder value to enforce passing in a value.
        NewAction, // change will be recorded with a new action. User can undo/redo.
        SubAction, // change will be recorded within an existing action. Call should not be undone/redone directly.

        /// <summary>
        /// Names the 018 callers use for the same three ways. No undo entry: Legacy (replaying an
        /// undo step), Skip, Abort and Cancel (a gesture that changed nothing).
        /// </summary>
        Legacy = None,
        Skip = None,
        Abort = None,
        Cancel = None,

        /// <summary>
        /// A new undo entry: the plain user actions (Append: each rotation edit appends its own step).
        /// </summary>
        New = NewAction,
        Add = NewAction,
        AddUndo = NewAction,
        Default = NewAction,
        Normal = NewAction,
        Save = NewAction,
        Commit = NewAction,
        Submit = NewAction,
        Replace = NewAction,
        StepAction = NewAction,
        SelectablesLock = NewAction,
        ExcludeLastUndo = NewAction,
        Append = NewAction,

        /// <summary>
        /// Recorded within the action just before it: after the bricks' own undo entry
        /// (MergeToPreviousUndo, SaveCheckpoint, MergableAction) or after an unlink (SubStep).
        /// </summary>
        SubStep = SubAction,
        MergeToPreviousUndo = SubAction,
        SaveCheckpoint = SubAction,
        MergableAction = SubAction
    }
}
