using System.Collections.Generic;

namespace Studio.PreferencesFramework.Migration
{
    /// <summary>
    /// Utility class to split a PlayerPrefs string value with a unique separator and set preference data.
    /// Example using Unity's QualitySettings, we must convert the PlayerPrefsString to data using separated values:
    ///    
    /// QualityLevelPreferenceMigrator : SeparatedValuePreferenceMigrator<QualityData>
    /// {
    ///     public QualityLevelPreferenceMigrator() : base("|", "unity.player.quality", new List<StringValueMigrator<QualityData>>
    ///     {
    ///         new StringToIntMigrator<QualityData>((QualityData q, int val) => q.qualityLevel = val);
    ///     } )
    /// }
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SeparatedValuePreferenceMigrator<T> : IPreferenceMigrator<T>
    {
        private readonly string _separator;
        private readonly string _oldKey;
        private readonly IPreferenceReader _reader;
        private readonly IReadOnlyList<IStringValueMigrator<T>> _valueMigrators;

        public SeparatedValuePreferenceMigrator(string separator, string oldKey, IReadOnlyList<IStringValueMigrator<T>> valueMigrators, IPreferenceReader reader)
        {
            _oldKey = oldKey;
            _separator = separator;
            _reader = reader;
            _valueMigrators = valueMigrators;
        }

        public bool TryMigrate(in T data, out T migratedData)
        {
            // Reads the legacy key through the injected reader.
            var oldValue = _reader.Read(_oldKey);
            // Starting from the incoming data means fields with no migrator or no value keep their
            // defaults.
            migratedData = data;
            
            // Exit early as we have no stored value for the old key
            if (string.IsNullOrWhiteSpace(oldValue))
            {
                // Whitespace-only legacy data counts as absent, so the manager keeps defaults.
                return false;
            }
            
            var splitValues = oldValue.Split(_separator);

            // Fields map to migrators by position; extra fields or extra migrators are skipped, so
            // "1|2|3" with two migrators uses only "1" and "2".
            for (int i = 0; i < splitValues.Length && i < _valueMigrators.Count; i++)
            {
                // A field that fails to parse is left unchanged and does not stop the others.
                _valueMigrators[i].Migrate(ref migratedData, splitValues[i]);
            }

            // Returns true whenever legacy data existed, even if every field failed to parse.
            return true;
        }
    }
}
