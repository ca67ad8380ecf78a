namespace Studio.Application.Services.Info
{
    /// <summary>
    /// Identifies the current launch of the application.
    /// </summary>
    public interface IAppLaunchIDService
    {
        long CurrentAppLaunchID { get; }
    }
}
