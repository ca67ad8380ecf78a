namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Login settings from the back end: the local ports a login may redirect to.
    /// </summary>
    public class LoginConfiguration
    {
        public int[] SupportedRedirectPorts { get; set; }
    }
}
