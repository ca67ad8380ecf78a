using Zenject;

namespace Services
{
    /// <summary>
    /// Reads a model file to import its models into the open file; the string given to Create is the
    /// path of the file to import.
    /// </summary>
    public interface IBrickModelFileImporter
    {
        string FilePath { get; }

        /// <summary>
        /// Reads the file; null when it could not be read.
        /// </summary>
        LDrawFile Import();

        public class Factory : PlaceholderFactory<string, IBrickModelFileImporter>
        {
        }
    }
}
