/*
 * Builds a new single-model LDrawFile holding the active model's parts arranged as animation
 * steps. ShowBySteps keeps the model's own steps. Parts of user-level submodels are merged in as
 * their own steps, with the placing matrices multiplied down the tree. Any other type gets steps
 * from DivideIntoSteps_ChunkByDownwardConnection over the model's parts, and submodels referenced
 * in a chunk are split the same way. Hidden primitives and primitives that are not LDrawPart are
 * skipped throughout.
 */
using System.Collections.Generic;
using UnityEngine;
using Services.LDraw;

namespace Script.Render
{
    public static class AnimatedRenderUtility
    {
        public static LDrawFile CreateLDrawFileForAnimation(LDrawFile ldrawFile, RenderPrefAnim.BuildingSeqT type, ILDrawCopier ldrawCopier)
        {
            var newLDrawFile = new LDrawFile();
            // The new model is marked as already parsed and takes the active model's names, and it
            // is both the active model and the only submodel of the new file.
            var newLDrawModel = new LDrawModel()
            {
                IsParsed = true,
                IsSubModel = true,
                ModelName = ldrawFile.ActiveModel.ModelName,
                FileName = ldrawFile.ActiveModel.FileName,
            };
            newLDrawFile.ActiveModel = newLDrawModel;
            newLDrawFile.SubModels.Add(newLDrawModel);

            if (type == RenderPrefAnim.BuildingSeqT.ShowBySteps)
            {
                var steps = SerializeSteps(ldrawFile.ActiveModel, Matrix4x4.identity, ldrawCopier);
                for (var i = 0; i < steps.Count; i++)
                {
                    newLDrawModel.addStep(steps[i]);
                }
            }
            else
            {
                var steps = AutoGenerateSteps(ldrawFile.ActiveModel, Matrix4x4.identity, ldrawCopier);
                for (var i = 0; i < steps.Count; i++)
                {
                    newLDrawModel.addStep(steps[i]);
                }
            }

            return newLDrawFile;
        }

        /// <summary>
        /// Recursion starts with the identity matrix. Each level multiplies in the submodel part's
        /// TransformMatrix, so a part's final matrix is parent times child all the way down.
        /// </summary>
        private static List<LDrawStep> SerializeSteps(LDrawModel model, Matrix4x4 matrix, ILDrawCopier ldrawCopier)
        {
            var serializedSteps = new List<LDrawStep>();
            for (var i = 0; i < model.Steps.Count; i++)
            {
                var step = model.Steps[i];
                var newStep = new LDrawStep();
                for (var j = 0; j < step.SubPrimitives.Count; j++)
                {
                    var primitive = step.SubPrimitives[j];
                    if (primitive.IsHided)
                    {
                        continue;
                    }

                    if (primitive is not LDrawPart part)
                    {
                        continue;
                    }

                    if (part.Model.IsUserLevelSubModel)
                    {
                        // The submodel's steps are appended straight away, ahead of this step's
                        // own parts, which are added only after the loop.
                        var subSteps = SerializeSteps(part.Model, matrix * part.TransformMatrix, ldrawCopier);
                        serializedSteps.AddRange(subSteps);
                    }
                    else
                    {
                        var newPart = ldrawCopier.CopyLDrawPart(part);
                        // Example: a submodel placed with translation T holding a part at local
                        // matrix M ends up with T * M, because the parent matrix is on the left.
                        newPart.TransformMatrix = matrix * newPart.TransformMatrix;
                        newStep.addSubPrimitive(newPart);
                    }
                }

                // A step whose parts were all hidden, non-part or inside submodels adds nothing,
                // so empty steps never appear.
                if (newStep.SubPrimitives.Count > 0)
                {
                    serializedSteps.Add(newStep);
                }
            }

            return serializedSteps;
        }

        private static List<LDrawStep> AutoGenerateSteps(LDrawModel model, Matrix4x4 matrix, ILDrawCopier ldrawCopier)
        {
            var serializedSteps = new List<LDrawStep>();

            // Passing false keeps submodel references as single parts, so the chunking works on
            // this level only and submodels are split in the recursion below.
            var parts = SerializeParts(model, matrix, false, ldrawCopier);
            var stepsParts = global::Ins_StepEditor_Viewport_UI
                .DivideIntoSteps_ChunkByDownwardConnection(true, 5, false, parts);

            if (stepsParts == null)
            {
                // A null result from the chunking yields an empty step list.
                return serializedSteps;
            }
            for (var i = 0; i < stepsParts.Count; i++)
            {
                var stepParts = stepsParts[i];
                var newStep = new LDrawStep();
                var stepSubSteps = new List<LDrawStep>();
                for (var j = 0; j < stepParts.Count; j++)
                {
                    var stepPart = stepParts[j];

                    if (stepPart.Model.IsUserLevelSubModel)
                    {
                        // stepPart.TransformMatrix already includes the parent matrix, because
                        // SerializeParts multiplied it in, so it is passed as the new parent
                        // matrix.
                        var subSteps = AutoGenerateSteps(stepPart.Model, stepPart.TransformMatrix, ldrawCopier);
                        foreach (var subStep in subSteps)
                        {
                            stepSubSteps.Add(subStep);
                        }
                    }
                    else
                    {
                        newStep.addSubPrimitive(stepPart);
                    }
                }

                if (newStep.SubPrimitives.Count > 0)
                {
                    serializedSteps.Add(newStep);
                }

                // Steps from submodels in this chunk follow the chunk's own step, keeping chunk
                // order.
                if (stepSubSteps.Count > 0)
                {
                    foreach (var stepSubStep in stepSubSteps)
                    {
                        serializedSteps.Add(stepSubStep);
                    }
                }
            }

            return serializedSteps;
        }

        /// <summary>
        /// Collects a model's visible parts in step order, each with the parent matrix multiplied
        /// in. When partsOutSubmodel is true, user-level submodels are expanded into their parts;
        /// when it is false, they stay as one part each.
        /// </summary>
        private static List<LDrawPart> SerializeParts(LDrawModel model, Matrix4x4 matrix, bool partsOutSubmodel, ILDrawCopier ldrawCopier)
        {
            var parts = new List<LDrawPart>();
            for (var i = 0; i < model.Steps.Count; i++)
            {
                var step = model.Steps[i];
                for (var j = 0; j < step.SubPrimitives.Count; j++)
                {
                    var primitive = step.SubPrimitives[j];
                    if (primitive.IsHided)
                    {
                        continue;
                    }

                    if (primitive is not LDrawPart part)
                    {
                        continue;
                    }

                    if (partsOutSubmodel && part.Model.IsUserLevelSubModel)
                    {
                        var submodelParts = SerializeParts(part.Model, matrix * part.TransformMatrix, partsOutSubmodel, ldrawCopier);
                        parts.AddRange(submodelParts);
                    }
                    else
                    {
                        var newPart = ldrawCopier.CopyLDrawPart(part);
                        newPart.TransformMatrix = matrix * newPart.TransformMatrix;
                        parts.Add(newPart);
                    }
                }
            }

            return parts;
        }
    }

}
