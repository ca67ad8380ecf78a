/*
 * Lets Newtonsoft.Json write Color values as a single "r:g:b:a" string and read them back using
 * PreferenceUtility's format.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Studio.PreferencesFramework.PreferenceTypes
{
    public class JsonColorHandler : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(Color);
        }

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            try
            {
                // The token value is formatted into a string. If parsing fails,
                // TryParseStringToColor leaves the result white, so a malformed "1:0" is read as
                // white rather than rejected.
                PreferenceUtility.TryParseStringToColor($"{reader.Value}", out Color retVal);
                return retVal;
            }
            catch (System.Exception e)
            {
                // An exception escaping the parse is logged and yields black, so deserialization
                // continues.
                Debug.LogException(e);
                return Color.black;
            }
        }

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast relies on CanConvert restricting this converter to Color values.
            var color = (Color)value;
            var serializedValue = PreferenceUtility.ColorToString(color);
            
            writer.WriteValue(serializedValue);
        }
    }
}
