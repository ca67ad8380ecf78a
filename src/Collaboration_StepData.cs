using System;

/// <summary>
/// A step as sent between collaborating builders: its ids, the id of its model and its parts.
/// </summary>
[Serializable]
public class Collaboration_StepData
{
    public int uid;
    public int luid;
    public int parentModelGuid;
    public Collaboration_PartData[] subParts;
}
