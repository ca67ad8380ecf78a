namespace Studio.DataModel.Export
{
    public enum LXFMLVersion
    {
        Version50,
        Version90,
        V7,
        Version_5,
        Version_9,
        Unsupported,
        LXFML_V90,
        V7_0,
    }
}
