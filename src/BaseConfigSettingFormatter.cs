//
// Represents generic settings classes that can be serialized into PlayerPrefs.
//
public abstract class BaseConfigSettingFormatter<T>
{
    public abstract T ParseSettingsValues(string settingValues);

    public abstract string WriteToString(T configData);

    /// <summary>
    /// Message for formatter implementations to use when a parse yields the wrong number of values.
    /// </summary>
    public const string InvalidParsedTokensMessage = "Did not parse expected number of preference setting values.";

    /// <summary>
    /// Separator between the values of one setting string.
    /// </summary>
    public const char CommaChar = ',';
}
