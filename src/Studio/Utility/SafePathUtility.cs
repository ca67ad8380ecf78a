using System;
using System.IO;

namespace Studio.Utility
{
    /// <summary>
    /// Central boundary validation for paths that can come from project data,
    /// package metadata, or a user-selected file. Callers keep their own
    /// context-specific error handling; this class owns only path custody.
    /// </summary>
    public static class SafePathUtility
    {
        /// <summary>
        /// Combines relative data with a containing directory and accepts only
        /// paths whose lexical normalization remains under that directory. This
        /// blocks separator-based and drive-qualified escapes before any file
        /// system operation, then rejects any path that passes through a link
        /// or reparse point below the directory.
        /// </summary>
        public static bool TryCombineWithinDirectory(
            string directory,
            string relativePath,
            out string fullPath)
        {
            fullPath = null;
            if (string.IsNullOrWhiteSpace(directory) || string.IsNullOrWhiteSpace(relativePath))
            {
                return false;
            }

            // Backslashes become forward slashes first, so the drive and parent checks see both
            // separator styles the same way.
            string pathToValidate = relativePath.Replace('\\', '/');
            // These lexical checks run before any file system call. A value like "C:x" or "../x"
            // is refused even when it would resolve inside the root.
            if (StartsWithDriveLetter(pathToValidate) ||
                HasParentDirectorySegment(pathToValidate))
            {
                return false;
            }

            try
            {
                if (Path.IsPathRooted(pathToValidate))
                {
                    return false;
                }

                string root = Path.GetFullPath(directory);
                // Without the trailing separator, a root of "/a/b" would prefix-match a sibling
                // "/a/bc" in the StartsWith test.
                if (!EndsWithDirectorySeparator(root))
                {
                    root += Path.DirectorySeparatorChar;
                }

                string combined = Path.GetFullPath(Path.Combine(root, pathToValidate));
                // Equal length means the path resolved to the root itself. That case is refused,
                // and callers use RefersToDirectoryItself to handle it.
                if (combined.Length <= root.Length ||
                    !combined.StartsWith(root, StringComparison.OrdinalIgnoreCase) ||
                    PassesThroughLink(root, combined))
                {
                    return false;
                }

                fullPath = combined;
                return true;
            }
            catch (Exception exception) when (
                exception is ArgumentException ||
                exception is NotSupportedException ||
                exception is PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// Some archive metadata names the containing directory itself. That is
        /// not a path relative to an additional destination folder; the caller
        /// should use the destination unchanged instead of escaping it.
        /// </summary>
        public static bool RefersToDirectoryItself(this string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return false;
            }

            // This returns true only when the first segment is "." and every segment is "." or
            // empty. For example "./" and "././" return true, while "" and "/." return false.
            string[] segments = relativePath.Replace('\\', '/').Split('/');
            if (segments[0] != ".")
            {
                return false;
            }

            for (int index = 0; index < segments.Length; index += 1)
            {
                if (segments[index] != "." && segments[index] != string.Empty)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool PassesThroughLink(string root, string candidate)
        {
            string current = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The remainder starts just after the root's trailing separator, so each component is
            // one level under the root. The root itself is never checked.
            string remainder = candidate.Substring(root.Length);
            string[] components = remainder.Split(
                new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);

            foreach (string component in components)
            {
                current += Path.DirectorySeparatorChar + component;
                FileAttributes attributes;
                try
                {
                    attributes = File.GetAttributes(current);
                }
                catch (Exception exception) when (
                    exception is FileNotFoundException ||
                    exception is DirectoryNotFoundException)
                {
                    // Remaining components do not exist yet and therefore cannot
                    // identify a link target for this candidate.
                    return false;
                }
                catch (Exception exception) when (
                    exception is IOException ||
                    exception is UnauthorizedAccessException)
                {
                    return true;
                }

                if ((attributes & FileAttributes.ReparsePoint) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This only matches a letter followed by ':'. UNC and device forms are left to the
        /// IsPathRooted check.
        /// </summary>
        private static bool StartsWithDriveLetter(string path)
        {
            return path.Length >= 2 &&
                path[1] == ':' &&
                ((path[0] >= 'a' && path[0] <= 'z') || (path[0] >= 'A' && path[0] <= 'Z'));
        }

        /// <summary>
        /// A segment of two or more dots, possibly with spaces such as ". ." or "... ", is treated
        /// as a parent reference. Single-dot segments are allowed.
        /// </summary>
        private static bool HasParentDirectorySegment(string path)
        {
            foreach (string segment in path.Split('/'))
            {
                int dotCount = 0;
                bool hasOnlyDotsAndSpaces = true;
                foreach (char character in segment)
                {
                    if (character == '.')
                    {
                        dotCount += 1;
                    }
                    else if (character != ' ')
                    {
                        hasOnlyDotsAndSpaces = false;
                        break;
                    }
                }

                if (hasOnlyDotsAndSpaces && dotCount >= 2)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool EndsWithDirectorySeparator(string path)
        {
            // The caller passes the result of GetFullPath, so the path is never empty here.
            char last = path[path.Length - 1];
            return last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar;
        }
    }
}
