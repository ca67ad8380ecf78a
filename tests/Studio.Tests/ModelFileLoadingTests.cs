using System;
using System.IO;
using Script.LDrawFiles;
using Services.LDraw.Reader;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// The line rules the LDraw reader builds on: MPD file markers, part transforms and the
    /// buffered line state that lets the model reader look ahead.
    /// </summary>
    public partial class ModelFileLoadingTests
    {
        [Fact]
        public void MpdModelStart_KeepsAFileNameWithSpacesWhole()
        {
            var line = "0 FILE my little car.ldr".AsSpan();

            Assert.True(LDrawLineParsingTool.LineIsMPDModelStart(line, out var nameRange));
            Assert.Equal("my little car.ldr", line[nameRange].ToString());
            Assert.False(LDrawLineParsingTool.LineIsMPDModelStart("0 Name: car.ldr".AsSpan(), out _));
        }

        [Fact]
        public void PartLine_MirrorsTheZAxisIntoTheTransform()
        {
            var line = "1 4 10 -8 20 1 0 2 0 1 0 3 0 1 3001.dat".AsSpan();
            var color = LDrawLineParsingTool.ParseLDrawColor(line, out var index);

            LDrawLineParsingTool.ParseMatrix4x4ForLDrawPart(line, index, out var nameIndex, out var matrix);

            Assert.Equal("4", color.ToString());
            Assert.Equal("3001.dat", line[nameIndex..].Trim().ToString());
            Assert.Equal(10f, matrix.m03);
            Assert.Equal(-8f, matrix.m13);
            Assert.Equal(-20f, matrix.m23);
            // Entries that pair Z with X or Y change sign; the Z-Z entry keeps it.
            Assert.Equal(-2f, matrix.m02);
            Assert.Equal(-3f, matrix.m20);
            Assert.Equal(1f, matrix.m22);
        }

        [Fact]
        public void BufferedReadingState_GivesPeekedAndRewoundLinesBackBeforeNewInput()
        {
            var state = new BufferedReadingState(new StringReader("0 STEP\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat"));

            Assert.True(state.TryPeekLine(out var peeked));
            Assert.True(state.TryReadLine(out var first));
            Assert.Equal(peeked, first);
            Assert.True(state.TryReadLine(out var second));
            state.RewindLine(second);
            Assert.True(state.TryReadLine(out var again));
            Assert.Equal(second, again);
            Assert.False(state.TryReadLine(out _));
        }
    }
}
