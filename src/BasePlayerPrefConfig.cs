using System;
using UnityEngine;
using Zenject;

/// <summary>
///     Base class for config data that is read from and saved to PlayerPrefs.
///     The serialized value is parsed and written by the setting formatter supplied by the extender class.
///     If the value cannot be read from PlayerPrefs, a default instance of the config data is used.
/// </summary>
/// <typeparam name="T">Class object that holds the values for a specfic config monobehaviour</typeparam>
public abstract class BasePlayerPrefConfig<T> : IInitializable where T : new()
{
    public abstract string PlayerPrefSettingKeyName { get; }

    protected abstract T Data { get; set; }
    protected abstract BaseConfigSettingFormatter<T> Formatter { get; }

    public static string PlayerPrefNotFoundMessage => "PlayerPrefs settings was not found: ";

    public static string PlayerPrefParsingErrorMessage => "There was an error parsing serialized PlayerPref for: ";


    protected BasePlayerPrefConfig()
    {
        // Runs from the base constructor, before derived field initializers such as Formatter have
        // run.
        Initialize();
    }

    protected BasePlayerPrefConfig(T configData)
    {
        // Skips PlayerPrefs entirely; the caller's data is used as given.
        Data = configData;
    }

    /// <summary>
    ///     Serialized data in PlayerPrefs and formatter must match or we will get the keyName must have an incompatible
    ///     PlayerPrefConfigSettingsFormatter
    /// </summary>
    public void Initialize()
    {
        try
        {
            var playerPrefSettings = GetPlayerPrefsValue();

            Data = ProcessSerializedPlayerPrefs(playerPrefSettings, Formatter);

        }
        catch (Exception e)
        {
            Debug.LogWarning(e);

            Debug.LogWarning("Default Config Value will be used since it could not be initialized from PlayerPrefs");

            Data = new T();
        }
    }

    public void SaveConfig()
    {
        // Only sets the key; writing it to disk is left to PlayerPrefs.
        PlayerPrefs.SetString(PlayerPrefSettingKeyName, Formatter.WriteToString(Data));
    }

    protected T ProcessSerializedPlayerPrefs(string serializedValues, BaseConfigSettingFormatter<T> formatter)
    {
        try
        {
            var retVal = formatter.ParseSettingsValues(serializedValues);

            return retVal;
        }
        catch
        {
            Debug.LogError(PlayerPrefParsingErrorMessage + PlayerPrefSettingKeyName);

            throw;
        }
    }

    private string GetPlayerPrefsValue()
    {
        // A stored value equal to this sentinel is treated as missing.
        var doesNotExistKeyValue = "KeyNameDoesntExist";
        var value = PlayerPrefs.GetString(PlayerPrefSettingKeyName, doesNotExistKeyValue);

        if (value == doesNotExistKeyValue)
            throw new Exception(PlayerPrefNotFoundMessage + PlayerPrefSettingKeyName);

        return value;
    }

    public abstract void SetDefaultConfigValues();
}
