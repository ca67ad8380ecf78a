namespace PriviNex.UI
{
    /// <summary>
    /// The steps a thumbnail capture goes through, one per frame: Idle, Capture, Finish, back to Idle.
    /// </summary>
    public enum CaptureState
    {
        Idle,
        Capture,
        Finish
    }
}
