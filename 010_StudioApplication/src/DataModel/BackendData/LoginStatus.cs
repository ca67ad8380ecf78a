namespace Studio.DataModel.BackendData
{
    public enum LoginStatus
    {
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
