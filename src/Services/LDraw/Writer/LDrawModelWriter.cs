/*
 * Writes one model's header meta lines, then each step through the step writer. Extra ID-based
 * metadata is written only when WriteWithPriviNexIds is set. Every line ends with CRLF.
 */
using System.IO;
using Studio.Application.Utility;
using Studio.DataModel.LDraw;

namespace Services.LDraw.Writer
{
    public class LDrawModelWriter : ILDrawModelWriter
    {
        private readonly ILDrawStepWriter _stepWriter;

        public LDrawModelWriter(ILDrawStepWriter stepWriter)
        {
            _stepWriter = stepWriter;
        }

        public void Write(LDrawModel model, TextWriter writer, LDrawFileWriteOptions options = new())
        {
            writer.Write("0 {0}\r\n", model.Description);
            writer.Write("0 {0} {1}\r\n", "Name:", model.ModelName);
            writer.Write("0 {0} {1}\r\n", "Author:", model.Author);

            // This marker is written only for generated-mesh models, and its absence means false.
            if (model.IsModelForGeneratedMesh)
                writer.Write("0 ModelForGeneratedMesh\r\n");

            if (model.OriginalFilename is { Length: > 0 })
            {
                // With the ID option and part info present, the original filename is replaced by
                // the item number plus .dat; for example, item number 3001 becomes 3001.dat.
                if (options.WriteWithPriviNexIds && model.PartInfo != null)
                {
                    var modelNameWithExtension = $"{model.PartInfo.BLItemNo}.dat";
                    writer.Write("0 {0} {1}\r\n", "FlexibleBrick:", modelNameWithExtension);
                }
                else
                {
                    writer.Write("0 {0} {1}\r\n", "FlexibleBrick:", model.OriginalFilename);
                }
            }

            // These metadata lines are written only in ID mode; IsSubModel is written from the
            // isSubModel member.
            if (options.WriteWithPriviNexIds)
            {
                writer.Write("0 {0} {1}\r\n", "IsSubModel", model.isSubModel);

                var partInfo = model.PartInfo;
                if (partInfo != null)
                {
                    writer.Write("0 {0} {1}\r\n", "BL_Item_No", partInfo.BLItemNo);
                    writer.Write("0 {0} {1}\r\n", "BL_Item_Key", partInfo.BLItemKey);
                    writer.Write("0 {0} {1}\r\n", "FlexibleType", partInfo.FlexiblePartType);
                    writer.Write("0 {0} {1}\r\n", "BL_CategoryIndex", partInfo.BLCategoryIndex);
                    writer.Write($"0 RenderAngleOffset {partInfo.RenderAngleOffset.x} {partInfo.RenderAngleOffset.y} {partInfo.RenderAngleOffset.z}\r\n");
                    writer.Write("0 {0} {1}\r\n", "IsAssembly", partInfo.IsAssembly);
                }
            }

            // && binds tighter than ||, so CustomBrick is written whenever CustomBLItemNo is set,
            // or when the model is not a BL item and its type is APPS or PATTERNS.
            if (model != null && (model.CustomBLItemNo != null || !model.IsBLItem && model.ModelType is LDrawPathType.APPS or LDrawPathType.PATTERNS))
                writer.Write("0 {0}\r\n", "CustomBrick");

            //FlexibleBrick Part용 저장 포맷
            writer.Write("0 {0} {1}\r\n", "FlexibleBrickControlPointUnitLength", model.ControlPointUnitLength);
            // One line is written per control point, in the collection's order.
            if (model.ControlPointPositionForFlexiblePart != null)
            {
                foreach (var pointToAdd in model.ControlPointPositionForFlexiblePart)
                    writer.Write("0 {0} {1}\r\n", "FlexibleBrickControlPoint", Vector3Utility.getString(pointToAdd));
            }

            // The indices are joined by commas; an empty set still writes the key with an empty
            // value.
            writer.Write("0 {0} {1}\r\n", "FlexibleBrickLockedControlPoint", string.Join(",", model.LockedControlPointIndexSet));

            // A negative count leaves the NumOfBricks line out entirely.
            if (model.TotalBricksWithoutCalculation >= 0)
                writer.Write("0 {0} {1}\r\n", "NumOfBricks", model.TotalBricksWithoutCalculation);

            //Generate Triangle for Generated Mesh here
            model.GenerateTriangleForGeneratedMesh();

            // Step commands only make sense/apply when model is multi-step
            bool includeStepCommand = model.Steps.Count > 1;

            // Iterate over all steps and write each one
            foreach (var step in model.Steps)
            {
                // When includeStepCommand is false, the step writer omits a plain STEP terminator,
                // so single-step models end without one.
                _stepWriter.Write(step, writer, includeStepCommand, options);
            }
        }
    }
}
