using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Services.LDraw.Reader
{
    /// <summary>
    /// Buffers incoming lines from the reader, allowing us to "peek" lines without consuming them.
    /// </summary>
    public struct BufferedReadingState
    {
        /// <summary>
        /// Both fields can be null. The stack is created lazily, and the reader is null when the
        /// state is built from a list.
        /// </summary>
        [MaybeNull]
        private Stack<string> _bufferedLines;
        [MaybeNull]
        private readonly TextReader _reader;

        /// <summary>
        /// New reading state from a specific TextReader.
        /// </summary>
        public BufferedReadingState(TextReader reader)
        {
            _reader = reader;
            _bufferedLines = null;
        }

        /// <summary>
        /// New reading state that mimics a pre-written list of lines.
        /// </summary>
        public BufferedReadingState(List<string> lines)
        {
            _bufferedLines = new Stack<string>();
            // Lines are pushed in reverse so that popping returns them in their original order.
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                _bufferedLines.Push(lines[i]);
            }
            _reader = null;
        }

        /// <summary>
        /// Read a line, taking the line from buffer if it exists, otherwise taking the next line from the reader. Returns false on EOF.
        /// </summary>
        public bool TryReadLine(out string line)
        {
            // Lines rewound into the buffer always come before any new input from the reader.
            if (_bufferedLines != null && _bufferedLines.TryPop(out line))
                return true;

            line = _reader?.ReadLine();

            return line != null;
        }

        /// <summary>
        /// Peek a line, either from buffer (if exists), otherwise read a line from our reader and rewind it back into the buffer.
        /// Returns false on EOF.
        /// </summary>
        public bool TryPeekLine(out string line)
        {
            if (_bufferedLines != null && _bufferedLines.TryPeek(out line))
                return true;

            line = _reader?.ReadLine();

            if (line == null)
                return false;

            // A line read ahead is pushed back so the next TryReadLine returns it again.
            RewindLine(line);

            return true;
        }

        /// <summary>
        /// "Rewind" a previously read line back into the read/peek buffer.
        /// </summary>
        public void RewindLine(string line)
        {
            if (_bufferedLines == null)
                _bufferedLines = new Stack<string>();
            _bufferedLines.Push(line);
        }
    }
}
