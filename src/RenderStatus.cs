/// <summary>
/// The state of a render queue item (stored by name).
/// </summary>
public enum RenderStatus
{
    None,
    Waiting,
    Ready,
    DataExportStarted,
    RenderStarted,
    Finished,
    Canceled,
}
