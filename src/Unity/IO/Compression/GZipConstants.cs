/*
 * GZip header constants and compression level values.
 */
namespace Unity.IO.Compression
{
    internal static class GZipConstants
    {
        // The GZip file format described in https://tools.ietf.org/html/rfc1952.
        internal const int CompressionLevel_3 = 3;
        internal const int CompressionLevel_10 = 10;

        /// <summary>
        /// Equal to 2^32: the footer stores the input length modulo this, so a 5 GiB input records
        /// 1 GiB.
        /// </summary>
        internal const long FileLengthModulo = 1L << 32;

        /// <summary>
        /// ID1 and ID2 are the two bytes that start every gzip member; Deflate is compression
        /// method 8.
        /// </summary>
        internal const byte ID1 = 0x1F;
        internal const byte ID2 = 0x8B;
        internal const byte Deflate = 8;

        /// <summary>
        /// Byte offset of the XFL field in the header, where 4 marks the fastest setting and 2 the
        /// maximum one.
        /// </summary>
        internal const int Xfl_HeaderPos = 8;
        internal const byte Xfl_FastestAlgorithm = 4;
        internal const byte Xfl_MaxCompressionSlowestAlgorithm = 2;
    }
}
