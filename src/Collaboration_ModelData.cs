using System;

/// <summary>
/// A model as sent between collaborating builders: its file names, its id on the sender (luid)
/// and in the session (uid), and its steps.
/// </summary>
[Serializable]
public class Collaboration_ModelData
{
    public string modelFileName;
    public string originalFileName;
    public int uid;
    public int luid;
    public Collaboration_StepData[] steps;
}
