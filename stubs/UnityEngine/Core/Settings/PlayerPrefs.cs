// Stand-in for the game engine (UnityEngine): PlayerPrefs, kept in a JSON file (UNITYENGINE_PLAYERPREFS_PATH, default
// <persistentDataPath>/PlayerPrefs.json); every change is written through.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error)
        {
        }
    }

    public static class PlayerPrefs
    {
        private sealed class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        private static readonly object s_Lock = new object();
        private static Dictionary<string, Entry> s_Values;
        private static string s_LoadedFrom;

        public static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITYENGINE_PLAYERPREFS_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json") : path;
            }
        }

        private static Dictionary<string, Entry> Values
        {
            get
            {
                var path = FilePath;
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                s_LoadedFrom = path;
                s_Values = new Dictionary<string, Entry>();
                try
                {
                    if (File.Exists(path))
                    {
                        s_Values = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? new Dictionary<string, Entry>();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                }
                return s_Values;
            }
        }

        private static void Set(string key, string type, string value)
        {
            lock (s_Lock)
            {
                Values[key] = new Entry { Type = type, Value = value };
                // Each change is saved at once here, so a failed write throws PlayerPrefsException
                // from the setter itself; the engine keeps changes in memory until Save or quit.
                Save();
            }
        }

        private static bool TryGet(string key, string type, out string value)
        {
            lock (s_Lock)
            {
                if (key != null && Values.TryGetValue(key, out var entry) && entry.Type == type)
                {
                    value = entry.Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        public static void SetInt(string key, int value) => Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "string", value ?? string.Empty);

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => TryGet(key, "int", out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => TryGet(key, "float", out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key) => GetString(key, string.Empty);
        public static string GetString(string key, string defaultValue) => TryGet(key, "string", out var v) ? v : defaultValue;

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return key != null && Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                if (key != null && Values.Remove(key)) Save();
            }
        }

        public static void DeleteAll()
        {
            lock (s_Lock)
            {
                Values.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                var path = FilePath;
                try
                {
                    var dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    var temp = path + ".tmp";
                    File.WriteAllText(temp, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
                    File.Move(temp, path, true);
                }
                catch (Exception e)
                {
                    throw new PlayerPrefsException("Could not save preferences to " + path + ": " + e.Message);
                }
            }
        }
    }
}
