/*
 * Shared USS class names for primary and secondary buttons.
 */
namespace Studio.View.Utility
{
    public class UIStrings
    {
        public const string ButtonPrimaryClass = "button--primary";
        public const string ButtonSecondaryClass = "button--secondary";
    }
}
