namespace Studio.DataModel.Export
{
    /// <summary>
    /// File extensions and versionMajor attribute values of the LXF/LXFML formats.
    /// </summary>
    public static class LDrawConstants
    {
        public const string kLxfExtension = ".lxf";
        public const string kLxfmlExtension = ".lxfml";
        public const string V5_LXFML_versionMajor = "5";
        public const string V9_LXFML_versionMajor = "9";
    }
}
