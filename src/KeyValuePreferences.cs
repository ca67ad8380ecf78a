/*
 * Wraps Unity PlayerPrefs so each key is namespaced as prefix + "." + name, letting several
 * preference groups share one store. Strings, floats and ints map directly. Bools are stored as
 * ints 1 or 0. Colors are stored as a colon-separated string of four components, which
 * parseStringToColor turns back into a Color or falls back to the caller's default.
 */
using System;
using UnityEngine;


public class KeyValuePreferences
{
    private string m_keyPrefix;

    public KeyValuePreferences(string preferenceName)
    {
        m_keyPrefix = preferenceName;
    }

    public void SetPlayerPrefString(string type, string value)
    {
        PlayerPrefs.SetString(m_keyPrefix + "." + type.ToString(), value);
    }

    public void SetPlayerPrefFloat(string type, float value)
    {
        PlayerPrefs.SetFloat(m_keyPrefix + "." + type.ToString(), value);
    }

    public void SetPlayerPrefInt(string type, int value)
    {
        PlayerPrefs.SetInt(m_keyPrefix + "." + type.ToString(), value);
    }

    public void SetPlayerPrefBool(string type, bool value)
    {
        PlayerPrefs.SetInt(m_keyPrefix + "." + type.ToString(), value ? 1 : 0);
    }

    public void SetPlayerPrefColor(string type, Color value)
    {
        PlayerPrefs.SetString(m_keyPrefix + "." + type.ToString(), colorToString(value));
    }

    public string GetPlayerPrefString(string type, string defaultValue = "")
    {
        return PlayerPrefs.GetString(m_keyPrefix + "." + type.ToString(), defaultValue);
    }

    public float GetPlayerPrefFloat(string type, float defaultValue = 0)
    {
        return PlayerPrefs.GetFloat(m_keyPrefix + "." + type.ToString(), defaultValue);
    }

    public int GetPlayerPrefInt(string type, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(m_keyPrefix + "." + type.ToString(), defaultValue);
    }

    public bool GetPlayerPrefBool(string type, bool defaultValue = false)
    {
        // Only a stored 1 reads as true; any other int, such as 2, returns false.
        return PlayerPrefs.GetInt(m_keyPrefix + "." + type.ToString(), defaultValue ? 1 : 0) == 1;
    }

    public Color GetPlayerPrefColor(string type)
    {
        // A color that was never stored reads as white.
        return GetPlayerPrefColor(type, Color.white);
    }

    public Color GetPlayerPrefColor(string type, Color defaultValue)
    {
        return parseStringToColor(PlayerPrefs.GetString(m_keyPrefix + "." + type.ToString(), ""), defaultValue);
    }

    /// <summary>
    /// Opaque red (1,0,0,1) becomes "1:0:0:1", with each component formatted by float.ToString.
    /// </summary>
    public static string colorToString(Color color)
    {
        return color.r.ToString() + ":" + color.g.ToString() + ":" + color.b.ToString() + ":" + color.a.ToString();
    }

    public static Color parseStringToColor(string colorString, Color defaultValue)
    {
        // The empty string that GetPlayerPrefColor passes for a missing key splits into one
        // element, so defaultValue is returned.
        var arr = colorString.Split(':');

        if (arr.Length != 4)
        {
            return defaultValue;
        }

        // Four parts that include a non-numeric component make float.Parse throw; the catch
        // returns defaultValue instead.
        try
        {
            return new Color(float.Parse(arr[0]),
                             float.Parse(arr[1]),
                             float.Parse(arr[2]),
                             float.Parse(arr[3]));
        }
        catch
        {
            return defaultValue;
        }

    }
}
