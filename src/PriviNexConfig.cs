/*
 * Exposes login settings kept in a PriviNexConfigData and persists them under the PlayerPrefs key
 * "PriviNexConfig" through the base class, which loads them when built without data; changes are
 * stored only when SaveConfig is called.
 */
using Script.Preference.PriviNexConfig;

//
// Wrapper for PriviNex login config data. Can serialize/deserialize to/from PlayerPrefs.
public class PriviNexConfig : BasePlayerPrefConfig<PriviNexConfigData>
{
    public delegate void VoidDelegate();

    public override string PlayerPrefSettingKeyName => "PriviNexConfig";

    public string UserId { get=>Data.UserId; set=>Data.UserId = value; }
    public bool IsKeepLoggedIn 
    { 
        get => Data.KeepLoggedIn;
        set 
        { 
            // Unchanged values return early, so listeners hear only real changes.
            if (value == Data.KeepLoggedIn) return;
            Data.KeepLoggedIn = value;
            OnKeepLoggedInChanged?.Invoke();
        } 
    }

    public int LastlyUsedPortNumberForBuildTogether 
    { 
        get=> Data.LastUsedPortNumberForBuildTogether; 
        set=> Data.LastUsedPortNumberForBuildTogether = value; 
    }
    
    /// <summary>
    /// These initializers run before the base constructor, so Initialize finds a usable Formatter,
    /// then replaces Data.
    /// </summary>
    protected override PriviNexConfigData Data { get; set;} = new PriviNexConfigData();
    protected override BaseConfigSettingFormatter<PriviNexConfigData> Formatter { get; } 
        = new PriviNexConfigPlayerPrefFormatter();

    public VoidDelegate OnKeepLoggedInChanged;
    
    public PriviNexConfig() :base()
    {
    }

    public PriviNexConfig(PriviNexConfigData configData):base(configData)
    {
    }

    public override void SetDefaultConfigValues()
    {
        // Setting through the properties raises OnKeepLoggedInChanged if the flag was true; the
        // port number is left unchanged.
        UserId = string.Empty;
        IsKeepLoggedIn = false;
    }
}
