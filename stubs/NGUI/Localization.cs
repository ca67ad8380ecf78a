// Stand-in for the NGUI asset's Localization, written from the program's calls: the known languages and the
// selected one, with keys looked up in loaded dictionaries; an unknown key is its own text.
using System.Collections.Generic;

public static class Localization
{
    private static readonly Dictionary<string, Dictionary<string, string>> s_Dictionaries = new Dictionary<string, Dictionary<string, string>>();
    private static string s_Language;

    public static string[] knownLanguages
    {
        get
        {
            if (s_Dictionaries.Count == 0) return null;
            var result = new string[s_Dictionaries.Count];
            s_Dictionaries.Keys.CopyTo(result, 0);
            return result;
        }
    }

    public static string language
    {
        get => string.IsNullOrEmpty(s_Language) ? "English" : s_Language;
        set => s_Language = value;
    }

    /// <summary>Adds (or replaces) the texts of a language.</summary>
    public static void Load(string languageName, Dictionary<string, string> texts) => s_Dictionaries[languageName] = new Dictionary<string, string>(texts);

    public static string Get(string key) => key != null && s_Dictionaries.TryGetValue(language, out var d) && d.TryGetValue(key, out var text) ? text : key;
}
