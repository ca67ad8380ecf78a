/*
 * Exposes the integer serialization version that an object reports.
 */
namespace Studio.Connectivity
{
    public interface ISerializationVersionInfo
    {
        int SerializationVersion { get; }
    }
}
