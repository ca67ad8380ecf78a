namespace Studio.NorveVik.Settings
{
    /// <summary>
    /// The server tick answer: the session id to use from now on and the server's current tick.
    /// </summary>
    public class Session
    {
        public string SessionId { get; set; }
        public long CurrentTick { get; set; }
    }
}
