using System;

namespace Unity.IO.Compression
{
    /// <summary>
    /// Feed data with SetInput while NeedsInput is true, and drain it with GetDeflateOutput. Then
    /// call Finish to write the last block.
    /// </summary>
    internal interface IDeflater : IDisposable
    {
        /// <summary>
        /// Returns true if the input buffer is empty.
        /// </summary>
        bool NeedsInput();

        /// <summary>
        /// Sets the input buffer data.
        /// </summary>
        void SetInput(byte[] inputBuffer, int startIndex, int count);

        /// <summary>
        /// Returns the current deflate output.
        /// </summary>
        int GetDeflateOutput(byte[] outputBuffer);

        /// <summary>
        /// Writes the end of the deflate (the last block) and returns it.
        /// </summary>
        bool Finish(byte[] outputBuffer, out int bytesRead);
    }
}
