using System.Collections.Generic;
using System.IO;

namespace Studio.Common.IO
{
    /// <summary>
    /// The file system of this machine.
    /// </summary>
    public class LocalFileSystem : IFileSystem
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Opens the file for reading; other readers may open it at the same time.
        /// </summary>
        public Stream OpenFile(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public IEnumerable<string> EnumerateFiles(string path, string searchPattern = "*.*",
            SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }
    }
}
