using System;

/// <summary>
/// Validation for the user-supplied patch-server (CDN) URL, kept Unity-free so it is unit-testable
/// without the update session or a running player.
/// </summary>
public static class PatchServerUrl
{
    public const string DefaultUrl = "https://patches.example";

    /// <summary>
    /// Returns false for null, relative, non-https or hostless input. On success url is the trimmed
    /// text as given, not the parsed Uri's normalised form.
    /// </summary>
    public static bool TryValidate(string rawUrl, out string url)
    {
        url = null;
        if (rawUrl == null)
        {
            return false;
        }

        string candidate = rawUrl.Trim();
        Uri parsed;
        if (!Uri.TryCreate(candidate, UriKind.Absolute, out parsed))
        {
            return false;
        }
        // Only https is accepted, so an http address fails here even when it parses.
        if (!string.Equals(parsed.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        if (string.IsNullOrEmpty(parsed.Host))
        {
            return false;
        }

        url = candidate;
        return true;
    }
}
