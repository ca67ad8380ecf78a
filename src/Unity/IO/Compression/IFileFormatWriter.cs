namespace Unity.IO.Compression
{
    /// <summary>
    /// Defines the interface for writing a file format
    /// </summary>
    internal interface IFileFormatWriter
    {
        /// <summary>
        /// Returns the header for the file
        /// </summary>
        byte[] GetHeader();

        /// <summary>
        /// offset and bytesToCopy select the span of buffer being passed through between the header
        /// and the footer.
        /// </summary>
        void UpdateWithBytesRead(byte[] buffer, int offset, int bytesToCopy);

        /// <summary>
        /// Puts the footer in a buffer and returns it.
        /// </summary>
        byte[] GetFooter();
    }
}
