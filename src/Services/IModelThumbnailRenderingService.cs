/*
 * Generates a thumbnail for a given LDrawFile.
 */
namespace Services
{
    public interface IModelThumbnailRenderingService
    {
        void GenerateThumbnail(LDrawFile targetFile);
    }
}
