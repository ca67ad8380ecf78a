namespace Studio.Application.RuntimeInfo.DataTypes
{
    /// <summary>
    /// Initialization is the state before either Build or Instruction mode has been entered.
    /// </summary>
    public enum StudioMode
    {
        Initialization,
        Build,
        Instruction,

        // Names the installers use for the two modes.
        BuildMode = Build,
        InstructionMode = Instruction
    }
}
