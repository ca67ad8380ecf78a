/*
 * Wraps file and directory operations behind one interface: whole-file reads and writes as text,
 * lines or bytes; stream access; existence and permission checks; enumeration; deletion; moves;
 * and zip extraction. One text write and the unzip are asynchronous. The paired zip check declares
 * that entries won't escape the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.DataModel.Info;

namespace Studio.Application.Services
{
    public interface IFileSystemService
    {
        int ReadBytes(string path, out byte[] resultBytes, int length);
        string ReadAllText(string path);
        string[] ReadAllLines(string path);
        byte[] ReadAllBytes(string path);
        Stream GetFileStream(string path);
        bool DirectoryExists(string path);
        void CreateDirectory(string path);
        void DeleteFile(string path);
        bool FileExists(string path);
        bool HasWritePermissionOnFile(string path);
        /// <summary>
        /// The pattern defaults to null, so callers can enumerate without a filter.
        /// </summary>
        IEnumerable<string> EnumerateFiles(string path, string pattern = null);
        IEnumerable<string> EnumerateDirectories(string path);
        void WriteAllText(string path, string contents);
        /// <summary>
        /// This write returns a Task and takes a CancellationToken, while the unzip below returns a
        /// UniTask and reports progress instead.
        /// </summary>
        Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken = default);
        void WriteAllLines(string path, IEnumerable<string> contents);
        Stream CreateFile(string path);
        void WriteAllBytes(string path, byte[] contents);
        DateTime GetLastWriteTime(string path);
        /// <summary>
        /// The progress parameter is optional and receives BasicProgressData, the same type the
        /// converter and OBJ writer use.
        /// </summary>
        UniTask UnzipFileAsync(string zipFilePath, string destinationPath, IProgress<BasicProgressData> progressCallback = null);

        /// <summary>
        /// Validates file entries in the zip file located in <paramref name="zipFilePath"/> will not override <paramref name="destinationPath"/> or its sub-directories.
        /// </summary>
        void ValidateZipFileEntries(string zipFilePath, string destinationPath);

        void DeleteDirectory(string path, bool recursive);
        void MoveDirectory(string sourceDirName, string destDirName);
    }
}
