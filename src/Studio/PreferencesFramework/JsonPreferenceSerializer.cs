using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Converts preference values to and from JSON text for storage under a single key.
    /// </summary>
    public class JsonPreferenceSerializer : IPreferenceSerializer
    {
        public string Serialize<T>(in T value)
        {
            return JsonConvert.SerializeObject(value);
        }
        
        public T Deserialize<T>(string value, [CanBeNull] in T currentValue)
        {
            // Null current values, primitives, strings and enums cannot be populated in place, so a
            // fresh value is deserialized instead.
            if (currentValue == null || typeof(T).IsPrimitive || typeof(T) == typeof(string) || typeof(T).IsEnum)
            {
                return JsonConvert.DeserializeObject<T>(value);
            } 
            
            object currentValueObj = currentValue;
            // Boxing lets PopulateObject fill the existing object, so members missing from the
            // stored JSON keep their current values.
            JsonConvert.PopulateObject(value, currentValueObj);
            return (T)currentValueObj;
        }
    }
}
