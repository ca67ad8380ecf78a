namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// Indicates the viewport layout has changed
    /// </summary>
    public class ViewportLayoutChangedSignal
    {
    }
}
