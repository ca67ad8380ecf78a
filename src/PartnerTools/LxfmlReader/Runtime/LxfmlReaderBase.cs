/*
 * Turns a parsed LXFML XML tree into an LxfmlDoc. TryRead rejects versions below 5.6, then reads
 * these sections in order: the camera, the required Bricks section, the outline groups of the
 * first design configuration, the UserSelectionSets group system and the building instructions.
 * Bricks must come first, because every later section resolves brick references against
 * lxfml.Bricks, either by uuid with a linear search or, for outline groups, by integer refID
 * through _brickByRefId. The three refID maps are instance state that PopulateBrick fills and that
 * is cleared at the start of each TryRead. An exception inside any section stops the read and
 * makes TryRead return false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime
{
    /// <summary>
    /// Subclasses can override the protected virtual section readers, while the private parse
    /// helpers and the refID maps stay in this base.
    /// </summary>
    internal abstract class LxfmlReaderBase : ILxfmlReader
    {
        /// <summary>
        /// Maps a brick's integer refID attribute to the brick built for it; ParseGroup falls back
        /// to this map when a brickRef is not a Guid.
        /// </summary>
        private Dictionary<int, LxfmlBrick> _brickByRefId = new();
        /// <summary>
        /// Filled by PopulateBrick with the part created for each integer part refID.
        /// </summary>
        private Dictionary<int, LxfmlPart> _partByRefId = new();
        /// <summary>
        /// Filled by PopulateBrick with the LxfmlBone created for each integer bone refID.
        /// </summary>
        private Dictionary<int, LxfmlBone> _partByBoneRefId = new();
        
        bool ILxfmlReader.TryRead(int majorVersion, int minorVersion, int patchVersion, in XmlNode lxfmlRootNode, out LxfmlDoc lxfml, bool verbose)
        {
            // Versions up to 5.5 are rejected: 4.9 and 5.5 fail, while 5.6, 5.10 and 6.0 pass;
            // patchVersion only appears in the log message.
            if (majorVersion < 5 || majorVersion == 5 && minorVersion < 6)
            {
                if (verbose)
                    Debug.LogError($"LXFML version {majorVersion}.{minorVersion}.{patchVersion} is not supported!");
                // lxfml is null only on this early return; every later failure hands back the
                // partly filled document along with false.
                lxfml = null;
                return false;
            }

            // The refID maps belong to one read; the readers are shared, so the next file starts
            // from empty maps.
            _brickByRefId.Clear();
            _partByRefId.Clear();
            _partByBoneRefId.Clear();

            lxfml = new LxfmlDoc();
            // A missing name attribute gives an empty name rather than null.
            lxfml.Name = lxfmlRootNode.Attributes["name"]?.Value ?? string.Empty;

            try
            {
                // The camera is optional, and only the first Cameras/Camera node is read, since
                // SelectSingleNode returns the first match.
                if (TrySelectNode(in lxfmlRootNode, "Cameras/Camera", out XmlNode cameraNode))
                    ReadCamera(in cameraNode, ref lxfml, verbose);
            }
            catch (Exception e)
            {
                if (verbose)
                    Debug.LogException(e);
                return false;
            }

            try
            {
                // Bricks is required: throwOnMissing makes a missing node throw here, and the
                // catch turns that into a false result.
                TrySelectNode(in lxfmlRootNode, "Bricks", out XmlNode bricksNode, true);
                ReadBricks(in bricksNode, ref lxfml, verbose);
            }
            catch (Exception e)
            {
                if (verbose)
                    Debug.LogException(e);
                return false;
            }
            
            try
            {
                if (TrySelectNode(in lxfmlRootNode, "Configurations", out XmlNode configFile))
                {
                    // Only the first Configuration whose type attribute is design is used; without
                    // one, ModelOutlinerRootGroups is left as the document was constructed.
                    XmlNode configurationDesign = configFile
                        .SelectNodes("Configuration")
                        .Cast<XmlNode>()
                        .FirstOrDefault(n => n.Attributes["type"]?.Value == "design");

                    if (configurationDesign != null)
                    {
                        ReadModelOutlinerGroups(in configurationDesign, ref lxfml, verbose);
                    }
                }
            }
            catch (Exception e)
            {
                if (verbose)
                    Debug.LogException(e);
                return false;
            }

            try
            {
                if (TrySelectNode(in lxfmlRootNode, "GroupSystems", out XmlNode groupSystemsNode))
                {
                    // userSelectionNode is null when no system is named UserSelectionSets, and the
                    // callee then returns without setting GroupSystems.
                    XmlNode userSelectionNode = groupSystemsNode
                        .SelectNodes("BrickGroupSystem")
                        .Cast<XmlNode>()
                        .FirstOrDefault(n => n.Attributes["name"]?.Value == "UserSelectionSets");


                    ReadSelectionSetGroupsFromBrickGroupSystem(in userSelectionNode, ref lxfml, verbose);
                }
            }
            catch (Exception e)
            {
                if (verbose)
                    Debug.LogException(e);
                return false;
            }

            try
            {
                if (TrySelectNode(in lxfmlRootNode, "BuildingInstructions", out XmlNode buildingInstructionNode))
                {
                    foreach (var buildingInstruction in buildingInstructionNode
                        .SelectNodes("BuildingInstruction")
                        .Cast<XmlNode>())
                    {
                        var newBuilding = new LxfmlBuildingInstruction();
                        // The instruction is added before its steps are parsed, so a throw during
                        // step parsing still leaves it in the partly filled document.
                        lxfml.BuildingInstructions.Add(newBuilding);
                        
                        // Only the first Steps child is read; it is null when there is none, which
                        // the callee treats as having no steps.
                        var stepsNode = buildingInstruction
                            .SelectNodes("Steps")
                            .Cast<XmlNode>()
                            .FirstOrDefault();
                        ReadStepsFromBuildingInstruction(stepsNode, ref lxfml, ref newBuilding, verbose);
                    }
                }
            }
            catch (Exception e)
            {
                if (verbose)
                    Debug.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the XPath relative to node and returns false on a null node or no match, unless
        /// throwOnMissing is set; the exception message then names the parent, or NULL.
        /// </summary>
        protected bool TrySelectNode(in XmlNode node, in string path, out XmlNode childNode, bool throwOnMissing = false)
        {
            childNode = node?.SelectSingleNode(path);
            if (childNode != null)
                return true;

            if (throwOnMissing)
                throw new Exception($"Missing node at path {path} under parent {node?.Name ?? "NULL"}");
            return false;
        }
        
        protected virtual void ReadCamera(in XmlNode cameraNode, ref LxfmlDoc lxfml, bool verbose)
        {
            if (cameraNode == null)
                throw new ArgumentException(nameof(cameraNode));

            // If ParseUtils cannot turn the transformation into an array, the camera is only
            // logged and skipped, leaving lxfml.Cameras untouched; a missing fieldOfView or
            // distance attribute throws instead.
            if (!TryReadTransformation(cameraNode.Attributes["transformation"]?.Value, out float[] cameraTransformation, out var cameraPosition, out var cameraRotation))
            {
                if (verbose)
                    Debug.LogError("Failed to read the camera transformation!");
                return;
            }
            
            // Numbers are parsed with the invariant culture, so a decimal point reads the same
            // whatever the system locale.
            LxfmlCamera camera = new LxfmlCamera()
            {
                Fov = float.Parse(cameraNode.Attributes["fieldOfView"].Value, CultureInfo.InvariantCulture),
                Distance = float.Parse(cameraNode.Attributes["distance"].Value, CultureInfo.InvariantCulture),
                Transformation = cameraTransformation,
                Position = cameraPosition,
                Rotation = cameraRotation
            };
            // Replaces the Cameras list with one that holds just this camera.
            lxfml.Cameras = new List<LxfmlCamera>() { camera };
        }

        protected virtual void ReadBricks(in XmlNode bricksNode, ref LxfmlDoc lxfml, bool verbose)
        {
            // A file whose Bricks node has no Brick children adds no bricks, and it then fails
            // once a section that resolves brick references is reached.
            var brickNodes = bricksNode?.SelectNodes("Brick");
            if (brickNodes == null)
                throw new Exception($"Missing Brick xml node under {bricksNode?.Name ?? "NULL"}");
            
            foreach (XmlNode brickNode in brickNodes)
            {
                var brick = PopulateBrick(brickNode, verbose);
                lxfml.Bricks.Add(brick);
            }
        }
        
        /// <summary>
        /// The refID maps are cleared at the start of each read, so a refID repeated within one
        /// file makes Dictionary.Add throw.
        /// </summary>
        protected virtual LxfmlBrick PopulateBrick(XmlNode brickNode, bool verbose)
        {
            LxfmlBrick brick = new LxfmlBrick();
            
            // A brick without a numeric refID is still built, but the refID fallback in ParseGroup
            // cannot find it.
            if (int.TryParse(brickNode.Attributes["refID"]?.Value, out var refID))
                _brickByRefId.Add(refID, brick);
            
            brick.DesignIdFull = brickNode.Attributes["designID"].Value;
            brick.ItemNos = brickNode.Attributes["itemNos"]?.Value;
            brick.DecorationBriefId = brickNode.Attributes["decorationBriefId"]?.Value;
            // DesignId keeps the text before the first semicolon: designID 1234;5 gives 1234,
            // while DesignIdFull keeps 1234;5. A missing designID attribute throws.
            brick.DesignId = brickNode.Attributes["designID"].Value.Split(';')[0];
            
            // A missing or malformed uuid gets a fresh random Guid, so no uuid-based brickRef
            // elsewhere in the file can match that brick.
            if (Guid.TryParse(brickNode.Attributes["uuid"]?.Value, out var uuid))
                brick.Uuid = uuid;
            else
                brick.Uuid = Guid.NewGuid();

            List<LxfmlPart> parts = new List<LxfmlPart>();
            for (var j = 0; j < brickNode.SelectNodes("Part").Count; j++)
            {
                XmlNode partNode = brickNode.SelectNodes("Part")[j];

                LxfmlPart part = new LxfmlPart();
                
                if (int.TryParse(partNode.Attributes["refID"]?.Value, out var partRefID))
                    _partByRefId.Add(partRefID, part);
                
                parts.Add(part);
                
                // Uses the same split as the brick, keeping only the text before the first
                // semicolon.
                part.PartDesignId = partNode.Attributes["designID"].Value.Split(';')[0];
                
                if (Guid.TryParse(partNode.Attributes["uuid"]?.Value, out var partUuid))
                    part.Uuid = partUuid;
                else
                    part.Uuid = Guid.NewGuid();
                
                // Enum parsing ignores case, so sticker and Sticker both match. An unknown name
                // becomes PartType.None with a warning, and a missing attribute leaves PartType as
                // the model sets it.
                if (partNode.Attributes["partType"] != null)
                {
                    var partType = partNode.Attributes["partType"].Value;
                    if (Enum.TryParse(partType, true, out PartType type))
                    {
                        part.PartType = type;
                    }
                    else
                    {
                        var partRef = part.Uuid.ToString() ?? partRefID.ToString();
                        part.PartType = PartType.None;
                        if (verbose)
                            Debug.LogWarning($"Part {partRef ?? "unknown identifier"} with brick parent designId {part.PartDesignId} failed to parse type {partType}, defaulting to None");
                    }
                }

                // Stickers won't have the materials value, we can skip it for those
                if (part.PartType == PartType.Sticker)
                {
                    part.Materials = new List<LxfmlMaterial>();
                }
                else
                {
                    // Every other part type, None included, takes its materials from the materials
                    // attribute, which may be absent.
                    part.Materials = ParseUtils.StringOfMaterialToMaterialArray(partNode.Attributes["materials"]?.Value);
                }

                var decorationNode = partNode.Attributes["decoration"];
                if (decorationNode != null)
                {
                    // Without a decoration attribute, Decorations stays as the model sets it.
                    part.Decorations = ParseUtils.StringOfDecorationToDecorationArray(decorationNode.Value);
                }

                XmlNodeList boneNodes = partNode.SelectNodes("Bone");
                part.Bones = new List<LxfmlBone>();
                for (var bi = 0; bi < boneNodes.Count; bi++)
                {
                    XmlNode boneNode = boneNodes[bi];

                    LxfmlBone lxfmlBone = new LxfmlBone();
                    
                    if (int.TryParse(boneNode.Attributes["refID"]?.Value, out var boneRefID))
                        _partByBoneRefId.Add(boneRefID, lxfmlBone);
                    
                    if (Guid.TryParse(boneNode.Attributes["uuid"]?.Value, out var boneUuid))
                        lxfmlBone.Uuid = boneUuid;
                    else
                        lxfmlBone.Uuid = Guid.NewGuid();

                    // A bone whose transformation fails to parse is still added, with Position and
                    // Rotation left unset.
                    if (TryReadTransformation(boneNode.Attributes["transformation"]?.Value, out float[] boneTransformationArray, out var position, out var rotation))
                    {
                        lxfmlBone.Rotation = rotation;
                        lxfmlBone.Position = position;
                    }
                    else if (verbose)
                        Debug.LogError($"Failed to read the bone transformation at index {bi} for Part with designId {part.PartDesignId}!");
                    
                    part.Bones.Add(lxfmlBone);
                }
                
                part.StickerSheetId = partNode.Attributes["stickerSheetId"]?.Value;
                part.VariantId = partNode.Attributes["variantID"]?.Value;
                
                XmlNodeList stickerNodes = partNode.SelectNodes("Sticker");
                part.Stickers = new List<LxfmlSticker>();
                for (var si = 0; si < stickerNodes.Count; si++)
                {
                    XmlNode stickerNode = stickerNodes[si];
                    // Sticker attributes are kept as raw strings; StuckToPartRef is not resolved
                    // against the part map here.
                    LxfmlSticker sticker = new LxfmlSticker()
                    {
                        StuckToPartRef = stickerNode.Attributes["stuckToPartRef"]?.Value,
                        Anchor = stickerNode.Attributes["anchor"]?.Value
                    };
                    part.Stickers.Add(sticker);
                }
            }

            brick.Parts = parts;
            return brick;
        }

        protected virtual void ReadModelOutlinerGroups(in XmlNode modelOutlinerGroupsNode, ref LxfmlDoc lxfml, bool verbose)
        {
            // Outline groups resolve brickRefs against lxfml.Bricks, so bricks must be read first,
            // and an empty brick list also throws.
            if (lxfml.Bricks == null || lxfml.Bricks.Count == 0)
                throw new Exception("Bricks needs to be read before groups");

            // Each top-level Build becomes one root group; ParseGroup handles the Builds nested
            // inside it.
            var groupNodes = modelOutlinerGroupsNode?.SelectNodes("Build");
            var parsedGroups = new List<LxfmlModelOutlineGroup>(groupNodes.Count);
            foreach (XmlNode groupNode in groupNodes)
            {
                parsedGroups.Add(ParseGroup(lxfml, groupNode, verbose));
            }

            // Replaces any earlier root groups.
            lxfml.ModelOutlinerRootGroups = parsedGroups;
        }
        
        protected virtual void ReadSelectionSetGroupsFromBrickGroupSystem(in XmlNode brickGroupSystemNode, ref LxfmlDoc lxfml, bool verbose)
        {
            if (lxfml.Bricks == null || lxfml.Bricks.Count == 0)
                throw new Exception("Bricks needs to be read before groups");
            
            var groupNodes = brickGroupSystemNode?.SelectNodes("Group");

            // A missing group system node, or one with no Group children, returns without touching
            // GroupSystems.
            if (groupNodes == null || groupNodes.Count == 0)
            {
                return;
            }

            var parsedGroups = new List<LxfmlGroup>(groupNodes.Count);
            foreach (XmlNode groupNode in groupNodes)
            {
                Guid groupUuid;
                // Each selection set needs a parseable uuid; a group without one fails the whole
                // read through TryRead's catch.
                if (Guid.TryParse(groupNode.Attributes["uuid"]?.Value, out var parsedUuidValue))
                {
                    groupUuid = parsedUuidValue;
                }
                else
                {
                    throw new Exception("No uuid found on selection set group");
                }
                
                LxfmlGroup lxfmlGroup = new LxfmlGroup()
                {
                    Name = groupNode.Attributes["name"]?.Value,
                    Uuid = groupUuid,
                };

                var brickNodes = groupNode.SelectNodes("Brick");
                foreach (XmlNode brickNode in brickNodes)
                {
                    // Try to parse the uuid brick ref first
                    if (Guid.TryParse(brickNode.Attributes["brickRef"]?.Value, out var uuid))
                    {
                        // Uses a linear search by uuid, with no integer refID fallback. An
                        // unmatched or unparseable brickRef is skipped and logged only when
                        // verbose, so a group can hold fewer bricks than it has Brick nodes.
                        var brick = lxfml.Bricks.FirstOrDefault(b => b.Uuid == uuid);
                        if (brick != null)
                            lxfmlGroup.Bricks.Add(brick);
                        else if (verbose)
                            Debug.LogError($"Failed to find brick with UUID {uuid} in selection group {lxfmlGroup.Name}");
                    }
                    else if (verbose)
                        Debug.LogError($"Failed to parse brickRef {brickNode.Attributes["brickRef"]?.Value} as guid in selection group {lxfmlGroup.Name}");
                }
                
                parsedGroups.Add(lxfmlGroup);
            }
            
            // GroupSystems is replaced by a list holding only this system, named from the node's
            // name attribute.
            lxfml.GroupSystems = new List<LxfmlBrickGroupSystem>() {
                new LxfmlBrickGroupSystem()
                {
                    Name = brickGroupSystemNode.Attributes["name"]?.Value,
                    Groups = parsedGroups
                }
            };
        }
        
        protected virtual void ReadStepsFromBuildingInstruction(in XmlNode stepsNode, ref LxfmlDoc lxfml, ref LxfmlBuildingInstruction lxfmlBuildingInstruction, bool verbose)
        {
            if (lxfml.Bricks == null || lxfml.Bricks.Count == 0)
                throw new Exception("Bricks needs to be read before building instruction");

            // A null stepsNode, or one without Step children, leaves the instruction's steps
            // empty.
            var stepNodes = stepsNode?.SelectNodes("Step");

            if (stepNodes == null || stepNodes.Count == 0)
            {
                return;
            }

            foreach (XmlNode step in stepNodes)
            {
                lxfmlBuildingInstruction.Steps.Steps.Add(ParseStep(lxfml, step, verbose));
            }
        }

        /// <summary>
        /// A step needs a parseable uuid, or the throw aborts the read. Its In and SubBuild
        /// children are parsed in document order, and ParseSubBuild calls back into this method, so
        /// steps nest to any depth.
        /// </summary>
        private LxfmlStep ParseStep(LxfmlDoc lxfml, XmlNode stepNode, bool verbose)
        {
            var newStep= new LxfmlStep();
            
            if (Guid.TryParse(stepNode.Attributes["uuid"]?.Value, out var parsedUuidValue))
            {
                newStep.Uuid = parsedUuidValue;
            }
            else
            {
                throw new Exception("No uuid found on selection set group");
            }
            
            var inNodes = stepNode.SelectNodes("In");
            foreach (XmlNode inNode in inNodes)
            {
                newStep.Ins.Add(ParseIn(lxfml, inNode, verbose));
            }
            
            var subBuildNodes = stepNode.SelectNodes("SubBuild");
            foreach (XmlNode subBuildNode in subBuildNodes)
            {
                newStep.SubBuilds.Add(ParseSubBuild(lxfml, subBuildNode, verbose));
            }

            return newStep;
        }
        
        private LxfmlIn ParseIn(LxfmlDoc lxfml, XmlNode inNode, bool verbose)
        {
            LxfmlIn newInNode = new LxfmlIn();

            // Try to parse the uuid brick ref first
            if (Guid.TryParse(inNode.Attributes["brickRef"]?.Value, out var uuid))
            {
                // BrickRef becomes the first brick with that uuid, or null when none matches; an
                // unparseable brickRef leaves BrickRef unset and is only logged.
                var brick = lxfml.Bricks.FirstOrDefault(b => b.Uuid == uuid);
                newInNode.BrickRef = brick;
            }
            else if (verbose)
                Debug.LogError($"Failed to parse brickRef {inNode.Attributes["brickRef"]?.Value} as guid in In element");
                    
            return newInNode;
        }
        
        /// <summary>
        /// Each SubBuild holds its own Step list, parsed with ParseStep, and those steps may
        /// contain further SubBuilds.
        /// </summary>
        private LxfmlSubBuild ParseSubBuild(LxfmlDoc lxfml, XmlNode subBuildNode, bool verbose)
        {
            LxfmlSubBuild subBuild = new LxfmlSubBuild();
            
            var stepNodes = subBuildNode.SelectNodes("Step");
            foreach (XmlNode stepNode in stepNodes)
            {
                subBuild.Steps.Add(ParseStep(lxfml, stepNode, verbose));
            }
            return subBuild;
        }

        /// <summary>
        /// Builds one outline group and recurses into its Build children, so the result mirrors the
        /// XML nesting.
        /// </summary>
        private LxfmlModelOutlineGroup ParseGroup(LxfmlDoc lxfml, XmlNode groupNode, bool verbose)
        {
            var brickNodes = groupNode.SelectNodes("Brick");
            var buildNodes = groupNode.SelectNodes("Build");

            var lxfmlGroup = new LxfmlModelOutlineGroup()
            {
                Name = groupNode.Attributes["name"]?.Value
            };

            // Each Brick child is tried first as a Guid and then as an integer refID. For example,
            // brickRef 12 is not a Guid, so it parses to 12 and finds the brick whose refID was 12
            // in this read; anything else is skipped and logged when verbose.
            foreach (XmlNode brickNode in brickNodes)
            {
                // Try to parse the uuid brick ref first
                if (Guid.TryParse(brickNode.Attributes["brickRef"]?.Value, out var uuid))
                {
                    // The result of the uuid search is added directly.
                    var brick = lxfml.Bricks.FirstOrDefault(b => b.Uuid == uuid);
                    lxfmlGroup.Bricks.Add(brick);
                }
                // Fall back to a refID integer
                else if (int.TryParse(brickNode.Attributes["brickRef"]?.Value, out int brickRefIdInt) && _brickByRefId.TryGetValue(brickRefIdInt, out var foundBrick))
                        lxfmlGroup.Bricks.Add(foundBrick);
                else if (verbose)
                    Debug.LogError($"Failed to parse brickRef {brickNode.Attributes["brickRef"]?.Value} as guid in group {lxfmlGroup.Name}");
            }

            var parsedBuildNodes = new List<LxfmlModelOutlineGroup>();
            foreach (XmlNode buildNode in buildNodes)
            {
                parsedBuildNodes.Add(ParseGroup(lxfml, buildNode, verbose));
            }
            // Children is always a list, empty when there are no nested Build nodes.
            lxfmlGroup.Children = parsedBuildNodes;
            return lxfmlGroup;
        }

        private bool TryReadTransformation(string transformation, out float[] transformationArray, out Vector3 position, out Quaternion rotation)
        {
            // ParseUtils supplies the values; a null result counts as failure, and zero position
            // and identity rotation are returned.
            transformationArray = ParseUtils.StringToFloatArray(transformation);
            if (transformationArray == null)
            {
                position = Vector3.zero;
                rotation = Quaternion.identity;
                return false;
            }

            // Values are taken three per column: column 0 from indices 0-2, column 1 from 3-5,
            // column 2 from 6-8 and column 3 from 9-11. At least 12 values are needed, since fewer
            // throw an index exception, and the fourth row stays zero.
            Matrix4x4 matrix = new Matrix4x4();
            for (int i = 0; i < 4; i++)
            {
                matrix.SetColumn(i, new Vector4(transformationArray[i * 3], transformationArray[i * 3 + 1],
                                                transformationArray[i * 3 + 2], 0));
            }

            // Column 3 holds the translation, and the implicit Vector4 to Vector3 conversion drops
            // w.
            position = matrix.GetColumn(3);
            rotation = MathUtils.MatrixToQuaternion(matrix);
            return true;
        }
    }
}
