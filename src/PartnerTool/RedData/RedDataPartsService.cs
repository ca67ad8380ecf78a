/*
 * Locates the red data part folders under the LDraw home directory and lists their part files. The
 * root is fixed at construction. Folder lists combine the root with a fixed set of relative paths.
 * Name and path lists enumerate the parts folder through the file system service and keep only
 * files that pass the extension filter. A lazily created shared instance uses the default LDraw
 * home directory and a new file system service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;

namespace PartnerTool.RedData
{
    public class RedDataPartsService : IRedDataPartsService
    {
        public const string RedDataPartsDirectoryInLDrawName = "RedDataParts";
        
        /// <summary>
        /// Order matters: the loaders keep the first file seen for each name, so parts/s entries
        /// take precedence over parts.
        /// </summary>
        private static readonly List<string> s_RelativePaths = new List<string> { "parts/s", "parts", "p", "p/48", "p/8" };
        private static readonly object s_SyncRoot = new object();
        private static RedDataPartsService s_Instance;

        public static RedDataPartsService Instance
        {
            get
            {
                // Creation happens under the lock so concurrent first calls share one instance;
                // the public constructor can still build separate instances.
                lock (s_SyncRoot)
                    if (s_Instance == null)
                        s_Instance = new RedDataPartsService(StudioPath.LDrawHomeDirectory.Instance,
                            new FileSystemService());

                return s_Instance;
            }
        }

        private readonly IFileSystemService _fileSystemService;
        private readonly string _redDataFolderPath;

        public RedDataPartsService(StudioPath.LDrawHomeDirectory lDrawHomeDirectory,
            IFileSystemService fileSystemService)
        {
            _redDataFolderPath = Path.Combine(lDrawHomeDirectory.Path, RedDataPartsDirectoryInLDrawName);
            _fileSystemService = fileSystemService;
        }

        public List<string> GetRedDataFolderPathList()
        {
            var paths = new List<string>();
            foreach (var relativePath in s_RelativePaths) paths.Add(Path.Combine(_redDataFolderPath, relativePath));

            return paths;
        }

        public string GetRedDataRootFolder()
        {
            return _redDataFolderPath;
        }

        public List<string> GetRedDataPartsNameList()
        {
            var partsDir = Path.Combine(_redDataFolderPath, "parts");
            var result = new List<string>();

            // A missing parts folder yields an empty list rather than an error.
            if (_fileSystemService.DirectoryExists(partsDir))
                foreach (var file in _fileSystemService.EnumerateFiles(partsDir))
                {
                    if (AcceptableFileMask(file)) result.Add(Path.GetFileName(file));
                }

            return result;
        }

        public List<string> GetRedDataPartsPathList()
        {
            var partsDir = Path.Combine(_redDataFolderPath, "parts");
            var result = new List<string>();

            if (_fileSystemService.DirectoryExists(partsDir))
                foreach (var file in _fileSystemService.EnumerateFiles(partsDir))
                {
                    if (AcceptableFileMask(file)) result.Add(file);
                }

            return result;
        }

        private bool AcceptableFileMask(string filePath)
        {
            // Names starting with a dot are rejected before the extension check. Extensions match
            // case-sensitively, so "3001.dat" passes and "3001.DAT" does not.
            if (Path.GetFileName(filePath).StartsWith("."))
                return false;

            return Path.GetExtension(filePath) switch
            {
                ".dat" => true,
                ".col" => true,
                ".conn" => true,
                _ => false
            };
        }
    }
}
