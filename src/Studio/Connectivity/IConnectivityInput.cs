/*
 * Abstracts the Shift, Cmd and Ctrl modifier-key queries behind an interface.
 */
namespace Studio.Connectivity
{
    public interface IConnectivityInput
    {
        bool IsShiftPressed();
        bool IsCmdPressed();
        bool IsCtrlPressed();
    }
}
