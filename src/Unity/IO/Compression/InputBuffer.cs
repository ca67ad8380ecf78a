using System;

namespace Unity.IO.Compression
{
    /// <summary>
    /// Bit reader over the compressed bytes handed to the inflater: bits are taken least
    /// significant first, as the deflate format stores them.
    /// </summary>
    internal class InputBuffer
    {
        private byte[] _buffer;
        private int _start;
        private int _end;
        private uint _bitBuffer;
        private int _bitsInBuffer;

        /// <summary>
        /// Bits held in the bit buffer.
        /// </summary>
        public int AvailableBits => _bitsInBuffer;

        /// <summary>
        /// Whole bytes still readable, counting those in the bit buffer.
        /// </summary>
        public int AvailableBytes => (_end - _start) + (_bitsInBuffer / 8);

        public bool NeedsInput()
        {
            return _start == _end;
        }

        /// <summary>
        /// Takes the next block of input; the previous one must be used up.
        /// </summary>
        public void SetInput(byte[] buffer, int offset, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }
            if (offset < 0 || length < 0 || offset + length > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            _buffer = buffer;
            _start = offset;
            _end = offset + length;
        }

        /// <summary>
        /// Fills the bit buffer to at least count bits; false when the input runs out first.
        /// </summary>
        public bool EnsureBitsAvailable(int count)
        {
            if (count < 0 || count > 16)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            while (_bitsInBuffer < count)
            {
                if (NeedsInput())
                {
                    return false;
                }
                _bitBuffer |= (uint)_buffer[_start++] << _bitsInBuffer;
                _bitsInBuffer += 8;
            }

            return true;
        }

        /// <summary>
        /// Reads count bits (at most 16); -1 when not enough input is there.
        /// </summary>
        public int GetBits(int count)
        {
            if (!EnsureBitsAvailable(count))
            {
                return -1;
            }

            var result = (int)(_bitBuffer & ((1u << count) - 1));
            _bitBuffer >>= count;
            _bitsInBuffer -= count;
            return result;
        }

        /// <summary>
        /// Drops the bits left of the current byte, as stored blocks start on a byte boundary.
        /// </summary>
        public void SkipToByteBoundary()
        {
            _bitBuffer >>= _bitsInBuffer % 8;
            _bitsInBuffer -= _bitsInBuffer % 8;
        }

        /// <summary>
        /// Copies up to length whole bytes (bit buffer first) into output; returns how many.
        /// </summary>
        public int CopyTo(byte[] output, int offset, int length)
        {
            var copied = 0;
            while (_bitsInBuffer >= 8 && length > 0)
            {
                output[offset++] = (byte)_bitBuffer;
                _bitBuffer >>= 8;
                _bitsInBuffer -= 8;
                length--;
                copied++;
            }

            var fromInput = Math.Min(length, _end - _start);
            if (fromInput > 0)
            {
                Array.Copy(_buffer, _start, output, offset, fromInput);
                _start += fromInput;
                copied += fromInput;
            }

            return copied;
        }
    }
}
