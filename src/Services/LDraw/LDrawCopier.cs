/*
 * Builds copies of LDraw models, steps and parts. CopyLDrawModel copies the model's fields and
 * then each step through CopyLDrawStep. That copies each primitive and hands parts to
 * CopyLDrawPart, which recurses into CopyLDrawModel for referenced models that must be duplicated
 * and otherwise shares the referenced model. When a file is given, copied names are made unique
 * through it, and models saved as submodels are registered with it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Services.LDraw
{
    public class LDrawCopier : ILDrawCopier
    {
        public LDrawModel CopyLDrawModel(LDrawModel model, LDrawFile file, bool isDeepCopy)
        {
            LDrawModel returnModel = new LDrawModel();
            if (file == null)
            {
                // With no file, both names are kept exactly as they are.
                returnModel.FileName = model.FileName;
                returnModel.ModelName = model.ModelName;
            }
            else if (string.IsNullOrEmpty(model.OriginalFilename))
            {
                // Without an original filename, both names are renamed through the file. With one,
                // the new file name is derived from the original and the model name is kept.
                returnModel.FileName = file.NewSubModelName(model.FileName);
                returnModel.ModelName = file.NewSubModelName(model.ModelName);
            }
            else
            {
                returnModel.FileName = file.NewSubModelName(model.OriginalFilename);
                returnModel.ModelName = model.ModelName;
            }
            // Example: "Brick.DAT" is lowercased to "brick.dat", and removing ".dat" gives
            // "brick".
            returnModel.ModelNameWOExt = returnModel.ModelName.ToLower().Replace(".dat", "");
            // The null-conditional means the description is copied unchanged when no file is
            // given.
            returnModel.Description = file?.NewSubModelName(model.Description) ?? model.Description;
            returnModel.CustomBLItemNo = model.CustomBLItemNo;
            returnModel.Author = model.Author;
            returnModel.ldrawModelName = model.ldrawModelName;
            returnModel.IsSubModel = model.isSubModel;
            returnModel.IsCertified = model.IsCertified;
            returnModel.IsParsed = model.IsParsed;
            returnModel.isDividedModel = model.isDividedModel;
            returnModel.PartInfo = model.PartInfo;
            returnModel.IsBLItem = model.IsBLItem;
            returnModel.OriginalFilename = model.OriginalFilename;

            if (model.ControlPointPositionForFlexiblePart != null)
            {
                // A new list is made so the copy's control points can be edited without changing
                // the source; the locked indices are likewise added to the copy's own set.
                returnModel.ControlPointPositionForFlexiblePart = new System.Collections.Generic.List<UnityEngine.Vector3>(model.ControlPointPositionForFlexiblePart);
            }
            returnModel.ControlPointUnitLength = model.ControlPointUnitLength;
            foreach (var index in model.LockedControlPointIndexSet)
            {
                returnModel.LockedControlPointIndexSet.Add(index);
            }

            returnModel.IsModelForGeneratedMesh = model.IsModelForGeneratedMesh;
            returnModel.IsModelForGeneratedString = model.IsModelForGeneratedString;
            returnModel.IsCustomModelInIO = model.IsCustomModelInIO;
            returnModel.IsCustomModel = model.IsCustomModel;

            // These lists are assigned here rather than copied, so the source and the copy refer
            // to the same list objects.
            returnModel.ConnectivityList = model.ConnectivityList;
            returnModel.ColliderList = model.ColliderList;

            returnModel.ModelType = model.ModelType;
            returnModel.isNullModel = model.isNullModel;
            returnModel.useLOD1 = model.useLOD1;

            // The copy is registered with the file before its steps are copied, so any nested
            // submodels copied below are registered after it.
            if (model.IsSavedAsSubModel && file != null)
            {
                file.AddSubModel(returnModel);
            }

            foreach (LDrawStep step in model.Steps)
            {
                returnModel.addStep(CopyLDrawStep(step, file, isDeepCopy));
            }

            // In a flexed flexible brick, the copy's sub-part whose model is a generated mesh
            // becomes SubPartForFlexibleMesh. If several parts match, the last one wins.
            if (model.IsFlexedFlexibleBrick)
            {
                foreach (LDrawStep step in returnModel.Steps)
                {
                    foreach (LDrawPrimitive primitive in step.SubPrimitives)
                    {
                        if (primitive is LDrawPart partPrimitive && partPrimitive.Model.IsModelForGeneratedMesh)
                        {
                            returnModel.SubPartForFlexibleMesh = partPrimitive;
                        }
                    }
                }
            }

            if (model.IsModelForGeneratedMesh)
            {
                // Instantiate gives the copy its own mesh objects. Unity's implicit bool check
                // treats a missing or destroyed mesh as null.
                Mesh customMeshForFace = model.CustomMeshForFace ? UnityEngine.Object.Instantiate(model.CustomMeshForFace) : null;
                Mesh customMeshForEdge = model.CustomMeshForEdge ? UnityEngine.Object.Instantiate(model.CustomMeshForEdge) : null;
                Mesh customMeshForCollider = model.CustomMeshForCollider ? UnityEngine.Object.Instantiate(model.CustomMeshForCollider) : null;
                returnModel.SetCustomMeshes(customMeshForFace, customMeshForEdge, customMeshForCollider);
            }

            return returnModel;
        }

        public LDrawStep CopyLDrawStep(LDrawStep step, LDrawFile file, bool isDeepCopy)
        {
            // Index is reset to -1 instead of being copied from the source step.
            LDrawStep returnStep = new LDrawStep
            {
                RotationType = step.RotationType,
                RotationAngle = step.RotationAngle,
                ParentModel = step.ParentModel,
                IsCertified = step.IsCertified,
                useLOD1 = step.useLOD1,
                Desc = step.Desc,
                Index = -1,
            };
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                // The first matching pattern wins, which matters if one primitive type derives
                // from another. Any primitive type not listed throws ArgumentOutOfRangeException.
                LDrawPrimitive returnPrimitive = primitive switch
                {
                    LDrawComment lDrawComment => new LDrawComment(lDrawComment),
                    LDrawConditionalLine lDrawConditionalLine => new LDrawConditionalLine(lDrawConditionalLine),
                    LDrawLine lDrawLine => new LDrawLine(lDrawLine),
                    LDrawPart lDrawPart => CopyLDrawPart(lDrawPart, file, isDeepCopy),
                    LDrawQuad lDrawQuad => new LDrawQuad(lDrawQuad),
                    LDrawTriangle lDrawTriangle => new LDrawTriangle(lDrawTriangle),
                    _ => throw new ArgumentOutOfRangeException(nameof(primitive))
                };

                returnStep.addSubPrimitive(returnPrimitive, true);
            }

            return returnStep;
        }

        public LDrawPart CopyLDrawPart(LDrawPart part, LDrawFile file, bool isDeepCopy)
        {
            LDrawPart returnPart = new LDrawPart
            {
                ColorCode = part.ColorCode,
                PartName = part.PartName,
                TransformMatrix = part.TransformMatrix,
                useLOD1 = part.useLOD1
            };
            // A part with no model keeps only the header fields copied above.
            if (part.Model == null) return returnPart;

            // Generated-mesh and generated-string models are always duplicated, and saved
            // submodels only on a deep copy; the part name then follows the copy's new file name.
            // In every other case the copy shares the source's model.
            if ((part.ModelWithoutCacheReval.IsSavedAsSubModel && isDeepCopy) || part.ModelWithoutCacheReval.IsModelForGeneratedMesh || part.ModelWithoutCacheReval.IsModelForGeneratedString)
            {
                returnPart.Model = CopyLDrawModel(part.ModelWithoutCacheReval, file, isDeepCopy);
                returnPart.PartName = returnPart.Model.FileName;
            }
            else
            {
                returnPart.Model = part.ModelWithoutCacheReval;
            }

            return returnPart;
        }
    }
}
