using System.Collections.Generic;

/// <summary>
/// Parser for the manifest's <c>DeletedFiles</c> payload: a newline-separated list of install-relative
/// paths to remove after a patch is applied. Kept static and Unity-free so it is unit-testable without an
/// update session or a game install.
/// </summary>
public static class DeletionList
{
    /// <summary>
    /// Splits the list, trims whitespace, and normalises separators to <paramref name="separator"/>, also
    /// dropping any leading separator so fetched and locally-built manifests agree on one form. Blank
    /// entries are skipped.
    /// </summary>
    public static List<string> Parse(string content, char separator)
    {
        List<string> result = new List<string>();
        if (string.IsNullOrEmpty(content))
        {
            return result;
        }
        // Splitting on '\n' alone leaves a trailing '\r' on CRLF input; the Trim below removes it
        // along with other whitespace.
        foreach (string raw in content.Split('\n'))
        {
            // Example with '/' as separator: "  \\Data\\a.pak\r" becomes "Data/a.pak". Entries
            // made only of separators trim to empty and are dropped.
            string entry = raw.Trim().Replace('\\', separator).Replace('/', separator).TrimStart(separator);
            if (entry.Length > 0)
            {
                result.Add(entry);
            }
        }
        return result;
    }
}
