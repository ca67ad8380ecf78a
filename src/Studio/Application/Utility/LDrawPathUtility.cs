/*
 * Turns LDraw part paths into lookup names. ExtractFileNameFromPath keeps an 's/' subfolder prefix
 * when the path has an 's' directory, folding 's/48/' back to 's/'. Otherwise it returns the text
 * after the last '/'. LDrawFilenameWithResolutionFromPath keeps a '4', '8' or '48' resolution
 * folder and everything after it, adding 's/' when that folder sits inside an 's' directory.
 */
using System;
using Unity.Profiling;

namespace Studio.Application.Utility
{
    public static class LDrawPathUtility
    {
        private static readonly ProfilerMarker s_ExtractFileNameFromPathMarker = new ProfilerMarker("LDrawPathUtility.ExtractFileNameFromPath");

        /// <summary>
        /// Extracts the file name from the given file path
        /// </summary>
        /// <param name="filePath">The path of the file to extract the name from</param>
        /// <returns>The file name, including the extension</returns>
        public static string ExtractFileNameFromPath(string filePath)
        {
            using (s_ExtractFileNameFromPathMarker.Auto())
            {
                // For paths from data bundle
                var index = filePath.LastIndexOf("s/");
                // Index 0 means the path starts with 's/', e.g. 's/48/x.dat' becomes 's/x.dat'.
                if (index == 0)
                {
                    filePath = filePath.Substring(index);
                    if (filePath.StartsWith("s/48/"))
                        filePath = "s/" + filePath.Substring("s/48/".Length);

                    return filePath;
                }

                // The 's/' must follow a '/', so 'parts/s/x.dat' gives 's/x.dat', while
                // 'bricks/x.dat' matches only inside 'bricks' and falls through to give 'x.dat'.
                if (index > 0 && filePath.Substring(index - 1).StartsWith("/"))
                {
                    filePath = filePath.Substring(index);
                    if (filePath.StartsWith("s/48/"))
                        filePath = "s/" + filePath.Substring("s/48/".Length);
                    return filePath;
                }

                // For paths from the CDN
                index = filePath.LastIndexOf('/');
                if (index == -1)
                {
                    return filePath;
                }

                // A path that is just '/' is returned as it is rather than as an empty string.
                if (index == 0 && filePath.Length == 1)
                {
                    return filePath;
                }

                // Example: 'a/b/c.dat' gives 'c.dat'; a trailing slash gives an empty string.
                return filePath.Substring(index + 1);
            }
        }

        /// <summary>
        /// When a path holds several resolution folders, the first one in this list wins, not the
        /// first one in the path.
        /// </summary>
        static readonly string[] s_ResolutionSubPaths = new[] { "4", "8", "48" };

        /// <summary>
        /// Gets the LDraw part filename with resolution
        /// </summary>
        /// <param name="filePath">The path of the file to extract the name from</param>
        /// <returns>True if the path contains a resolution sub path, false otherwise</returns>
        public static bool LDrawFilenameWithResolutionFromPath(string filePath, out string lDrawFilenameWithResolution)
        {
            lDrawFilenameWithResolution = string.Empty;
            foreach (var s in s_ResolutionSubPaths)
            {
                var index = filePath.IndexOf("/" + s + "/");
                if (index != -1)
                {
                    // The two characters before the match must make '/s/'. 'p/s/8/x.dat' gives
                    // 's/8/x.dat' and 'p/8/x.dat' gives '8/x.dat'. A path starting '/s/8/' has
                    // index 2, fails the index > 2 test and gets no prefix.
                    var startsWithS = index > 2 ? filePath.Substring(index - 2,filePath.Length - (index - 2)).StartsWith("/s/") : false;
                    var substring = filePath.Substring(index + 1, filePath.Length - (index + 1));
                    lDrawFilenameWithResolution = startsWithS ? "s/" + substring : substring;
                    return true;
                }    
	        }
            return false;
        }
    }
}
