/*
 * Dispatches each primitive, by its runtime type, to the writer for that record kind. Comments are
 * written without options; every other kind gets the options passed through.
 */
using System;
using System.IO;

namespace Services.LDraw.Writer
{
    public class LDrawPrimitiveWriter : ILDrawPrimitiveWriter
    {
        private readonly ILDrawCommentWriter _commentWriter;
        private readonly ILDrawPartWriter _partWriter;
        private readonly ILDrawLineWriter _lineWriter;
        private readonly ILDrawTriangleWriter _triangleWriter;
        private readonly ILDrawQuadWriter _quadWriter;
        private readonly ILDrawConditionalLineWriter _conditionalLineWriter;

        public LDrawPrimitiveWriter(ILDrawCommentWriter commentWriter, ILDrawPartWriter partWriter, ILDrawLineWriter lineWriter, ILDrawTriangleWriter triangleWriter, ILDrawQuadWriter quadWriter, ILDrawConditionalLineWriter conditionalLineWriter)
        {
            _commentWriter = commentWriter;
            _partWriter = partWriter;
            _lineWriter = lineWriter;
            _triangleWriter = triangleWriter;
            _quadWriter = quadWriter;
            _conditionalLineWriter = conditionalLineWriter;
        }

        public void Write(LDrawPrimitive primitive, TextWriter writer, LDrawFileWriteOptions options = new())
        {
            switch (primitive)
            {
                case LDrawComment comment:
                    _commentWriter.Write(comment, writer);
                    break;
                case LDrawPart part:
                    _partWriter.Write(part, writer, options);
                    break;
                case LDrawLine line:
                    _lineWriter.Write(line, writer, options);
                    break;
                case LDrawTriangle triangle:
                    _triangleWriter.Write(triangle, writer, options);
                    break;
                case LDrawQuad quad:
                    _quadWriter.Write(quad, writer, options);
                    break;
                case LDrawConditionalLine conditional:
                    _conditionalLineWriter.Write(conditional, writer, options);
                    break;
                // A null primitive or an unlisted type matches no case and throws
                // ArgumentOutOfRangeException, which stops the write at that point.
                default:
                    throw new ArgumentOutOfRangeException(nameof(primitive));
            }
        }
    }
}
