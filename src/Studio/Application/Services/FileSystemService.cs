/*
 * Wraps System.IO file, directory and zip operations behind IFileSystemService, so callers can
 * reach disk access through an injected service or the static Instance. Most members pass straight
 * through to File or Directory. Zip extraction works in two passes: ResolveZipEntryPaths first
 * maps every archive entry to a checked destination path, and only then does UnzipFileAsync write
 * files, reusing that array by entry index. ValidateZipFileEntries runs the first pass on its own.
 * The constructor publishes the instance and Dispose clears it, so Instance is null before
 * construction and after disposal.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Serilog;
using Studio.DataModel.Info;
using Studio.Utility;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace Studio.Application.Services
{
    public class FileSystemService : IFileSystemService
    {
        public static FileSystemService Instance { get; private set; }

        /// <summary>
        /// The most recently constructed instance becomes Instance and replaces any earlier one.
        /// </summary>
        public FileSystemService()
        {
            Instance = this;
        }

        /// <summary>
        /// Returns the number of bytes Stream.Read actually returned, which can be less than
        /// length. The array is still sized to length, so any bytes past the returned count stay
        /// zero.
        /// </summary>
        public int ReadBytes(string path, out byte[] resultBytes, int length)
        {
            using (Stream stream = GetFileStream(path))
            {
                resultBytes = new byte[length];
                return stream.Read(resultBytes, 0, length);
            }
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public string[] ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// FileShare.Read lets other readers open the file while this stream is open, but no writer
        /// can.
        /// </summary>
        public Stream GetFileStream(string path)
        {
            return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }
        
        /// <summary>
        /// Answers by trying to open an existing file for read-write and closing it at once. Any
        /// exception, whether the file is missing, locked or access is denied, gives false rather
        /// than propagating.
        /// </summary>
        public bool HasWritePermissionOnFile(string path)
        {
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// A null or empty pattern lists every file in the directory. Otherwise the pattern goes to
        /// Directory.EnumerateFiles as a search pattern such as "*.txt".
        /// </summary>
        public IEnumerable<string> EnumerateFiles(string path, string pattern = null)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return Directory.EnumerateFiles(path);
            }

            return Directory.EnumerateFiles(path, pattern);
        }

        public IEnumerable<string> EnumerateDirectories(string path)
        {
            return Directory.EnumerateDirectories(path);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public async Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken = default)
        {
            await File.WriteAllTextAsync(path, contents, cancellationToken);
        }

        public DateTime GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(path);
        }

        /// <summary>
        /// Throws FileNotFoundException before opening anything. All entry paths are resolved up
        /// front, so an entry that escapes destinationPath throws before any file is written.
        /// </summary>
        public async UniTask UnzipFileAsync(string zipFilePath, string destinationPath, IProgress<BasicProgressData> progressCallback = null)
        {
            if (!File.Exists(zipFilePath))
            {
                throw new FileNotFoundException("The specified zip file does not exist.", zipFilePath);
            }
            
            using ZipArchive zipFile = ZipFile.OpenRead(zipFilePath);
            var destinationFilePaths = ResolveZipEntryPaths(zipFile, destinationPath);

            // Holds the last whole percent reported, so the callback fires and the method yields
            // only when the integer percentage rises.
            int lastReportPercent = 0;

            // Extract all files
            for (int i = 0; i < zipFile.Entries.Count; i++)
            {
                ZipArchiveEntry entry = zipFile.Entries[i];

                // An empty Name marks a directory entry. Testing it here also keeps the loop away
                // from any null slot that ResolveZipEntryPaths left for a skipped directory entry.
                if (entry.Name == string.Empty)
                {
                    continue; // Skip directory entries as they do not contain file data.
                }

                string destinationFilePath = destinationFilePaths[i];

                // Parent folders are created on demand because archives need not contain explicit
                // directory entries.
                string destinationDirectory = Path.GetDirectoryName(destinationFilePath);
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                
                // The true argument overwrites an existing file at the destination.
                entry.ExtractToFile(destinationFilePath, true);

                if (progressCallback != null)
                {
                    // The percentage is based on the entry index before this entry is counted. For
                    // example, with 200 entries and i = 3, (float)3/200*100 = 1.5, which truncates
                    // to 1; that is above 0, so it is reported.
                    int newPercent = (int)((float)i / zipFile.Entries.Count * 100);
                    if (newPercent > lastReportPercent)
                    {
                        lastReportPercent = newPercent;
                        progressCallback.Report(
                            new BasicProgressData(zipFile.Entries.Count, i, ""));
                            await UniTask.Yield();
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the entry paths only for their exception, so an escaping entry can be detected
        /// without extracting anything.
        /// </summary>
        public void ValidateZipFileEntries(string zipFilePath, string destinationPath)
        {
            using (var zipFile = ZipFile.OpenRead(zipFilePath))
            {
                ResolveZipEntryPaths(zipFile, destinationPath);
            }
        }

        public void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public void MoveDirectory(string sourceDirName, string destDirName)
        {
            Directory.Move(sourceDirName, destDirName);
        }

        public void WriteAllLines(string path, IEnumerable<string> contents)
        {
            File.WriteAllLines(path, contents);
        }

        public Stream CreateFile(string path)
        {
            return File.Create(path);
        }

        public void WriteAllBytes(string path, byte[] contents)
        {
            File.WriteAllBytes(path, contents);
        }
        
        /// <summary>
        /// Resolves every non-directory entry in a zip archive to a destination path, throwing if any
        /// entry would extract outside of <paramref name="destinationPath"/> (zip-slip). Directory
        /// entries that would escape are skipped; they are never extracted.
        /// </summary>
        private static string[] ResolveZipEntryPaths(ZipArchive zipFile, string destinationPath)
        {
            // Each slot lines up with zipFile.Entries by index, which lets UnzipFileAsync read
            // destinationFilePaths[i] for entry i.
            var resolvedPaths = new string[zipFile.Entries.Count];
            for (var i = 0; i < zipFile.Entries.Count; i++)
            {
                var entry = zipFile.Entries[i];

                if (entry.Name == string.Empty && SafePathUtility.RefersToDirectoryItself(entry.FullName))
                {
                    continue; // Directory entries are only a directory listing; never extract them.
                }
                // The out argument writes straight into the slot for this entry.
                if (!SafePathUtility.TryCombineWithinDirectory(destinationPath, entry.FullName, out resolvedPaths[i]))
                {
                    throw new System.IO.IOException($"Extracting {entry.FullName} would result in a file outside the destination directory.");
                }
            }
            return resolvedPaths;
        }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
