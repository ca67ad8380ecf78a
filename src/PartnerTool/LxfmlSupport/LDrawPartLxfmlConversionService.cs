/*
 * Converts parts in both directions between LXFML bricks and LDraw parts, including positions,
 * rotations, colors, materials and decorations. LXFML to LDraw goes through LxfmlBrickToLDraw,
 * which converts each LxfmlPart and returns either the single result or a runtime assembly model.
 * That model is registered in the caller's submodel dictionary. LDraw to LXFML goes through
 * LDrawPartToLxfmlBrick, which builds one LxfmlPart per part, or one per sub-part for assemblies.
 * The PartnerToolOverhaul flag picks how ids and transforms are found. When the flag is off they
 * come from the community mapping service; when it is on, ids are rewritten between plain and
 * VX-style names and no extra mapping matrix is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;
using Script;
using Script.Supports;
using Studio.Application.Configuration;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PartnerTool.LxfmlSupport
{
    public class LDrawPartLxfmlConversionService : ILDrawPartLxfmlConversionService
    {
        
        // Common scale factor between LDraw units and studio units.
        private const float LDrawScale = 25;
        
        /// <summary>
        /// Looked up for ids, mapping matrices, decorations and material lists; several of these
        /// calls are made only while PartnerToolOverhaul is off.
        /// </summary>
        private readonly ICommunityLDrawMappingService _ldrawMappingService;
        private readonly IColorLibrary _colorLibrary;
        private readonly IFeatureFlags _featureFlags;
        /// <summary>
        /// Supplies Guids already recorded for an LDraw part's UID in a file, so repeated exports
        /// can reuse them instead of minting new ones.
        /// </summary>
        private readonly ILxfmlMappingService              _lxfmlMappingService;
        private readonly IModelLibrary _modelLibrary;

        public LDrawPartLxfmlConversionService(
            ICommunityLDrawMappingService ldrawMappingService,
            IColorLibrary colorLibrary,
            IFeatureFlags featureFlags,
            IModelLibrary modelLibrary,
            ILxfmlMappingService lxfmlMappingService
            )
        {
            _modelLibrary = modelLibrary;
            _ldrawMappingService = ldrawMappingService;
            _colorLibrary = colorLibrary;
            _featureFlags = featureFlags;
            _lxfmlMappingService = lxfmlMappingService;
        }

        /// <summary>
        /// Parts that fail to convert are dropped rather than failing the brick, so a multi-part
        /// brick can end up as a single part or as an assembly of the parts that did map.
        /// </summary>
        public LDrawPart LxfmlBrickToLDraw(LxfmlBrick lxfmlBrick, Dictionary<string, LDrawModel> workingSubmodelDictionary)
        {
            List<LDrawPart> ldrawParts = new List<LDrawPart>();
            foreach (LxfmlPart lxfmlPart in lxfmlBrick.Parts)
            {
                var convertedPart = LxfmlPartToLDraw(lxfmlPart);
                if (convertedPart != null)
                {
                    ldrawParts.Add(convertedPart);
                }
            }
            
            if (ldrawParts.Count == 0)
            {
                Debug.LogError("Could not convert " + lxfmlBrick.DesignId + ". Returning null.");
                return null;
            }

            // Only a count of exactly one reaches here, because the empty case has already
            // returned.
            if (ldrawParts.Count <= 1)
            {
                return ldrawParts[0];
            }
            
            // Two or more parts are wrapped in a runtime assembly model, which is added to
            // workingSubmodelDictionary as a side effect.
            return CreateAssemblyPart(ldrawParts, lxfmlBrick, workingSubmodelDictionary);
        }

        private LDrawPart LxfmlPartToLDraw(LxfmlPart lxfmlPart)
        {
            string decorationKey = null;
            // Builds the same comma-separated "imageId:surfaceName" key that LDrawPartToLxfmlPart
            // parses, so decorated variants can map to different LDraw ids.
            if (lxfmlPart.Decorations?.Count > 0)
            {
                decorationKey = string.Join(
                    ',',
                    lxfmlPart.Decorations.Select(
                        x => $"{x.imageId}:{x.surfaceName}"));
            }

            // For example, PartDesignId "3001" becomes "VX0003001.dat"; with the flag off this
            // value is replaced by the mapping service lookup, which may return null.
            string ldrawId = LxfmlIdToVXStyle(lxfmlPart.PartDesignId);
            
            if (!_featureFlags.GetFlag(OptionalFeature.PartnerToolOverhaul))
            {
                ldrawId = _ldrawMappingService.LxfmlToLDrawId(
                    lxfmlPart.PartDesignId,
                    decorationKey);
            }
            
            if (ldrawId == null)
            {
                return null;
            }
            
            // LxfmlPart can have more than one material, but LDrawPart only supports one color code.
            int lxfmlMaterialColor = ResolveLxfmlMaterialColorId(ldrawId, lxfmlPart.Materials);
            
            int ldrawColorCode = _colorLibrary.GetLDrawColorCodeFromLDDId(lxfmlMaterialColor);
            // A missing color mapping is only logged; the part is still created with color code
            // -1.
            if (ldrawColorCode == -1)
            {
                Debug.Log("No mapping Info. for material ID: " + lxfmlMaterialColor);
            }

            (Vector3 position, Matrix4x4 transform) = LxfmlPartToLDrawMatrix(lxfmlPart, ldrawId, ldrawColorCode);
            // Mirrors the z axis: the z translation is negated, and so are the rotation terms that
            // couple z with x or y (m02, m12, m20, m21), while the diagonal stays unchanged.
            Matrix4x4 toLDrawCoordinateSystem = new Matrix4x4
            {
                m03 = position.x,
                m13 = position.y,
                m23 = -position.z,
                m00 = transform.m00,
                m01 = transform.m01,
                m02 = -transform.m02,
                m10 = transform.m10,
                m11 = transform.m11,
                m12 = -transform.m12,
                m20 = -transform.m20,
                m21 = -transform.m21,
                m22 = transform.m22,
                m30 = 0,
                m31 = 0,
                m32 = 0,
                m33 = 1
            };

            var result = new LDrawPart(ldrawId)
            {
                TransformMatrix = toLDrawCoordinateSystem,
                ColorCode = ldrawColorCode
            };

            return result;
        }

        // Converts an LDrawPart in file to an LxfmlBrick.
        public LxfmlBrick LDrawPartToLxfmlBrick(LDrawFile file, LDrawPart lDrawPart, Matrix4x4 worldOffset = default(Matrix4x4))
        {
            // Flexible bricks are rejected before any lookup, so callers must handle a null brick.
            if (lDrawPart.Model.IsFlexibleBrick)
            {
                Debug.LogWarning("flexible bricks unsupported at the moment");
                return null;
            }

            // OriginalFilename takes priority over PartName; runtime assemblies from
            // CreateAssemblyPart store the LXFML DesignId there, so their real id survives the
            // round trip.
            string ldrawId = lDrawPart.PartName;
            if (!string.IsNullOrEmpty(lDrawPart.Model.OriginalFilename))
            {
                ldrawId = lDrawPart.Model.OriginalFilename;
            }
            
            // If the top-level part cannot be mapped the whole brick is null, even for an assembly
            // whose sub-parts might have mapped.
            LxfmlPart lxfmlPart = LDrawPartToLxfmlPart(file, lDrawPart, worldOffset);

            if (lxfmlPart == null)
            {
                return null;
            }
            
            // Only VX-style ids are unwrapped, for example "VX0003001.dat" to "3001"; any other id
            // is kept verbatim.
            string lxfmlId = ldrawId.StartsWith("VX", StringComparison.OrdinalIgnoreCase) ? VXStyleToLxfmlId(ldrawId) : ldrawId;
            if (!_featureFlags.GetFlag(OptionalFeature.PartnerToolOverhaul))
            {
                lxfmlId = _ldrawMappingService.LDrawIdToLxfml(ldrawId, lDrawPart.ColorCode);
            }

            LxfmlBrick partLxfmlBrick = new LxfmlBrick
            {
                DesignId = lxfmlId,
                DesignIdFull = lxfmlId,
                Uuid = _lxfmlMappingService.GetBrickMapping(file, lDrawPart.UID) ?? Guid.NewGuid()
            };

            partLxfmlBrick.Parts = new List<LxfmlPart> { lxfmlPart };

            LxfmlBrick resultLxfmlBrick = partLxfmlBrick;
            // For assemblies the single top-level part is discarded and replaced with one part per
            // sub-part that converts.
            if ( lDrawPart.Model.IsAssembly )
            {
                resultLxfmlBrick.Parts.Clear();
                // default(Matrix4x4) is the all-zero matrix, so it marks "no offset supplied";
                // otherwise the offset is applied before the assembly's own transform.
                Matrix4x4 assemblyTransform = worldOffset == default(Matrix4x4) ? lDrawPart.TransformMatrix : worldOffset * lDrawPart.TransformMatrix; 
                foreach ( LDrawPart subPart in lDrawPart.Model.SubLDrawPartsList )
                {
                    // LDraw color 16 means "inherit the parent's color", so such sub-parts take
                    // the assembly's color code.
                    int subPartColorCode = (subPart.ColorCode == 16) ? lDrawPart.ColorCode : subPart.ColorCode ;
                    // assemblyTransform is passed as the world offset, and LDrawPartToLxfmlPart
                    // multiplies it by the sub-part's local transform to place it in world space.
                    LxfmlPart convertedSubPart = LDrawPartToLxfmlPart(file, subPart, assemblyTransform, subPartColorCode);
                    if ( convertedSubPart != null )
                    {
                        // Each sub-part gets a fresh Guid, replacing any Guid from GetPartMapping.
                        convertedSubPart.Uuid = Guid.NewGuid();
                        resultLxfmlBrick.Parts.Add(convertedSubPart);
                    }
                }
            }

            return resultLxfmlBrick;
        }
        // Converts an LDrawPart in file to an LxfmlPart (not an LxfmlBrick).
        private LxfmlPart LDrawPartToLxfmlPart(LDrawFile file, LDrawPart lDrawPart, Matrix4x4? worldOffset = default(Matrix4x4?), int? parentColorCode = default(int?))
        {
            string ldrawId = lDrawPart.PartName;
            if (!string.IsNullOrEmpty(lDrawPart.Model.OriginalFilename))
            {
                ldrawId = lDrawPart.Model.OriginalFilename;
            }
            
            // Color 16 resolves to parentColorCode when one is given, otherwise it stays 16.
            int partColorInt = lDrawPart.ColorCode == 16 ? ( parentColorCode ?? lDrawPart.ColorCode ) : lDrawPart.ColorCode;
            string lxfmlId = ldrawId.StartsWith("VX", StringComparison.OrdinalIgnoreCase) ? VXStyleToLxfmlId(ldrawId) : ldrawId;
            if (!_featureFlags.GetFlag(OptionalFeature.PartnerToolOverhaul))
            {
                lxfmlId = _ldrawMappingService.LDrawIdToLxfml(ldrawId, partColorInt);
            }
            
            if (lxfmlId == null)
            {
                return null;
            }
            
            var materials = BuildMaterialsList( partColorInt, ldrawId );

            List<LxfmlDecoration> decorations = null;
            LxfmlDecoration decoration = null;
            // The decoration lookup runs whatever the flag state; decorations stays null when no
            // valid entry is found.
            string decorationKey = _ldrawMappingService.GetLxfmlDecoration(ldrawId, partColorInt);
            if (!string.IsNullOrEmpty(decorationKey))
            {
                var decorationInformations = decorationKey.Split(',');
                foreach (string decorationInfo in decorationInformations)
                {
                    var parts = decorationInfo.Split(':');
                    // Entries without exactly one ':' are logged and skipped, so a malformed entry
                    // does not discard the valid ones.
                    if (parts.Length == 2)
                    {
                        decoration = new LxfmlDecoration
                        {
                            imageId = parts[0],
                            surfaceName = parts[1]
                        };
                        if (decorations == null)
                        {
                            decorations = new List<LxfmlDecoration>();
                        }
                        decorations.Add(decoration);
                    }
                    else
                    {
                        Debug.LogWarning($"Invalid decoration info format for LDraw ID {ldrawId}: {decorationKey}");
                    }
                }
            }

            // Identity is used while the flag is on, so GetLxfmlTransformFromLDrawTransform adds
            // no extra mapping.
            Matrix4x4 ldrawMapping = Matrix4x4.identity;
            if (!_featureFlags.GetFlag(OptionalFeature.PartnerToolOverhaul))
            {
                ldrawMapping = 
                    _ldrawMappingService.GetLDrawToLxfmlTransformation(
                        ldrawId,
                        partColorInt);
            }

            // A null offset counts as identity, leaving only the part's own transform.
            Matrix4x4 assemblyTransform = worldOffset == null ? Matrix4x4.identity : (Matrix4x4)worldOffset;
            assemblyTransform *= lDrawPart.TransformMatrix;
            
            // Position and rotation both come from the same converted matrix, which is computed
            // once for each property.
            LxfmlBone lxfmlBone = new LxfmlBone
            {
                Position = GetLxfmlTransformFromLDrawTransform(assemblyTransform, ldrawMapping).GetPosition(),
                Rotation = GetLxfmlTransformFromLDrawTransform(assemblyTransform, ldrawMapping).rotation,
                Uuid = Guid.NewGuid()
            };

            LxfmlPart partLxfmlPart = new LxfmlPart
            {
                PartDesignId = lxfmlId,
                Uuid = _lxfmlMappingService.GetPartMapping(file, lDrawPart.UID) ?? Guid.NewGuid(),
                Materials = materials,
                Decorations = decorations,
                Bones = new List<LxfmlBone> { lxfmlBone },
                PartType = PartType.Brick
            };

            return partLxfmlPart;
        }

        private (Vector3, Matrix4x4) LxfmlPartToLDrawMatrix(LxfmlPart lxfmlPart, string ldrawId, int ldrawColorCode)
        {
            // Only the first bone's transformation is used; First throws if the part has no bones.
            Matrix4x4 matrix4x4 = lxfmlPart.Bones.First().Transformation;
            matrix4x4.m33 = 1;
            Matrix4x4 ldrawMapping = matrix4x4;

            // With the flag on, ldrawMapping is just the part matrix, and
            // GetLDrawTransformFromLxfmlTransform ignores it in that case.
            if (!_featureFlags.GetFlag(OptionalFeature.PartnerToolOverhaul))
            {
                ldrawMapping = _ldrawMappingService.GetLDrawToLxfmlTransformation(ldrawId, ldrawColorCode);
            }

            Matrix4x4 transformation = GetLDrawTransformFromLxfmlTransform(matrix4x4, ldrawMapping);

            return (transformation.GetPosition(), transformation);
        }
        
        /// <summary>
        /// Inverse of GetLxfmlTransformFromLDrawTransform: the mapping is undone with its inverse
        /// before the axis and scale change.
        /// </summary>
        private Matrix4x4 GetLDrawTransformFromLxfmlTransform(Matrix4x4 transform, Matrix4x4 ldrawMapping)
        {
            if (!_featureFlags.GetFlag(OptionalFeature.PartnerToolOverhaul))
            {
                transform *= ldrawMapping.inverse;
            }

            Vector3 position = transform.GetPosition();
            // For example, an LXFML position of (0.4, 0.8, 2) becomes (10, -20, -50); the caller
            // then negates z again, giving an LDraw translation of (10, -20, 50).
            position = new Vector3(
                position.x * LDrawScale,
                position.y * -LDrawScale,
                position.z * -LDrawScale
            );

            Quaternion rotation = transform.rotation;
            rotation = Quaternion.Euler(
                rotation.eulerAngles.x,
                -rotation.eulerAngles.y,
                -rotation.eulerAngles.z
            );

            // Any scale in the source matrix is dropped, because the result is rebuilt with unit
            // scale.
            return Matrix4x4.TRS(position, rotation, Vector3.one);
        }

        private void RegisterRuntimeAssemblyModel(LxfmlBrick lxfmlBrick, Dictionary<string, LDrawModel> workingSubmodelDictionary)
        {
            string submodelKey = lxfmlBrick.DesignId;
            // Returns early when the DesignId is already a working submodel or a library model, so
            // the Add below never meets a duplicate key.
            if (workingSubmodelDictionary.ContainsKey(submodelKey) ||
                _modelLibrary.GetModelForFileName(submodelKey, false) != null)
            {
                return;
            }

            PartInfo partInfo = new PartInfo
            {
                IsAssembly = true,
                BLItemNo = string.Empty
            };

            // Registered with no steps; it only reserves the DesignId as a known submodel name.
            var runtimeModel = new LDrawModel
            {
                IsParsed = true,
                ModelName = lxfmlBrick.DesignId,
                Description = lxfmlBrick.DesignId,
                ldrawModelName = lxfmlBrick.DesignId,
                ModelNameWOExt = lxfmlBrick.DesignId,
                IsSubModel = true,
                PartInfo = partInfo,
                FileName = submodelKey
            };

            workingSubmodelDictionary.Add(submodelKey, runtimeModel);
        }

        private LDrawPart CreateAssemblyPart(List<LDrawPart> ldrawParts, LxfmlBrick lxfmlBrick,
                                             Dictionary<string, LDrawModel> workingSubmodelDictionary)
        {
            RegisterRuntimeAssemblyModel(lxfmlBrick, workingSubmodelDictionary);
            
            PartInfo partInfo = new PartInfo
            {
                IsAssembly = true,
                BLItemNo = string.Empty
            };
            
            // A second model, keyed by a new Guid, carries the actual parts. OriginalFilename
            // holds the DesignId so LDrawPartToLxfmlBrick can read it back.
            LDrawModel runtimeModel = new LDrawModel
            {
                IsParsed = true,
                ModelName = lxfmlBrick.DesignId,
                ldrawModelName = lxfmlBrick.DesignId,
                Description = lxfmlBrick.DesignId,
                OriginalFilename = lxfmlBrick.DesignId,
                ModelNameWOExt = lxfmlBrick.DesignId,
                IsSubModel = true,
                PartInfo = partInfo,
                FileName = Guid.NewGuid().ToString()
            };
            
            workingSubmodelDictionary.Add(runtimeModel.FileName, runtimeModel);
            
            // Every converted part goes into one step of the runtime model.
            LDrawStep runtimeAssemblyStep = new LDrawStep();
            foreach (LDrawPart convertedPart in ldrawParts)
            {
                runtimeAssemblyStep.addSubPrimitive(convertedPart, true);
            }
            
            runtimeModel.addStep(runtimeAssemblyStep);
            
            // The returned part points at the Guid-named model; its transform and color are left
            // at their defaults.
            LDrawPart parentPart = new LDrawPart
            {
                PartName = runtimeModel.FileName,
                Model = runtimeModel
            };

            return parentPart;
        }

        private Matrix4x4 GetLxfmlTransformFromLDrawTransform(Matrix4x4 transform, Matrix4x4 ldrawMapping)
        {
            // Applies the same z-axis mirroring as LxfmlPartToLDraw, negating the z-coupled
            // rotation terms.
            Matrix4x4 lxfmlMatrixConverted = new Matrix4x4(
                new Vector4(transform.m00, transform.m01, -transform.m02, 0),
                new Vector4(transform.m10, transform.m11, -transform.m12, 0),
                new Vector4(-transform.m20, -transform.m21, transform.m22, 0),
                new Vector4(0, 0, 0, 1)
            );

            Quaternion rotation = lxfmlMatrixConverted.rotation;
            rotation.x *= -1;
            
            // 0.04 is 1 / LDrawScale. For example, an LDraw translation of (10, -20, 50) becomes
            // (0.4, 0.8, 2.0): y changes sign and z does not, because of the two negations.
            Matrix4x4 lxfmlTransform = Matrix4x4.TRS(new Vector4(transform.m03 * 0.04f, transform.m13 * -0.04f, -transform.m23 * -0.04f, 1), 
                                                     rotation, 
                                                     new Vector3(1,1,1));
            // The mapping is applied last, which GetLDrawTransformFromLxfmlTransform undoes with
            // its inverse.
            return lxfmlTransform * ldrawMapping;
        }

        // LxfmlPart can have more than one material, but LDrawPart only supports one color code.
        private int ResolveLxfmlMaterialColorId(string ldrawId, List<LxfmlMaterial> materials)
        {
            // A mapped material list takes priority over the part's own materials: only the text
            // before the first ':' of its first ';' entry is parsed, so "21;23" resolves to 21.
            string serializedMaterialList = _ldrawMappingService.GetLxfmlMaterials(ldrawId);
            if (!string.IsNullOrEmpty(serializedMaterialList))
            {
                string materialEntry = serializedMaterialList.Split(';')[0];
                int materialSeparatorIndex = materialEntry.IndexOf(':');
                string materialColorId = materialSeparatorIndex >= 0
                    ? materialEntry.Substring(0, materialSeparatorIndex)
                    : materialEntry;

                if (!string.IsNullOrEmpty(materialColorId) && int.TryParse(materialColorId, out int resolvedColorId))
                {
                    return resolvedColorId;
                }
            }

            // The fallback is the first material of the part, then 0 when there are none.
            if (materials?.Count > 0)
            {
                return materials[0].ColorId;
            }

            return 0;
        }
        
        private List<LxfmlMaterial> BuildMaterialsList(int colorCode, string ldrawId)
        {
            // The LDD color of the LDraw code is the fallback for every entry that yields no
            // number.
            var ldrawColor = _colorLibrary.GetStudioColorForLDrawCode(colorCode);
            int lddColor = ldrawColor.LDDColorCode;
            
            // Get materials list
            string materialsStr = _ldrawMappingService.GetLxfmlMaterials(ldrawId, colorCode);
            if (string.IsNullOrEmpty(materialsStr))
            {
                return new List<LxfmlMaterial> {new LxfmlMaterial {ColorId = lddColor}};
            }

            var result = new List<LxfmlMaterial>();
            var materialStrings = materialsStr.Split(';');
            
            // Each ';' entry gives one material in order; empty or non-numeric color ids fall back
            // to lddColor instead of being dropped, so the material count matches the entry count.
            foreach (var materialStr in materialStrings)
            {
                // Only the color id before the first ':' is used
                int colonIndex = materialStr.IndexOf(':');
                string colorId = colonIndex >= 0 ? materialStr.Substring(0, colonIndex) : materialStr;
                
                if (string.IsNullOrEmpty(colorId))
                {
                    result.Add(new LxfmlMaterial {ColorId = lddColor});
                }
                else if (int.TryParse(colorId, out int mappedColorId))
                {
                    result.Add(new LxfmlMaterial {ColorId = mappedColorId});
                }
                else
                {
                    // Handle unknown color strings
                    result.Add(new LxfmlMaterial {ColorId = lddColor});
                }
            }
            
            return result.Count > 0 ? result : new List<LxfmlMaterial> {new LxfmlMaterial {ColorId = lddColor}}; 
        }

        private string LxfmlIdToVXStyle(string lxfmlId)
        {
            // Ids shorter than seven characters are zero-padded; longer ids are kept whole.
            return "VX" + lxfmlId.PadLeft(7, '0') + ".dat";
        }
        
        private string VXStyleToLxfmlId(string vx)
        {
            // Expects a two-character "VX" prefix and a four-character extension, then strips the
            // leading zeros, reversing LxfmlIdToVXStyle.
            return vx.Substring(2, vx.Length - 6).TrimStart('0');
        }
    }
}
