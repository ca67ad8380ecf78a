/*
 * Converts a parsed LDraw file into an LXFML XML document. ConvertLDrawToLXFML resets the
 * missing-parts record, then ParseLDrawFile builds an LxfmlDoc in a fixed order. Bag groups are
 * made from step descriptions first, then each leaf part is turned into a brick while walking
 * user-level sub-models, and last, selection-set groups and building-instruction steps are built
 * by looking bricks up in the brick-to-part map. Parts that fail conversion are recorded in
 * _missingParts, which GetMissingPartsInfoFromLastConversion exposes until the next conversion
 * clears it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using PartnerTools.LxfmlReader.Runtime;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTool.LxfmlSupport.SelectionSets;
using Studio.DataModel.Export;
using Studio.DataModel.Info;
using UnityEngine;
using Zenject;

namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// Built by the Zenject container; the selection-sets service is optional, so this converter
    /// works with or without it.
    /// </summary>
    [UsedImplicitly]
    public class LDrawConverter_V90 : SolsaRio.ILDrawConverter
    {
        public LXFMLVersion LXFMLVersion => LXFMLVersion.LXFML_V90;
        
        /// <summary>
        /// Shared across calls on the same instance: emptied at the start of each conversion and
        /// filled while parts are converted.
        /// </summary>
        private readonly MissingPartsCollection _missingParts = new MissingPartsCollection();
        private readonly ILDrawPartLxfmlConversionService _partConverterUtility;
        private readonly ICommunityLDrawMappingService _ldrawMappingService;
        private readonly ISelectionSetsService _selectionSetsService;

        public LDrawConverter_V90(ILDrawPartLxfmlConversionService partConverterUtility, ICommunityLDrawMappingService ldrawMappingService, [InjectOptional] ISelectionSetsService selectionSetsService)
        {
            _partConverterUtility = partConverterUtility;
            _ldrawMappingService = ldrawMappingService;
            // May be null when no selection-sets binding exists; ParseLDrawFile then emits no
            // group system.
            _selectionSetsService = selectionSetsService;
        }

        public XmlDocument? ConvertLDrawToLXFML(LDrawFile ldrawfile, string name)
        {
            // Clearing first means the missing-parts lists describe only this conversion.
            _missingParts.Clear();
            
            // On a write failure the error is logged and null is returned instead of a document,
            // so callers must handle null.
            if (!LxfmlWriter.TryWrite(ParseLDrawFile(ldrawfile), out var xmlResult, modelOutlineInConfigurations: true))
            {
                Debug.LogError("Failed to write LXFML");
                return null;
            }

            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlResult);
            return xmlDocument;
        }
        
        private LxfmlDoc ParseLDrawFile(LDrawFile ldrawFile)
        {
            var ldrawPartToLxfmlBrickMap = new Dictionary<LxfmlBrick, LDrawPart>();
            var modelOutlineGroupList = new List<LxfmlModelOutlineGroup>();

            var stepBagGroups = new Dictionary<LDrawStep, LxfmlGroup>();
            var bagGroupList = new List<LxfmlGroup>();
            LxfmlGroup bagGroup = null;
            
            // Bags must exist before parts are converted, because RecursivePartConversion adds
            // each brick to the bag found for its parent step.
            CreateBagGroupsForSteps(ldrawFile.ActiveModel, stepBagGroups, bagGroupList, ref bagGroup);
            
            ParseLDrawModel(ldrawFile, ldrawPartToLxfmlBrickMap, modelOutlineGroupList, stepBagGroups);

            // allGroups holds sub-models at every depth; only groups without a parent become
            // outline roots, and nested ones are reached through Children.
            var rootLevelModelOutlineGroupList = modelOutlineGroupList.Where(g => g.Parent == null).ToList();

            var groupSystemList = new List<LxfmlBrickGroupSystem>();
            if (_selectionSetsService != null)
            {
                groupSystemList.Add(ParseSelectionSetGroups(ldrawFile, ldrawPartToLxfmlBrickMap));
            }

            var buildingInstructionList = new List<LxfmlBuildingInstruction>();
            // ParseBuildingInstructions works on its own copy of the map, so the Keys read just
            // below still list every converted brick.
            buildingInstructionList.Add(ParseBuildingInstructions(ldrawFile, ldrawPartToLxfmlBrickMap));

            return new LxfmlDoc
            {
                Bricks = ldrawPartToLxfmlBrickMap.Keys.ToList(),
                ModelOutlinerRootGroups = rootLevelModelOutlineGroupList,
                GroupSystems = groupSystemList,
                Bags = bagGroupList,
                BuildingInstructions = buildingInstructionList,
            };
        }
        
        /// <summary>
        /// currentBag is passed by ref so the open bag carries on across steps and into and back
        /// out of sub-model recursion. For steps described "BAG 1", "", "BAG 2", the first two
        /// steps go to bag "BAG 1" and the third to "BAG 2"; steps before the first marker get no
        /// bag.
        /// </summary>
        private void CreateBagGroupsForSteps(LDrawModel model, 
            Dictionary<LDrawStep, LxfmlGroup> stepBagGroups, 
            List<LxfmlGroup> bagList,
            ref LxfmlGroup currentBag)
        {
            foreach (var step in model.Steps)
            {
                // A step already mapped is skipped along with its sub-parts, so a sub-model placed
                // twice keeps the bag from its first visit. Steps with no open bag are never
                // mapped and may be walked again.
                if (!stepBagGroups.ContainsKey(step))
                {
                    if (!string.IsNullOrEmpty(step.Desc))
                    {
                        // Only the exact prefixes "BAG#" and "BAG " start a bag; a description
                        // like "BAG1" does not.
                        if (step.Desc.StartsWith("BAG#") || step.Desc.StartsWith("BAG "))
                        {
                            currentBag = new LxfmlGroup()
                            {
                                Name = step.Desc,
                                Uuid = Guid.NewGuid(),
                            };
                            
                            bagList.Add(currentBag);
                        }
                    }

                    if (currentBag != null)
                    {
                        stepBagGroups.Add(step, currentBag);
                    }
                    
                    foreach (var subPart in step.SubParts)
                    {
                        if (subPart.Model?.IsUserLevelSubModel == true)
                        {
                            CreateBagGroupsForSteps(subPart.Model, stepBagGroups, bagList, ref currentBag);
                        }
                    }
                }
            }
        }

        private LxfmlBuildingInstruction ParseBuildingInstructions(LDrawFile ldrawFile, Dictionary<LxfmlBrick, LDrawPart> convertedBricks)
        {
            var buildInst = new LxfmlBuildingInstruction
            {
                Uuid = Guid.NewGuid(),
                Steps = new LxfmlSteps()
            };
            
            // The copy is needed because ParseSteps removes each brick it places; without it the
            // caller's map, and so the document's brick list, would be emptied.
            buildInst.Steps.Steps.AddRange(ParseSteps(ldrawFile.SubModels[0], new Dictionary<LxfmlBrick, LDrawPart>(convertedBricks)));
            return buildInst;
        }

        /// <summary>
        /// Yields one LxfmlStep per LDraw step, even when the step places no brick. Sub-model
        /// placements have no brick of their own and instead add a sub-build made from that model's
        /// steps, sharing the same map so removals carry across nesting levels.
        /// </summary>
        private List<LxfmlStep> ParseSteps(LDrawModel ldrawModel, Dictionary<LxfmlBrick, LDrawPart> convertedBricks)
        {
            var lxfmlStepList = new List<LxfmlStep>();

            foreach (var step in ldrawModel.Steps)
            {
                var lxfmlStep = new LxfmlStep
                {
                    Uuid = Guid.NewGuid(),
                };

                foreach (var part in step.SubPrimitives.OfType<LDrawPart>())
                {
                    // A part inside a sub-model used twice yields one brick per placement, so each
                    // placement takes the first matching brick not yet used and removes it; parts
                    // that failed conversion match none and add no Ins.
                    var bricks = convertedBricks.Where(x => x.Value == part).Select(x => x.Key).Take(1).ToList();
                    foreach (var usedBrick in bricks)
                    {
                        convertedBricks.Remove(usedBrick);
                    }
                    lxfmlStep.Ins.AddRange(bricks.Select(x=>new LxfmlIn()
                    {
                        BrickRef = x
                    }));

                    // Unlike the null-checked access elsewhere, this reads part.Model directly.
                    if (part.Model.IsUserLevelSubModel)
                    {
                        LxfmlSubBuild lxfmlSubBuild = new LxfmlSubBuild();
                        lxfmlSubBuild.Steps.AddRange(ParseSteps(part.Model, convertedBricks));
                        lxfmlStep.SubBuilds.Add(lxfmlSubBuild);
                    }
                }

                lxfmlStepList.Add(lxfmlStep);
            }

            return lxfmlStepList;
        }

        /// <summary>
        /// Unlike ParseSteps, this collects every brick mapped to a part, so a part inside a
        /// sub-model placed twice puts both bricks in the group. Each lookup scans the whole map.
        /// </summary>
        private LxfmlBrickGroupSystem ParseSelectionSetGroups(LDrawFile ldrawFile, Dictionary<LxfmlBrick, LDrawPart> convertedBricks)
        {
            var groupList = new List<LxfmlGroup>();

            var selectionSets = _selectionSetsService.GetSelectionSets(ldrawFile);

            foreach (var selectionSet in selectionSets)
            {
                var bricks = new List<LxfmlBrick>();
                
                foreach (var ldrawPart in selectionSet.Bricks)
                {
                    var brick = convertedBricks.Where(x => x.Value == ldrawPart).Select(x => x.Key).ToList();
                    bricks.AddRange(brick);
                }
                
                var lxfmlGroup = new LxfmlGroup()
                {
                    Name = selectionSet.Name,
                    Bricks = bricks
                };

                groupList.Add(lxfmlGroup);
            }
            
            return new LxfmlBrickGroupSystem()
            {
                Groups = groupList
            };
        }
        
        
        private void ParseLDrawModel(LDrawFile ldrawFile, Dictionary<LxfmlBrick, LDrawPart> allConvertedBricks, List<LxfmlModelOutlineGroup> allGroups, Dictionary<LDrawStep, LxfmlGroup> stepBagGroups)
        {
            // Shared across all top-level parts so a part object met again through a second
            // placement of the same sub-model is recognised anywhere in the file.
            var processedLeafParts = new HashSet<LDrawPart>();
            foreach (LDrawPart subLDrawPart in ldrawFile.ActiveModel.SubLDrawPartsList)
            {
                List<LxfmlModelOutlineGroup> groupList = new List<LxfmlModelOutlineGroup>();
                // Top-level parts start with the identity offset and no parent group.
                RecursivePartConversion(ldrawFile, subLDrawPart,  Matrix4x4.identity, null, stepBagGroups, ref allConvertedBricks, ref groupList, processedLeafParts);
                allGroups.AddRange(groupList);
            }
        }
        
        
        private void RecursivePartConversion(LDrawFile ldrawFile, LDrawPart part, Matrix4x4 ldrawWorldOffset, LxfmlModelOutlineGroup? parent, Dictionary<LDrawStep, LxfmlGroup> stepBagGroups, ref Dictionary<LxfmlBrick, LDrawPart> bricks, ref List<LxfmlModelOutlineGroup> groups, HashSet<LDrawPart> processedLeafParts)
        {
            // Sub-model placements become outline groups and contribute no brick themselves; only
            // leaf parts produce bricks.
            if (part.Model.IsUserLevelSubModel)
            {
                var group = new LxfmlModelOutlineGroup()
                {
                    Parent = parent,
                    Name = part.PartName,
                };
                groups.Add(group);
                parent?.Children.Add(group);

                // The parent offset is multiplied by this placement's transform, so a leaf two
                // sub-models deep is converted with both placements applied.
                Matrix4x4 combinedWorldOffset = ldrawWorldOffset * part.TransformMatrix;
                foreach (var childPart in part.Model.SubLDrawPartsList)
                {
                    RecursivePartConversion(ldrawFile, childPart, combinedWorldOffset, group, stepBagGroups, ref bricks, ref groups, processedLeafParts);
                }
            }
            else
            {
                // HashSet.Add returns false when this same part object was already converted,
                // meaning this is a later placement of a shared sub-model.
                bool repeatedPart = !processedLeafParts.Add(part);
                var brick = _partConverterUtility.LDrawPartToLxfmlBrick(ldrawFile, part, ldrawWorldOffset);
                
                if (brick == null)
                {
                    // Only MissingParts is ever written in this class; the other four lists are
                    // only cleared. A failed part adds no map entry, bag brick or group brick.
                    if (part?.Model?.PartInfo != null)
                    {
                        _missingParts.MissingParts.Add(part.Model.PartInfo);
                    }
                    return;
                }
                
                // The first placement keeps the Uuids the converter set; later placements of the
                // same part object get fresh ones on the brick and each of its parts.
                if (repeatedPart)
                {
                    brick.Uuid = Guid.NewGuid();
                    foreach (var lxfmlPart in brick.Parts)
                    {
                        lxfmlPart.Uuid = Guid.NewGuid();
                    }
                }

                // Parts whose step precedes the first bag marker have no entry here and belong to
                // no bag.
                if (stepBagGroups.TryGetValue(part.ParentStep, out var bagGroup))
                {
                    bagGroup.Bricks.Add(brick);
                }
                
                bricks.Add(brick, part);
                parent?.Bricks.Add(brick);
            }
        }

        /// <summary>
        /// Hands out the live lists rather than copies, so their contents change when the next
        /// conversion clears and refills them.
        /// </summary>
        public void GetMissingPartsInfoFromLastConversion(out List<PartInfo> nonExistingPartInfoList, out List<PartInfo> missingPartInfoList, out List<PartInfo> missingAssemblyInfoList, out List<PartInfo> missingDecorationsInfoList, out List<PartInfo> missingStickersInfoList)
        {
            nonExistingPartInfoList = _missingParts.NonExistingParts;
            missingPartInfoList = _missingParts.MissingParts;
            missingAssemblyInfoList = _missingParts.MissingAssemblies;
            missingDecorationsInfoList = _missingParts.MissingDecorations;
            missingStickersInfoList = _missingParts.MissingStickers;
        }
        
        
        private class MissingPartsCollection
        {
            public List<PartInfo> NonExistingParts { get; } = new List<PartInfo>();
            public List<PartInfo> MissingParts { get; } = new List<PartInfo>();
            public List<PartInfo> MissingAssemblies { get; } = new List<PartInfo>();
            public List<PartInfo> MissingDecorations { get; } = new List<PartInfo>();
            public List<PartInfo> MissingStickers { get; } = new List<PartInfo>();

            public void Clear()
            {
                NonExistingParts.Clear();
                MissingParts.Clear();
                MissingAssemblies.Clear();
                MissingDecorations.Clear();
                MissingStickers.Clear();
            }
        }
    }
}
