/*
 * Saves a model to disk, with optional file and path, or into a returned Stream.
 */
using System.IO;

namespace Services
{
    public interface IFileSavingService
    {
        void SaveModelToLocalFileSystem(LDrawFile targetFile = null, string newFilePath = null);
        Stream SaveModelInMemory(LDrawFile file);
    }
}
