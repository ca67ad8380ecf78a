/*
 * Converts an LXFML document, read from a plain .lxfml file or from the LXFML entry inside a
 * zipped .lxf, into an LDrawFile whose active model is a new root model named "Imported". Bricks
 * are converted first and keyed by UUID. Each later stage looks parts up in that dictionary, so a
 * brick that failed to convert is silently skipped everywhere. Groups then come from the model
 * outliner, or else from the first building instruction's sub builds. Building-instruction steps
 * are then regrouped into LDraw steps, and user selection sets are attached last. The run shares
 * no state between calls except the injected services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Ionic.Zip;
using Newtonsoft.Json;
using PartnerTool.LxfmlSupport.SelectionSets;
using PartnerTools.LxfmlReader.Runtime;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using Studio.Application.Services;
using UnityEngine;
using Zenject;

namespace PartnerTool.LxfmlSupport
{
    public class LxfmlConverter : ILxfmlConverter
    {
        /// <summary>
        /// Exact, case-sensitive entry name of the LXFML document inside the .lxf zip.
        /// </summary>
        const string LxfmlFilenameInLxf = "IMAGE100.LXFML";
        /// <summary>
        /// Exact entry name of the JSON outliner inside the .lxf zip; when present, it replaces the
        /// document's outliner groups.
        /// </summary>
        const string ModelOutlinerFilenameInLxf = "modelOutliner.json";
    
        private readonly ILDrawPartLxfmlConversionService _partConverterUtility;
        private readonly IFileSystemService _fileSystemService;
        private readonly ILxfmlMappingService _lxfmlMappingService;
        
        /// <summary>
        /// Optional: when the container has no binding, this stays null and selection sets are not
        /// imported.
        /// </summary>
        private readonly ISelectionSetsService _selectionSetsService;
        
        public LxfmlConverter(ILDrawPartLxfmlConversionService partConverterUtility, IFileSystemService fileSystemService, ILxfmlMappingService lxfmlMappingService,
            [InjectOptional] ISelectionSetsService selectionSetsService)
        {
            _partConverterUtility = partConverterUtility;
            _fileSystemService = fileSystemService;
            _lxfmlMappingService = lxfmlMappingService;
            _selectionSetsService = selectionSetsService;
        }

        /// <summary>
        /// Stage order matters. Groups take bricks out of partsNotAdded before the leftovers go
        /// into the root step. Steps can only be regrouped once parts sit in their steps. Selection
        /// sets only reference parts already converted.
        /// </summary>
        public LDrawFile Convert(string path)
        {
            var lxfmlDoc = GetLxfmlDoc(path);

            var file = new LDrawFile();

            LDrawModel rootModel = new()
            {
                IsParsed = true,
                FileName = "Imported",
                IsSubModel = true
            };

            Dictionary<string, LDrawModel> workingSubmodelDictionary = new();
            Dictionary<Guid, LDrawPart> convertedBricks = PopulateBricks(file, lxfmlDoc, workingSubmodelDictionary);
            
            Dictionary<LDrawModel, LDrawPart> convertedModelToPartDic = new();
            // Starts holding every converted part; grouping removes the parts it claims, and
            // whatever remains ends up directly in the root model.
            List<LDrawPart> partsNotAdded = new(convertedBricks.Values);
            List<LDrawModel> subModels = new();
            
            PopulateSubModels(lxfmlDoc, rootModel, convertedBricks, subModels, partsNotAdded, convertedModelToPartDic);
            PopulateSteps(lxfmlDoc, convertedBricks, convertedModelToPartDic);
            PopulateSelectionSetGroups(lxfmlDoc, file, convertedBricks);

            // The root model is added before the group models so that it is the first submodel of
            // the file.
            file.AddSubModel(rootModel);
            foreach (var subModel in subModels)
            {
                file.AddSubModel(subModel);
            }
            
            // Adds the extra models produced during brick conversion, skipping any whose FileName
            // is already a key of the file's submodel dictionary.
            foreach (var submodelPair in workingSubmodelDictionary.Values)
            {
                if (!file.SubmodelDictionary.ContainsKey(submodelPair.FileName))
                {
                    file.AddSubModel(submodelPair);
                }
            }

            file.ActiveModel = rootModel;

            return file;
        }

        /// <summary>
        /// Builds the UUID-to-part dictionary and records each pair in the mapping service for this
        /// file. For a duplicate UUID, only the first brick is converted. A brick whose conversion
        /// returns null gets no entry and no mapping.
        /// </summary>
        Dictionary<Guid, LDrawPart> PopulateBricks(LDrawFile file, LxfmlDoc doc, Dictionary<string, LDrawModel> workingSubmodelDictionary)
        {
            Dictionary<Guid, LDrawPart> convertedBricks = new();
            foreach (var brick in doc.Bricks)
            {
                if (convertedBricks.ContainsKey(brick.Uuid))
                {
                    continue;
                }

                var convertedPart = _partConverterUtility.LxfmlBrickToLDraw(brick, workingSubmodelDictionary);
                if (convertedPart == null)
                {
                    continue;
                }
                
                _lxfmlMappingService.MapPartToBrick(file, convertedPart, brick);
                convertedBricks.Add(brick.Uuid, convertedPart);
            }

            return convertedBricks;
        }

        void PopulateSubModels(LxfmlDoc doc, LDrawModel rootModel, Dictionary<Guid, LDrawPart> convertedBricks,
            List<LDrawModel> subModels, List<LDrawPart> partsNotAdded, Dictionary<LDrawModel, LDrawPart> convertedModelToPartDic)
        {
            // Outliner groups take priority; building-instruction sub builds are used only when
            // the outliner yields no root groups.
            if (doc.ModelOutlinerRootGroups.Count > 0)
            {
                foreach (var group in doc.ModelOutlinerRootGroups)
                {
                    LDrawPart part = CreateGroup(group, subModels, convertedBricks, partsNotAdded, convertedModelToPartDic);
                    // A top-level outliner group is treated like an ungrouped part, so it lands in
                    // the root model's step below. Top-level sub-build groups from the other branch
                    // are added to the root the same way.
                    partsNotAdded.Add(part);
                }
            }
            else if (doc.BuildingInstructions.Count > 0)
            {
                // Only the first building instruction is used; any others are ignored here.
                var buildingInstruction = doc.BuildingInstructions.First();
                foreach (var instruction in buildingInstruction.Steps.Steps)
                {
                    foreach (var subBuild in instruction.SubBuilds)
                    {
                        // Each top-level sub build becomes a group part that is placed directly in
                        // the root model.
                        partsNotAdded.Add(CreateGroup(subBuild, subModels, convertedBricks, partsNotAdded, convertedModelToPartDic));
                    }
                }
            }

            // If every part was claimed by a group and there were no top-level groups, the root
            // model gets no step at all.
            if (partsNotAdded.Count != 0)
            {
                LDrawStep notGroupedStep = new();

                foreach (var part in partsNotAdded)
                {
                    notGroupedStep.addSubPrimitive(part, true);
                }

                rootModel.addStep(notGroupedStep);
            }
        }
        
        /// <summary>
        /// Walks the steps of the first building instruction only. Each step is regrouped by the
        /// per-step overload, which recurses into its sub builds.
        /// </summary>
        void PopulateSteps(LxfmlDoc doc, Dictionary<Guid, LDrawPart> convertedBricks, Dictionary<LDrawModel, LDrawPart> convertedModelToPartDic)
        {
            if (doc.BuildingInstructions.Count > 0)
            {
                var buildingInstruction = doc.BuildingInstructions.First();
                foreach (var step in buildingInstruction.Steps.Steps)
                {
                    PopulateSteps(step, convertedBricks, convertedModelToPartDic);
                }
            }
        }

        /// <summary>
        /// Finds the single group part that owns every converted brick of a sub build, nested sub
        /// builds included. A brick's owner is found by mapping its step's parent model back to its
        /// group part. Example: bricks A and B both sit in group model G, recorded for part P, so
        /// the result is P; if B sat in model H instead, the result is false. The result is also
        /// false for an unconverted brick, for an ungrouped brick, and for a sub build without any
        /// bricks.
        /// </summary>
        bool TryGetLDrawPartForSubBuild(out LDrawPart ldrawPart, LxfmlSubBuild lxfmlSubBuild, Dictionary<Guid, LDrawPart> convertedBricks, Dictionary<LDrawModel, LDrawPart> convertedModelToPartDic)
        {
            ldrawPart = null;
            foreach (var lxfmlStep in lxfmlSubBuild.Steps)
            {
                // if only some of the parts are here, we cannot create a step for this
                foreach (var lxfmlIn in lxfmlStep.Ins)
                {
                    if (!convertedBricks.TryGetValue(lxfmlIn.BrickRef.Uuid, out var inBrick))
                    {
                        return false;
                    }

                    if (!convertedModelToPartDic.TryGetValue(inBrick.ParentStep.ParentModel, out var group))
                    {
                        return false;
                    }

                    // we need all parts to belong to the same group to merge
                    if (ldrawPart == null)
                    {
                        ldrawPart = group;
                    }
                    else if (ldrawPart != group)
                    {
                        return false;
                    }
                }

                // recursively get all the LDraw parts for this subbuilds
                foreach (var subLxfmlSubBuild in lxfmlStep.SubBuilds)
                {
                    // For a nested sub build, the result is itself a group part, and the owner
                    // checked is the group containing that group part.
                    if (!TryGetLDrawPartForSubBuild(out var inBrick, subLxfmlSubBuild, convertedBricks, convertedModelToPartDic))
                    {
                        return false;
                    }

                    if (!convertedModelToPartDic.TryGetValue(inBrick.ParentStep.ParentModel, out var group))
                    {
                        return false;
                    }

                    // we need all parts to belong to the same group to merge
                    if (ldrawPart == null)
                    {
                        ldrawPart = group;
                    }
                    else if (ldrawPart != group)
                    {
                        return false; // all parts should be from the same group
                    }
                }
            }

            return ldrawPart != null;
        }
        /// <summary>
        /// Tries to move the converted parts of one instruction step, and the groups of its sub
        /// builds, into one new step of the model they share. If any part lies in another model, or
        /// any sub build cannot be resolved, the step is left as it is.
        /// </summary>
        void PopulateSteps(LxfmlStep lxfmlStep, Dictionary<Guid, LDrawPart> convertedBricks, Dictionary<LDrawModel, LDrawPart> convertedModelToPartDic)
        {
            // populate sub steps first; this helps us merge steps up the chain
            // e.g. if all sub steps were merged already, we can merge this group too
            foreach (var lxfmlSubBuild in lxfmlStep.SubBuilds)
            {
                foreach (var subStep in lxfmlSubBuild.Steps)
                {
                    PopulateSteps(subStep, convertedBricks, convertedModelToPartDic);
                }
            }
            
            // create a new step that will later replace these sub models
            LDrawModel rootModel = null;
            LDrawStep rootStep = null;
            // Ins whose bricks were not converted are ignored rather than aborting the step.
            foreach (var lxfmlIn in lxfmlStep.Ins)
            {
                if (convertedBricks.TryGetValue(lxfmlIn.BrickRef.Uuid, out var inBrick))
                {
                    if (rootModel == null)
                    {
                        // The step of the first converted brick becomes the source step that parts
                        // are removed from.
                        rootStep = inBrick.ParentStep;
                        rootModel = rootStep.ParentModel;
                    }
                    else if (rootModel != inBrick.ParentStep.ParentModel)
                    {
                        return; // all parts should be from the same model
                    }
                }
            }

            // merge steps for sub builds
            foreach (var lxfmlSubBuild in lxfmlStep.SubBuilds)
            {
                // if only some of the parts are here, we cannot create a step for this
                if (!TryGetLDrawPartForSubBuild(out var group, lxfmlSubBuild, convertedBricks, convertedModelToPartDic))
                {
                    return;
                }

                if (rootModel == null)
                {
                    rootStep = group.ParentStep;
                    rootModel = rootStep.ParentModel;
                }
                else if (rootModel != group.ParentStep.ParentModel)
                {
                    return; // all parts should be from the same model
                }
            }
            
            // Reached with no model when the step has no converted Ins and no sub builds; nothing
            // is created then.
            if (rootModel == null)
            {
                return;
            }
            
            var newStep = new LDrawStep();
            
            // if all parts are here, we can create a step for this grouping
            
            // add the sub models first (the structure in LDD pro is as such since the sub models are another model, not just a step)
            foreach (var lxfmlSubBuild in lxfmlStep.SubBuilds)
            {
                // The sub build is resolved again here, because the first pass only validated it
                // and did not keep the group part.
                if (!TryGetLDrawPartForSubBuild(out var group, lxfmlSubBuild, convertedBricks, convertedModelToPartDic))
                {
                    continue; // this should never happen since we checked this above
                }
                
                rootStep.removeSubPrimitive(group, true);
                newStep.addSubPrimitive(group, true);
            }

            foreach (var lxfmlIn in lxfmlStep.Ins)
            {
                if (convertedBricks.TryGetValue(lxfmlIn.BrickRef.Uuid, out var inBrick))
                {
                    rootStep.removeSubPrimitive(inBrick, true);
                    newStep.addSubPrimitive(inBrick, true);
                }
            }
            
            rootModel.addStep(newStep);

            // A source step emptied by the move is removed, so regrouping leaves no empty steps
            // behind.
            if (rootStep.SubPrimitives.Count == 0)
            {
                rootModel.removeStep(rootStep);
            }
        }
        
        /// <summary>
        /// Only group systems named exactly "UserSelectionSets" are imported. Every group in them
        /// creates a selection set group, even when none of its bricks were converted.
        /// </summary>
        void PopulateSelectionSetGroups(LxfmlDoc doc, LDrawFile file, Dictionary<Guid, LDrawPart> convertedBricks)
        {
            if (_selectionSetsService == null)
            {
                return;
            }
            
            var selectionSetListRaw = doc.GroupSystems.Where(gs => gs.Name == "UserSelectionSets");

            foreach (var groupSystem in selectionSetListRaw)
            {
                foreach (var group in groupSystem.Groups)
                {
                    var selectionSetGroup = _selectionSetsService.CreateSelectionSetGroup(file, group.Name);
                    foreach(var brickRef in group.Bricks)
                    {
                        if (convertedBricks.TryGetValue(brickRef.Uuid, out var convertedBrick))
                        {
                            _selectionSetsService.AddBrickToSelectionSetGroup(selectionSetGroup, convertedBrick);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes an empty submodel whose names all equal the given name, wrapped in a part that can
        /// be placed into another model's step.
        /// </summary>
        LDrawPart CreateGroup(string groupName)
        {
            LDrawModel model = new()
            {
                IsParsed = true,
                ModelName = groupName,
                ldrawModelName = groupName,
                Description = groupName,
                FileName = groupName,
                ModelNameWOExt = groupName,
                IsSubModel = true
            };

            return new LDrawPart
            {
                PartName = groupName,
                Model = model,
            };
        }
        
        /// <summary>
        /// Turns a sub build into a group model with one step, holding its converted Ins and a
        /// nested group for each sub build, in document order. Each group model is added to
        /// subModels before its children, so parents precede children. These groups are not
        /// recorded in convertedModelToPartDic.
        /// </summary>
        LDrawPart CreateGroup(LxfmlSubBuild lxfmlSubBuild, List<LDrawModel> subModels, Dictionary<Guid, LDrawPart> convertedBricks,
            List<LDrawPart> partsNotAdded, Dictionary<LDrawModel, LDrawPart> convertedModelToPartDic)
        {
            string groupName = lxfmlSubBuild.Uuid.ToString();

            var group = CreateGroup(groupName);
            subModels.Add(group.Model);
            
            LDrawStep groupStep = new();
            group.Model.addStep(groupStep);
            
            foreach (var lxfmlStep in lxfmlSubBuild.Steps)
            {
                foreach (var part in lxfmlStep.Ins)
                {
                    if (convertedBricks.TryGetValue(part.BrickRef.Uuid, out var inBrick))
                    {
                        groupStep.addSubPrimitive(inBrick, true);
                        // Removes only the first matching entry; a brick already claimed makes
                        // this a no-op.
                        partsNotAdded.Remove(inBrick);
                    }
                }
                
                foreach (var subBuild in lxfmlStep.SubBuilds)
                {
                    var subPart = CreateGroup(subBuild, subModels, convertedBricks, partsNotAdded, convertedModelToPartDic);
                    groupStep.addSubPrimitive(subPart, true);
                }
            }

            return group;
        }
        
        
        /// <summary>
        /// Turns an outliner group into a group model with one step. Child groups are placed first
        /// and the group's own bricks after them. Unnamed groups all share the name "Group".
        /// </summary>
        LDrawPart CreateGroup(LxfmlModelOutlineGroup lxfmlGroup, List<LDrawModel> subModels, Dictionary<Guid, LDrawPart> convertedBricks,
            List<LDrawPart> partsNotAdded, Dictionary<LDrawModel, LDrawPart> convertedModelToPartDic)
        {
            string groupName = lxfmlGroup.Name ?? "Group";

            var group = CreateGroup(groupName);
            subModels.Add(group.Model);
            
            LDrawStep groupStep = new();
            group.Model.addStep(groupStep);

            if (lxfmlGroup.Children?.Count > 0)
            {
                foreach (var subGroup in lxfmlGroup.Children)
                {
                    var subPart = CreateGroup(subGroup, subModels, convertedBricks, partsNotAdded, convertedModelToPartDic);
                    groupStep.addSubPrimitive(subPart, true);
                }
            }

            foreach (var part in lxfmlGroup.Bricks)
            {
                if (convertedBricks.TryGetValue(part.Uuid, out var inBrick))
                {
                    groupStep.addSubPrimitive(inBrick, true);
                    partsNotAdded.Remove(inBrick);
                }
            }
            
            // The model is recorded only after its children, so the dictionary is filled
            // bottom-up. This mapping is what step regrouping uses to find a brick's group part.
            convertedModelToPartDic.Add(group.Model, group);

            return group;
        }
        
        /// <summary>
        /// Loads the XML for the given path and parses it into an LxfmlDoc. The extension check
        /// ignores case, and any extension other than .lxf or .lxfml throws an IOException.
        /// </summary>
        LxfmlDoc GetLxfmlDoc(string filePath)
        {
            XmlDocument doc = new ();
            // A null resolver stops XmlDocument from fetching external resources, such as a DTD,
            // while loading.
            doc.XmlResolver = null;
            ModelOutliner modelOutliner = null;
            
            string fileExtension = Path.GetExtension(filePath).ToLower();
            
            if (fileExtension == ".lxf")
            {
                using ZipFile zip = new(filePath);
                foreach (ZipEntry entry in zip)
                {
                    if (entry.FileName == LxfmlFilenameInLxf)
                    {
                        using MemoryStream ms = new();
                        entry.Extract(ms);
                        // Loaded from a copy of the extracted bytes, so that it reads from
                        // position zero. The continue skips the outliner name check for this
                        // entry.
                        doc.Load(new MemoryStream(ms.ToArray()));
                        continue;
                    }
                    
                    if (entry.FileName == ModelOutlinerFilenameInLxf)
                    {
                        using MemoryStream ms = new();
                        entry.Extract(ms);
                        modelOutliner = JsonConvert.DeserializeObject<ModelOutliner>(Encoding.UTF8.GetString(ms.ToArray()));
                    }
                }
            }
            else if (fileExtension == ".lxfml")
            {
                Stream stream = _fileSystemService.GetFileStream(filePath);
                doc.Load(stream);
            }
            else
            {
                throw new IOException("Unsupported file type. Please use LXF or LXFML files.");
            }
            
            var brickNodes = doc.SelectNodes("//Brick");
            var groupNodes = doc.SelectNodes("//ModelOutlinerRootGroups/Group");
            var groupSystemsList = doc.SelectNodes("//GroupSystems/GroupSystem");
            
            // Covers an .lxf without the LXFML entry as well: the XmlDocument is then never
            // loaded, finds no Brick nodes, and opens as an empty model.
            if (!(brickNodes?.Count > 0))
            {
                Debug.LogWarning("LXFML file contains no bricks. Opening as empty model.");
                return new LxfmlDoc
                {
                    Bricks = new List<LxfmlBrick>(),
                    ModelOutlinerRootGroups = new List<LxfmlModelOutlineGroup>(),
                    GroupSystems = new List<LxfmlBrickGroupSystem>()
                };
            }
            
            LxfmlDoc lxfmlDoc;
            
            try
            {
                // The outliner override runs inside the try block, so its exceptions are wrapped
                // with the same parse message.
                if (PartnerTools.LxfmlReader.Runtime.LxfmlReader.TryRead(doc, out lxfmlDoc, null, true))
                {
                    if (modelOutliner != null)
                    {
                        OverrideGroupsFromModelOutliner(lxfmlDoc, modelOutliner);
                    }
                    return lxfmlDoc;
                }
            }
            catch (Exception e)
            {
                throw new Exception("LxfmlReader failed to parse xml document: " + e.Message, e);
            }

            // Reached when TryRead returns false without throwing.
            throw new Exception("LxfmlReader failed to parse xml document");
        }
        
        /// <summary>
        /// Replaces the document's outliner groups with the children of the first "root" node.
        /// Bricks listed directly under that root are not carried over, so they stay ungrouped.
        /// Without a root node, the document's own groups are kept.
        /// </summary>
        private static void OverrideGroupsFromModelOutliner(LxfmlDoc lxfmlDoc, ModelOutliner modelOutliner)
        {
            var rootGenericNode = modelOutliner.Model.FirstOrDefault(m => m.NodeType == "root"); 
            if (rootGenericNode == null)
            {
                return;
            }

            var rootGroup = (GetGroupsFromModelOutliner(lxfmlDoc, rootGenericNode));
            lxfmlDoc.ModelOutlinerRootGroups = rootGroup.Children;
        }

        private static LxfmlModelOutlineGroup GetGroupsFromModelOutliner(LxfmlDoc lxfmlDoc, ModelOutliner.GenericNode node)
        {
            // Nodes of any other type are dropped together with their whole subtree.
            if (node.NodeType != "group" && node.NodeType != "root")
            {
                return null;
            }
            
            var group = new LxfmlModelOutlineGroup
            {
                Name = node.Name
            };

            List<LxfmlBrick> bricks = new List<LxfmlBrick>();
            foreach (var brick in node.Bricks)
            {
                // Find returns null when the UUID is not among the document's bricks, and that
                // null is skipped.
                var b = lxfmlDoc.Bricks.Find(b => b.Uuid == brick.LegoBrick);
                if (b != null)
                {
                    bricks.Add(b);
                }
            }

            group.Bricks = bricks;

            var children = new List<LxfmlModelOutlineGroup>();
            foreach (var childNode in node.Children)
            {
                var childGroup = GetGroupsFromModelOutliner(lxfmlDoc, childNode);
                if (childGroup != null)
                {
                    children.Add(childGroup);
                }
            }

            group.Children = children;

            return group;
        }
    }
}
