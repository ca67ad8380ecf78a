namespace Unity.IO.Compression
{
    internal interface IFileFormatReader
    {
        /// <summary> Reads the header of the file format and looks for "enough" (1 byte in this implementation)
        /// data in order to be able to start the inflater.
        /// </summary>
        /// <returns> Whether or not reading was successful </returns>
        bool ReadHeader(InputBuffer input);

        /// <summary> Reads the footer of the file format </summary>
        bool ReadFooter(InputBuffer input);

        /// <summary>
        /// Same signature as IFileFormatWriter.UpdateWithBytesRead; offset and bytesToCopy select
        /// the span of buffer to account for.
        /// </summary>
        void UpdateWithBytesRead(byte[] buffer, int offset, int bytesToCopy);

        void Validate();
    }
}
