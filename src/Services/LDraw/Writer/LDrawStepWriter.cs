/*
 * Writes a step's primitives in order, then an optional description line, then the step's closing
 * command chosen by RotationType.
 */
using System.IO;
using Studio.DataModel.LDraw;

namespace Services.LDraw.Writer
{
    public class LDrawStepWriter : ILDrawStepWriter
    {
        private readonly ILDrawPrimitiveWriter _primitiveWriter;

        public LDrawStepWriter(ILDrawPrimitiveWriter primitiveWriter)
        {
            _primitiveWriter = primitiveWriter;
        }

        public void Write(LDrawStep step, TextWriter writer, bool includeStepCommand = true, LDrawFileWriteOptions options = new())
        {
            foreach (var prim in step.SubPrimitives)
            {
                _primitiveWriter.Write(prim, writer, options);
            }

            // The description line comes after the primitives and before the step command.
            if (!string.IsNullOrEmpty(step.Desc))
                writer.Write("0 {0} {1}\r\n", "STUDIOSTEPDESC", step.Desc);

            // Only a plain STEP is suppressed; ROTSTEP lines are written even when
            // includeStepCommand is false.
            if (!includeStepCommand && step.RotationType == LDrawStepRotationType.STEP)
                return;

            var angle = step.RotationAngle;
            // A RotationType outside these five cases writes no closing command.
            switch (step.RotationType)
            {
                case LDrawStepRotationType.STEP:
                    writer.Write("0 {0}\r\n", "STEP");
                    break;
                case LDrawStepRotationType.REL:
                    writer.Write("0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", "ROTSTEP", angle.x, angle.y, angle.z, "REL");
                    break;
                case LDrawStepRotationType.ABS:
                    writer.Write("0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", "ROTSTEP", angle.x, angle.y, angle.z, "ABS");
                    break;
                case LDrawStepRotationType.ADD:
                    writer.Write("0 {0} {1:f3} {2:f3} {3:f3} {4}\r\n", "ROTSTEP", angle.x, angle.y, angle.z, "ADD");
                    break;
                case LDrawStepRotationType.END:
                    writer.Write("0 {0} {1}\r\n", "ROTSTEP", "END");
                    break;
            }
        }
    }
}
