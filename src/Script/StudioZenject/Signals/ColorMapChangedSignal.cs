namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// Whenever user changes the current LEGO palette
    /// </summary>
    public class ColorMapChangedSignal
    {
    }
}
