/*
 * Chooses whether a stream decompresses or compresses; Decompress is 0.
 */
namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress,
        Compress
    }
}
