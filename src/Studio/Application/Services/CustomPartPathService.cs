/*
 * Builds the custom part folder paths once at construction, under two roots: the "Custom Parts"
 * folder in the LDraw home and the cached custom parts directory. GetCustomFolderPathList returns
 * all ten sub-folders. The name and path lists scan only each root's "parts" folder, and they do
 * so each time they are called, so files added later appear without rebuilding the service.
 */
using System.Collections.Generic;
using System.IO;
using Studio.Application.Configuration.Path;

namespace Studio.Application.Services
{
    public class CustomPartPathService : ICustomPartPathService
    {
        private readonly string _customPartsPathInLDraw;
        private readonly string _customPartsPathInCachedAppData;

        private readonly List<string> _allCustomPartDirectories;
        private readonly List<string> _mainCustomPartDirectories;

        public const string CustomPartsDirectoryInLDrawName = "Custom Parts";

        public CustomPartPathService(StudioPath.CustomPartsDirectory customPartsDirectory,
            StudioPath.LDrawHomeDirectory lDrawHomeDirectory)
        {
            _customPartsPathInLDraw =
                Path.Combine(lDrawHomeDirectory.Path, CustomPartsDirectoryInLDrawName);
            _customPartsPathInCachedAppData = customPartsDirectory.Path;

            // Folders under the LDraw home come before the cached ones in this list.
            _allCustomPartDirectories = new()
            {
                Path.Combine(_customPartsPathInLDraw, "parts/s"),
                Path.Combine(_customPartsPathInLDraw, "parts"),
                Path.Combine(_customPartsPathInLDraw, "p"),
                Path.Combine(_customPartsPathInLDraw, "p/48"),
                Path.Combine(_customPartsPathInLDraw, "p/8"),

                Path.Combine(_customPartsPathInCachedAppData, "parts/s"),
                Path.Combine(_customPartsPathInCachedAppData, "parts"),
                Path.Combine(_customPartsPathInCachedAppData, "p"),
                Path.Combine(_customPartsPathInCachedAppData, "p/48"),
                Path.Combine(_customPartsPathInCachedAppData, "p/8")
            };

            // Directory.GetFiles does not search sub-folders, so files in "parts/s" are not
            // included by the two scanning methods.
            _mainCustomPartDirectories = new()
            {
                Path.Combine(_customPartsPathInLDraw, "parts"),
                Path.Combine(_customPartsPathInCachedAppData, "parts")
            };
        }

        public IReadOnlyList<string> GetCustomFolderPathList()
        {
            // Returns the stored list itself, typed as read-only.
            return _allCustomPartDirectories;
        }

        public IReadOnlyList<string> GetCustomPartsNameList()
        {
            var partNameList = new List<string>();

            foreach (var mainCustomPartDirectory in _mainCustomPartDirectories)
            {
                // A missing root is skipped, not created, so both lists are empty when neither
                // root exists.
                if (!Directory.Exists(mainCustomPartDirectory))
                    continue;

                foreach (var partFile in Directory.GetFiles(mainCustomPartDirectory))
                {
                    // Only the file name is kept, so a part that exists under both roots is listed
                    // twice.
                    var partName = Path.GetFileName(partFile);

                    //skip hidden file
                    if (!partName.StartsWith("."))
                        partNameList.Add(partName);
                }
            }

            return partNameList;
        }

        public IReadOnlyList<string> GetCustomPartsPathList()
        {
            var partsNameList = new List<string>();

            foreach (var mainCustomPartDirectory in _mainCustomPartDirectories)
            {
                if (!Directory.Exists(mainCustomPartDirectory))
                    continue;

                // This is the same scan in the same order as GetCustomPartsNameList, but it keeps
                // full paths, so the two lists match entry by entry.
                foreach (var partFile in Directory.GetFiles(mainCustomPartDirectory))
                {
                    //skip hidden file
                    var fileName = Path.GetFileName(partFile);
                    if (!fileName.StartsWith("."))
                        partsNameList.Add(partFile);
                }
            }

            return partsNameList;
        }
    }
}
