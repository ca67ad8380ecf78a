namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// Signal that fires when the home screen is opened.
    /// </summary>
    public class HomeScreenOpenSignal
    {
    }
}
