/*
 * Carries a token array, the serialization version, and a public, mutable cursor that item readers
 * advance as they consume tokens.
 */
namespace Studio.Connectivity
{
    public class StringReaderData : ISerializationVersionInfo
    {
        public int SerializationVersion { get; }
        public readonly string[] Tokens;
        public int CurrentIndex;

        public StringReaderData(int serializationVersion, string[] tokens, int startIndex = 0)
        {
            SerializationVersion = serializationVersion;
            Tokens = tokens;
            CurrentIndex = startIndex;
        }
    }
}
