/*
 * Declares one call that resets state for a mode switch.
 */
namespace Studio.Application.Services
{
    public interface IModeSwitchStateResetService
    {
        void ResetForModeSwitch();
    }
}
