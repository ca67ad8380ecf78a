/*
 * Holds the shared JSON serializer used by JsonHelper. It is created on first access, and the same
 * instance is returned afterwards.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Studio.NorveVik.Request;

namespace Studio.NorveVik.Json
{
    public static class Settings
    {
        private static JsonSerializer s_DefaultSerializer;

        public static JsonSerializer DefaultSerializer
        {
            get
            {
                if (s_DefaultSerializer != null)
                {
                    return s_DefaultSerializer;
                }

#pragma warning disable CS0618 // Type or member is obsolete
                // Null properties are left out, output has no indentation, dates use ISO format
                // and decimals go through DecimalConverter. The resolver is null when mapper
                // discovery fails.
                var jsonSerializerSettings = new JsonSerializerSettings
                {
                    ContractResolver = DynamicMappingResolver.GetMappingResolver(),
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Formatting.None,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    Converters = new List<JsonConverter> {new DecimalConverter()}
                };
#pragma warning restore CS0618 // Type or member is obsolete

                s_DefaultSerializer = JsonSerializer.Create(jsonSerializerSettings);
                
                return s_DefaultSerializer;
            }
        }
    }
}
