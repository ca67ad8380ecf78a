/*
 * Converts the file at a given path into an LDrawFile.
 */
namespace Services.LxfmlSupport
{
    public interface ILxfmlConverterManagementService
    {
        LDrawFile Convert(string path);
    }
}
