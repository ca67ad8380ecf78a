namespace Studio.Startup.Initialization
{
    /// <summary>
    /// Initial steps run only on the first initialization of a scene; All steps run every time,
    /// also when build mode is entered again from instruction mode.
    /// </summary>
    public enum InitializationType
    {
        Initial,
        All
    }
}
