/// <summary>
/// The kind of a message between collaborating builders.
/// </summary>
public enum CollaborationMsgT
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order (LoadModel 0, Chat 3,
    /// EditFlexibleElement 24), so inserting or reordering a member renumbers every member after
    /// it.
    /// </summary>
    LoadModel,
    JoinABuilder,
    LeaveABuilder,
    Chat,
    SelectingBricks,
    AddBricks,
    InsertBrick,
    DeleteBricks,
    TransformUpdatedBricks,
    ChangeBricksColor,
    Connect,
    InsertStep,
    DeleteSteps,
    MergeSteps,
    UpdateStepInfo,
    CreateSubModel,
    PartsOutSubModel,
    UnlinkSubModel,
    LinkSubModel,
    RenameSubModel,
    EditSubModel,
    EditSubModelEnd,
    EditAssembly,
    EndEditAssembly,
    EditFlexibleElement,
    EndEditFlexibleElement,
}
