/*
 * Outcomes a login attempt can report.
 */
namespace Studio.Application.Services.Backend
{
    public enum LoginStatus
    {
        /// <summary>
        /// As the first member, Undefined is value 0, the default of an unset LoginStatus.
        /// </summary>
        Undefined,
        Success,
        Canceled,
        Timeout,
        AccountLinkRequired,
        AgeGateFailed,
        AlreadyLoggingIn,
        InvalidParameter,
        Underage,
        AccountNotLinked,
        UnknownError,
        CancelledByUser,
        InvalidAccountForBetaService,
        PasswordReset,
        AccountRecovery,
        BlockedMachine,
    }
}
