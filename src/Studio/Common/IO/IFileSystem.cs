/*
 * File system queries: existence checks for files and directories, opening a file as a stream, and
 * enumerating files by pattern, only the top directory unless told otherwise.
 */
using System.Collections.Generic;
using System.IO;

namespace Studio.Common.IO
{
    public interface IFileSystem
    {
        bool FileExists(string path);

        bool DirectoryExists(string path);

        Stream OpenFile(string path);

        IEnumerable<string> EnumerateFiles(string path, string searchPattern = "*.*",
            SearchOption searchOption = SearchOption.TopDirectoryOnly);
    }
}
