/*
 * Write-only Depth property; there is no getter to read it back.
 */
namespace Script.InstructionMaker
{
    public interface IDepthSetter
    {
        int Depth { set; }
    }
}
