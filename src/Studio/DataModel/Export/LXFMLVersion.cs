namespace Studio.DataModel.Export
{
    /// <summary>
    /// LXFML format versions, numbered by their versionMajor. Version 5 is the one older LDD
    /// reads; its converter is the V7 one. The other names are spellings of the same two versions.
    /// </summary>
    public enum LXFMLVersion
    {
        Unsupported = 0,
        Version50 = 5,
        Version90 = 9,
        Version_5 = Version50,
        V7 = Version50,
        V7_0 = Version50,
        Version_9 = Version90,
        LXFML_V90 = Version90,
    }
}
