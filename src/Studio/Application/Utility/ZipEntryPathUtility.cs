using System.Collections.Generic;
using Ionic.Zip;
using Studio.Utility;

namespace Studio.Application.Utility
{
    /// <summary>
    /// Resolves and validates destination paths for zip entries.
    /// </summary>
    public static class ZipEntryPathUtility
    {
        /// <summary>
        /// Resolves every entry path in the zip file against the destination directory.
        /// If any entry path is unsafe, no destination paths are returned.
        /// </summary>
        public static bool TryResolveEntryPaths(ZipFile zipFile,
            string directory,
            out List<(ZipEntry entry, string safePath)> entries,
            out string unsafeEntryName)
        {
            // Empty on failure, so the caller never gets a partial set of destinations.
            entries = new List<(ZipEntry entry, string safePath)>();
            unsafeEntryName = null;
            string safePath;

            foreach (var entry in zipFile)
            {
                // A directory entry that names the target itself is skipped, not treated as
                // unsafe.
                if (entry.IsDirectory && SafePathUtility.RefersToDirectoryItself(entry.FileName))
                {
                    continue;
                }

                // The first entry that would resolve outside the folder stops the loop and is the
                // one reported.
                if (!SafePathUtility.TryCombineWithinDirectory(directory, entry.FileName, out safePath))
                {
                    entries.Clear();
                    unsafeEntryName = entry.FileName;
                    return false;
                }

                entries.Add((entry, safePath));
            }

            return true;
        }
    }
}
