namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Opens an LXF or LXFML file as a new LDrawFile.
    /// </summary>
    public interface ILxfmlConverter
    {
        LDrawFile Convert(string path);
    }
}
