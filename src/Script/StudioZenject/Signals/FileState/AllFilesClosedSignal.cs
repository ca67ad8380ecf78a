namespace Script.StudioZenject.Signals.FileState
{
    /// <summary>
    /// Fired when the last file is closed.
    /// </summary>
    public class AllFilesClosedSignal
    {
    }
}
