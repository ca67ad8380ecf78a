using System;
using System.IO;

/// <summary>
/// Path-traversal guard for update-data-supplied install-relative paths, kept pure (no Unity API) so it
/// is unit-testable without Unity or an update session. Server-controlled paths must land strictly inside
/// the install folder.
/// </summary>
public static class SafePath
{
    private static readonly bool s_isWindows = Path.DirectorySeparatorChar == '\\';

    private static StringComparison PathComparison
    {
        get { return s_isWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal; }
    }

    /// <summary>
    /// Returns the absolute path for <paramref name="relativePath"/> under <paramref name="rootPath"/>,
    /// throwing <see cref="InvalidDataException"/> if the path is empty, rooted, or would escape the root.
    /// Refuses ".." traversal, forward-slash roots, and drive-qualified paths.
    /// </summary>
    public static string Combine(string rootPath, string relativePath)
    {
        if (string.IsNullOrEmpty(rootPath))
        {
            throw new ArgumentException("Root path is empty.", "rootPath");
        }
        if (string.IsNullOrEmpty(relativePath) || relativePath.Trim().Length == 0)
        {
            throw new InvalidDataException("Empty path in update data.");
        }

        // Both slash styles become the platform separator, so "a\\b" is treated as a nested path
        // on every OS.
        string normalized = relativePath.Replace('\\', Path.DirectorySeparatorChar)
            .Replace('/', Path.DirectorySeparatorChar);

        // Both the raw and normalised forms are tested because a "/x" or "\\x" may count as rooted
        // on only one platform. Any ':' is refused, which blocks drive-qualified forms like "C:x".
        if (Path.IsPathRooted(relativePath) || Path.IsPathRooted(normalized) || relativePath.IndexOf(':') >= 0)
        {
            throw new InvalidDataException("Rooted path in update data: " + relativePath);
        }

        try
        {
            // Trailing separators are trimmed so rootPrefix always ends in exactly one separator.
            // Without that, a sibling folder such as "Game2" would pass a prefix check against
            // "Game".
            string root = Path.GetFullPath(rootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string rootPrefix = root + Path.DirectorySeparatorChar;

            // Judge the join on the path the OS will actually open (built from the normalized relative
            // path), so a legal backslash separator inside a single segment is not mistaken for a nested
            // component just because its raw string carries a directory separator.
            string joined = Path.GetFullPath(Path.Combine(rootPrefix, normalized));
            if (!IsStrictlyInside(rootPrefix, joined))
            {
                throw new InvalidDataException("Path escapes the install folder: " + relativePath);
            }

            // The returned path is built from the raw string and checked again, so both forms must
            // stay inside the root.
            string full = Path.GetFullPath(Path.Combine(rootPrefix, relativePath));
            if (!IsStrictlyInside(rootPrefix, full))
            {
                throw new InvalidDataException("Path escapes the install folder: " + relativePath);
            }
            return full;
        }
        catch (ArgumentException ex)
        {
            throw new InvalidDataException("Invalid path in update data: " + relativePath, ex);
        }
        catch (NotSupportedException ex)
        {
            throw new InvalidDataException("Invalid path in update data: " + relativePath, ex);
        }
    }

    private static bool IsStrictlyInside(string rootPrefix, string fullPath)
    {
        // The length test rejects a path that resolves to the root itself. Ordinal comparison is
        // used on Unix and case-insensitive comparison on Windows, matching each file system's
        // usual case rules.
        return fullPath.Length > rootPrefix.Length && fullPath.StartsWith(rootPrefix, PathComparison);
    }
}
