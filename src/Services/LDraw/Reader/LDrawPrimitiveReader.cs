/*
 * Routes one LDraw line to the reader for its line type and returns that reader's primitive.
 * Triangles and quads get a flip flag computed from the winding and inversion flags, parts get the
 * inherited inversion and read options, and lines and conditional lines get only the text. The
 * five readers come in through the constructor.
 */
namespace Services.LDraw.Reader
{
    using System;

    public class LDrawPrimitiveReader: ILDrawPrimitiveReader
    {
        private readonly ILDrawPartReader _partReader;
        private readonly ILDrawLineReader _lineReader;
        private readonly ILDrawTriangleReader _triangleReader;
        private readonly ILDrawQuadReader _quadReader;
        private readonly ILDrawConditionalLineReader _conditionalLineReader;

        public LDrawPrimitiveReader(
            ILDrawPartReader partReader,
            ILDrawLineReader lineReader,
            ILDrawTriangleReader triangleReader,
            ILDrawQuadReader quadReader,
            ILDrawConditionalLineReader conditionalLineReader)
        {
            _partReader = partReader;
            _lineReader = lineReader;
            _triangleReader = triangleReader;
            _quadReader = quadReader;
            _conditionalLineReader = conditionalLineReader;
        }

        public LDrawPrimitive Read(string line, bool invert, bool isClockwise, LDrawModelReadOptions options = default)
        {
            // Trimming keeps leading spaces from hiding the type digit, but each reader is still
            // passed the untrimmed line.
            var lineSpan = line.AsSpan().Trim();
            // Faces are flipped exactly when the clockwise flag and the inherited inversion
            // differ.
            var invertNext = isClockwise == invert ? false : true;
            // Dispatch uses only the first character, so types 10 and 11 also go to the part
            // reader.
            if (lineSpan.StartsWith("1"))
            {
                // Parts take invert itself rather than invertNext, plus the read options, which no
                // other reader receives.
                return _partReader.Read(line, invert, options);
            }
            else if (lineSpan.StartsWith("2"))
            {
                return _lineReader.Read(line);
            }
            else if (lineSpan.StartsWith("3"))
            {
                // For example, clockwise true with invert true gives invertNext false, so the
                // triangle is read unflipped.
                return _triangleReader.Read(line, invertNext);
            }
            else if (lineSpan.StartsWith("4"))
            {
                return _quadReader.Read(line, invertNext);
            }
            else if (lineSpan.StartsWith("5"))
            {
                return _conditionalLineReader.Read(line);
            }

            // Comment lines of type 0, and unknown types, give null here.
            return null;
        }
    }
}
