/*
 * Puts file and directory work behind one interface: reading text, lines or bytes, writing text or
 * lines, checking, listing, creating and deleting. Streams are the only System.IO type it hands
 * back.
 */
using System.Collections.Generic;
using System.IO;

namespace Script.Services {
    public interface IFileSystemService {
        /// <summary>
        /// Fills resultBytes through out, takes a requested length, and returns an int.
        /// </summary>
        int ReadBytes(string path, out byte[] resultBytes, int length);
        string ReadAllText(string path);
        string[] ReadAllLines(string path);
        byte[] ReadAllBytes(string path);
        Stream GetFileStream(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        void DeleteFile(string path);
        bool FileExists(string path);
        IEnumerable<string> EnumerateFiles(string path);
        void WriteAllText(string path, string contents);
        void WriteAllLines(string path, IEnumerable<string> contents);
        Stream CreateFile(string path);
    }
}
