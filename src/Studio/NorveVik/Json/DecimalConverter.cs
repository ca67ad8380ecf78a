/*
 * Reads and writes decimal and nullable decimal values for the shared serializer settings. Numbers
 * convert directly and numeric strings are parsed; other input either becomes zero or throws.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Studio.NorveVik.Json
{
    public class DecimalConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Any value that is not a decimal is written as the number 0.
            if (value is decimal d)
            {
                JToken.FromObject(d).WriteTo(writer);
            }
            else
            {
                JToken.FromObject(0).WriteTo(writer);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            switch (token.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                    // Integer and float tokens both convert straight to decimal, so 3 gives 3m.
                    return token.ToObject<decimal>();
                case JTokenType.String:
                    // An unparsable string becomes 0; parsing uses the invariant culture, so the
                    // dot is the decimal separator on every machine.
                    return decimal.TryParse(token.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0;
                // A JSON null read into decimal? comes back as 0 rather than null. A null for a
                // plain decimal falls to the default arm and throws.
                case JTokenType.Null when objectType == typeof(decimal?):
                    return 0m;
                default:
                    throw new JsonSerializationException($"Unexpected token type: {token.Type}");
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }
    }
}
