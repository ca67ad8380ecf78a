/*
 * Serializes objects to JSON strings and deserializes them back through the one shared serializer.
 * Both directions therefore use the same renaming, null handling and decimal converter.
 */
using System.IO;
using Newtonsoft.Json;

namespace Studio.NorveVik.Json
{
    public static class JsonHelper
    {
        public static string Serialize(object data)
        {
            var serializer = Settings.DefaultSerializer;
            using TextWriter writer = new StringWriter();
            serializer.Serialize(writer, data);
            return writer.ToString();
        }

        public static T Deserialize<T>(string text)
        {
            var serializer = Settings.DefaultSerializer;
            using TextReader stringReader = new StringReader(text);
            using JsonReader reader = new JsonTextReader(stringReader);
            return serializer.Deserialize<T>(reader);
        }
    }
}
