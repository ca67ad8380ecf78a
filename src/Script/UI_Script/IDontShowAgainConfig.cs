/*
 * Read-only flag saying whether a prompt was set to not show again.
 */
namespace Script.UI_Script
{
    public interface IDontShowAgainConfig
    {
        bool IsDontShowAgain { get; }
    }
}
