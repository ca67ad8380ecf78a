/*
 * Lists the application's modes, numbered 0 to 2: initialization, building and instructions.
 */
namespace Script.StudioZenject
{
    public enum StudioMode
    {
        Initialization = 0,
        Build = 1,
        Instruction = 2,
    }
}
