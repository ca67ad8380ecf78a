/*
 * Moves one preferences object between a key-value store and memory. Load reads the string under
 * Preferences.Key and deserializes it onto the default data. When nothing is stored, Load instead
 * asks the optional migrator to build data from a legacy format. Save serializes Preferences.Data
 * and writes it back under the same key. As a Zenject IInitializable and IDisposable, the manager
 * loads on Initialize and saves on Dispose.
 */
using Studio.PreferencesFramework.Migration;
using UnityEngine;
using Zenject;

namespace Studio.PreferencesFramework
{
    public class PreferenceManager<T> : IPreferenceManager, IInitializable, System.IDisposable
    {
        public const string PreferenceLoadingExceptionMessage = "Failed to load preferences for key:";

        protected readonly IPreferenceReader PreferenceReader;
        protected readonly IPreferenceWriter PreferenceWriter;
        protected readonly IPreferenceSerializer PreferenceSerializer;
        protected readonly IPreferences<T> Preferences;
        protected readonly IPreferenceMigrator<T> Migrator;

        public PreferenceManager(IPreferenceReader preferenceReader, IPreferenceWriter preferenceWriter,
            IPreferenceSerializer preferenceSerializer, IPreferences<T> preferences,
            [Inject(Optional = true)] IPreferenceMigrator<T> migrator = null)
        {
            PreferenceReader = preferenceReader;
            PreferenceWriter = preferenceWriter;
            PreferenceSerializer = preferenceSerializer;
            Preferences = preferences;
            Migrator = migrator;
        }

        public virtual void Load()
        {
            var key = Preferences.Key;
            var value = PreferenceReader.Read(key);
            // The default data is passed to Deserialize as the current value, so with
            // JsonPreferenceSerializer fields absent from the stored JSON can keep their default
            // values.
            var data = Preferences.DefaultData;
            
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    data = PreferenceSerializer.Deserialize(value, data);
                }
                else if (Migrator != null && Migrator.TryMigrate(data, out T migratedData))
                {
                    // Migration runs only when no stored string exists. Once Save has written
                    // under the new key, later loads read that value instead.
                    data = migratedData;
                }
            }
            catch (System.Exception e)
            {
                // Any failure while deserializing or migrating is logged with its key, and the
                // data falls back to DefaultData rather than keeping a partial result.
                Debug.LogError($"{PreferenceLoadingExceptionMessage} {key} \n Exception Thrown: {e}");
                data = Preferences.DefaultData;
            }
            
            // Data is assigned on every path, including failures, so after Load it always holds
            // the loaded, migrated or default data.
            Preferences.Data = data;
        }

        public virtual void Save()
        {
            var key = Preferences.Key;
            var value = PreferenceSerializer.Serialize(Preferences.Data);
            PreferenceWriter.Write(key, value);
        }
        
        public virtual void Initialize()
        {
            Load();
        }

        public virtual void Dispose()
        {
            Save();
        }
    }
}
