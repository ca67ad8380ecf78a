/*
 * Maps an in-memory LxfmlDoc onto classes that XmlSerializer can write. The main constructor walks
 * the document from the top, and each nested class has a constructor that copies one model node
 * and recurses into its children. A null model list always counts as empty. Links between bricks
 * and the groups, builds and steps that use them are written as brickRef attributes holding the
 * brick's uuid string. Optional sections stay null when they have nothing in them, so the
 * serializer leaves them out, while Bricks is always set. The empty constructors exist only
 * because XmlSerializer needs them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;

namespace PartnerTools.LxfmlReader.Runtime.ExportableModels
{
    /// <summary>
    /// The XML shape an <see cref="LxfmlDoc"/> is written in: the same elements and attributes
    /// the reader reads (Cameras, Bricks/Brick/Part/Bone, Configurations, GroupSystems,
    /// BuildingInstructions), so a written document reads back.
    /// </summary>
    [XmlRoot("LXFML")]
    public class ExportableLxfmlDoc
    {
        /// <summary>
        /// These root attributes are never changed by the constructor, so every export carries
        /// these default values.
        /// </summary>
        [XmlAttribute("versionMajor")] public int VersionMajor = 9;
        [XmlAttribute("versionMinor")] public int VersionMinor = 0;
        [XmlAttribute("name")] public string Name;

        /// <summary>
        /// Stays null unless the document has cameras, so no empty Cameras element is written; the
        /// other optional sections below work the same way.
        /// </summary>
        [XmlArray("Cameras"), XmlArrayItem("Camera")] public List<Camera> Cameras;
        [XmlArray("Bricks"), XmlArrayItem("Brick")] public List<Brick> Bricks = new List<Brick>();
        [XmlArray("Configurations"), XmlArrayItem("Configuration")] public List<Configuration> Configurations;
        [XmlArray("ModelOutlinerRootGroups"), XmlArrayItem("Group")] public List<OutlineGroup> ModelOutlinerRootGroups;
        [XmlArray("GroupSystems"), XmlArrayItem("BrickGroupSystem")] public List<GroupSystem> GroupSystems;
        [XmlArray("BuildingInstructions"), XmlArrayItem("BuildingInstruction")] public List<BuildingInstruction> BuildingInstructions;

        /// <summary>
        /// For the serializer only.
        /// </summary>
        public ExportableLxfmlDoc()
        {
        }

        /// <summary>
        /// With modelOutlineInConfigurations the outline groups are written as the "design"
        /// configuration (the form the reader takes them from); otherwise as ModelOutlinerRootGroups.
        /// </summary>
        public ExportableLxfmlDoc(LxfmlDoc doc, bool modelOutlineInConfigurations)
        {
            // Copied as it is; a null name leaves the attribute out.
            Name = doc.Name;

            // With a null list the lifted comparison null > 0 is false, so a missing list and an
            // empty list both skip the section.
            if (doc.Cameras?.Count > 0)
                Cameras = doc.Cameras.Select(c => new Camera(c)).ToList();

            // Always a list, so the Bricks element is written even for a document with no bricks.
            Bricks = (doc.Bricks ?? new List<LxfmlBrick>()).Select(b => new Brick(b)).ToList();

            // Null entries are dropped before counting, so a list holding only nulls counts as no
            // outline at all.
            var rootGroups = (doc.ModelOutlinerRootGroups ?? new List<LxfmlModelOutlineGroup>()).Where(g => g != null).ToList();
            // The document's own configurations are converted first, so the generated outline
            // configuration can be put in front of them.
            var configurations = (doc.Configurations ?? new List<LxfmlConfiguration>()).Select(c => new Configuration(c)).ToList();
            if (rootGroups.Count > 0)
            {
                // The outline is written only once: either as a configuration at index 0, ahead of
                // the document's own, or as the ModelOutlinerRootGroups section, never both.
                if (modelOutlineInConfigurations)
                    configurations.Insert(0, new Configuration(ConfigGroupsUtility.GetGroupConfiguration(rootGroups)));
                else
                    ModelOutlinerRootGroups = rootGroups.Select(g => new OutlineGroup(g)).ToList();
            }
            // Reached with an empty list when there are no configurations and the outline went to
            // ModelOutlinerRootGroups; the section is then left out.
            if (configurations.Count > 0)
                Configurations = configurations;

            // Each existing group system keeps its name. Bags are added last as one more system
            // named "Bags", so a document with bags but no group systems still writes
            // GroupSystems.
            var groupSystems = (doc.GroupSystems ?? new List<LxfmlBrickGroupSystem>()).Select(g => new GroupSystem(g.Name, g.Groups)).ToList();
            if (doc.Bags?.Count > 0)
                groupSystems.Add(new GroupSystem("Bags", doc.Bags));
            if (groupSystems.Count > 0)
                GroupSystems = groupSystems;

            // Instructions are converted in their stored order.
            if (doc.BuildingInstructions?.Count > 0)
                BuildingInstructions = doc.BuildingInstructions.Select(b => new BuildingInstruction(b)).ToList();
        }

        /// <summary>
        /// Every caller drops null bricks first, so this gives the brick's uuid string, the same
        /// text its Brick element is written with as uuid; that match is what lets a reference find
        /// its brick again.
        /// </summary>
        private static string BrickRef(LxfmlBrick brick) => brick?.Uuid.ToString();

        /// <summary>
        /// One camera: field of view, distance and one transformation attribute holding both
        /// position and rotation.
        /// </summary>
        public class Camera
        {
            [XmlAttribute("fieldOfView")] public float FieldOfView;
            [XmlAttribute("distance")] public float Distance;
            [XmlAttribute("transformation")] public string Transformation;

            public Camera()
            {
            }

            public Camera(LxfmlCamera camera)
            {
                FieldOfView = camera.Fov;
                Distance = camera.Distance;
                // The transformation is built by the same helper that bones use, so cameras and
                // bones share one text format.
                Transformation = ParseUtils.TransformationToString(camera.Position, camera.Rotation);
            }
        }

        /// <summary>
        /// A brick with its parts nested inside as Part elements.
        /// </summary>
        public class Brick
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlAttribute("designID")] public string DesignId;
            [XmlAttribute("itemNos")] public string ItemNos;
            [XmlAttribute("decorationBriefId")] public string DecorationBriefId;
            [XmlElement("Part")] public List<Part> Parts = new List<Part>();

            public Brick()
            {
            }

            public Brick(LxfmlBrick brick)
            {
                Uuid = brick.Uuid.ToString();
                // The full design id is preferred; if DesignIdFull is null or empty, DesignId is
                // written instead.
                DesignId = string.IsNullOrEmpty(brick.DesignIdFull) ? brick.DesignId : brick.DesignIdFull;
                ItemNos = brick.ItemNos;
                DecorationBriefId = brick.DecorationBriefId;
                // Parts keep their order; a brick with no parts list writes no Part elements.
                Parts = (brick.Parts ?? new List<LxfmlPart>()).Select(p => new Part(p)).ToList();
            }
        }

        /// <summary>
        /// One part of a brick: ids, type, materials, decoration and variant as attributes, with
        /// bones and stickers nested inside.
        /// </summary>
        public class Part
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlAttribute("designID")] public string DesignId;
            [XmlAttribute("partType")] public string PartType;
            [XmlAttribute("materials")] public string Materials;
            [XmlAttribute("decoration")] public string Decoration;
            [XmlAttribute("stickerSheetId")] public string StickerSheetId;
            [XmlAttribute("variantID")] public string VariantId;
            [XmlElement("Bone")] public List<Bone> Bones = new List<Bone>();
            [XmlElement("Sticker")] public List<Sticker> Stickers = new List<Sticker>();

            public Part()
            {
            }

            public Part(LxfmlPart part)
            {
                Uuid = part.Uuid.ToString();
                DesignId = part.PartDesignId;
                // PartType.None leaves the attribute out; any other value is written as its enum
                // name in lower case, for example Sticker becomes "sticker".
                PartType = part.PartType == Utils.PartType.None ? null : part.PartType.ToString().ToLowerInvariant();
                // A sticker part never gets a materials attribute; any other part gets its
                // materials list as a string.
                Materials = part.PartType == Utils.PartType.Sticker ? null : ParseUtils.MaterialArrayToString(part.Materials);
                // The decoration attribute appears only when there is at least one decoration.
                Decoration = part.Decorations?.Count > 0 ? ParseUtils.DecorationArrayToString(part.Decorations) : null;
                StickerSheetId = part.StickerSheetId;
                VariantId = part.VariantId;
                Bones = (part.Bones ?? new List<LxfmlBone>()).Select(b => new Bone(b)).ToList();
                // Sticker fields are copied unchanged; StuckToPartRef is already a string and is
                // not passed through BrickRef.
                Stickers = (part.Stickers ?? new List<LxfmlSticker>()).Select(s => new Sticker { StuckToPartRef = s.StuckToPartRef, Anchor = s.Anchor }).ToList();
            }
        }

        /// <summary>
        /// One bone of a part: its uuid and its position and rotation in one transformation
        /// attribute.
        /// </summary>
        public class Bone
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlAttribute("transformation")] public string Transformation;

            public Bone()
            {
            }

            public Bone(LxfmlBone bone)
            {
                Uuid = bone.Uuid.ToString();
                Transformation = ParseUtils.TransformationToString(bone.Position, bone.Rotation);
            }
        }

        public class Sticker
        {
            [XmlAttribute("stuckToPartRef")] public string StuckToPartRef;
            [XmlAttribute("anchor")] public string Anchor;
        }

        /// <summary>
        /// Holds only a brickRef attribute. It is used for Brick entries in builds and groups and
        /// for In entries in steps.
        /// </summary>
        public class BrickRefElement
        {
            [XmlAttribute("brickRef")] public string BrickRef;
        }

        /// <summary>
        /// One configuration: a type string and a tree of builds.
        /// </summary>
        public class Configuration
        {
            [XmlAttribute("type")] public string Type;
            [XmlElement("Build")] public List<Build> Builds = new List<Build>();

            public Configuration()
            {
            }

            public Configuration(LxfmlConfiguration configuration)
            {
                Type = configuration.Type;
                // Builds nest through the Build constructor, which calls itself for child builds.
                Builds = (configuration.Builds ?? new List<LxfmlConfiguration.Build>()).Select(b => new Build(b)).ToList();
            }
        }

        /// <summary>
        /// A build lists brick references and child builds; both go under the same parent, each
        /// with its own element name.
        /// </summary>
        public class Build
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlAttribute("name")] public string Name;
            [XmlElement("Brick")] public List<BrickRefElement> Bricks = new List<BrickRefElement>();
            [XmlElement("Build")] public List<Build> Builds = new List<Build>();

            public Build()
            {
            }

            /// <summary>
            /// The uuid is written as stored, and child builds are converted depth first in their
            /// stored order.
            /// </summary>
            public Build(LxfmlConfiguration.Build build)
            {
                Uuid = build.Uuid.ToString();
                Name = build.Name;
                // Null bricks are skipped, so a build never writes an empty brickRef.
                Bricks = (build.Bricks ?? new List<LxfmlBrick>()).Where(b => b != null).Select(b => new BrickRefElement { BrickRef = BrickRef(b) }).ToList();
                Builds = (build.Builds ?? new List<LxfmlConfiguration.Build>()).Select(b => new Build(b)).ToList();
            }
        }

        /// <summary>
        /// An outline group is written as a Group element holding brick references and child Group
        /// elements, to any depth.
        /// </summary>
        public class OutlineGroup
        {
            [XmlAttribute("name")] public string Name;
            [XmlElement("Brick")] public List<BrickRefElement> Bricks = new List<BrickRefElement>();
            [XmlElement("Group")] public List<OutlineGroup> Children = new List<OutlineGroup>();

            public OutlineGroup()
            {
            }

            public OutlineGroup(LxfmlModelOutlineGroup group)
            {
                Name = group.Name;
                Bricks = (group.Bricks ?? new List<LxfmlBrick>()).Where(b => b != null).Select(b => new BrickRefElement { BrickRef = BrickRef(b) }).ToList();
                // Null entries are filtered only at the root list in the main constructor; at this
                // level each child is converted directly.
                Children = (group.Children ?? new List<LxfmlModelOutlineGroup>()).Select(g => new OutlineGroup(g)).ToList();
            }
        }

        /// <summary>
        /// A named group system; the name is a separate argument so the constructor can also wrap
        /// the document's Bags under the fixed name "Bags".
        /// </summary>
        public class GroupSystem
        {
            [XmlAttribute("name")] public string Name;
            [XmlElement("Group")] public List<Group> Groups = new List<Group>();

            public GroupSystem()
            {
            }

            public GroupSystem(string name, IEnumerable<LxfmlGroup> groups)
            {
                Name = name;
                // A null sequence gives a system with no Group elements.
                Groups = (groups ?? Enumerable.Empty<LxfmlGroup>()).Select(g => new Group(g)).ToList();
            }
        }

        public class Group
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlAttribute("name")] public string Name;
            [XmlElement("Brick")] public List<BrickRefElement> Bricks = new List<BrickRefElement>();

            public Group()
            {
            }

            /// <summary>
            /// A missing uuid is replaced by a new Guid on every call and is never stored back into
            /// the model group. Exporting the same uuid-less group twice therefore gives two
            /// different uuids.
            /// </summary>
            public Group(LxfmlGroup group)
            {
                // A group made without a uuid gets one here, since the reader requires it.
                Uuid = (group.Uuid == Guid.Empty ? Guid.NewGuid() : group.Uuid).ToString();
                Name = group.Name;
                Bricks = (group.Bricks ?? new List<LxfmlBrick>()).Where(b => b != null).Select(b => new BrickRefElement { BrickRef = BrickRef(b) }).ToList();
            }
        }

        /// <summary>
        /// One instruction: its uuid and its list of Step elements inside a Steps element.
        /// </summary>
        public class BuildingInstruction
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlArray("Steps"), XmlArrayItem("Step")] public List<Step> Steps = new List<Step>();

            public BuildingInstruction()
            {
            }

            public BuildingInstruction(LxfmlBuildingInstruction instruction)
            {
                // The instruction's uuid is written as stored; unlike steps, sub-builds and
                // groups, it is not filled in when empty.
                Uuid = instruction.Uuid.ToString();
                // Both a null Steps object and a null inner list give an instruction with no
                // steps.
                Steps = (instruction.Steps?.Steps ?? new List<LxfmlStep>()).Select(s => new Step(s)).ToList();
            }
        }

        /// <summary>
        /// A step names the bricks added in it as In elements and may hold sub-builds, each with
        /// its own steps.
        /// </summary>
        public class Step
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlElement("In")] public List<BrickRefElement> Ins = new List<BrickRefElement>();
            [XmlElement("SubBuild")] public List<SubBuild> SubBuilds = new List<SubBuild>();

            public Step()
            {
            }

            public Step(LxfmlStep step)
            {
                // Like groups, a step without a uuid gets a new one on each export.
                Uuid = (step.Uuid == Guid.Empty ? Guid.NewGuid() : step.Uuid).ToString();
                // Unlike the other constructors, Ins and SubBuilds are used with no null fallback,
                // so a step must carry both lists. Entries with no brick are dropped.
                Ins = step.Ins.Where(i => i.BrickRef != null).Select(i => new BrickRefElement { BrickRef = BrickRef(i.BrickRef) }).ToList();
                SubBuilds = step.SubBuilds.Select(s => new SubBuild(s)).ToList();
            }
        }

        /// <summary>
        /// Step and SubBuild recurse into each other, so sub-builds can nest inside steps to any
        /// depth.
        /// </summary>
        public class SubBuild
        {
            [XmlAttribute("uuid")] public string Uuid;
            [XmlElement("Step")] public List<Step> Steps = new List<Step>();

            public SubBuild()
            {
            }

            public SubBuild(LxfmlSubBuild subBuild)
            {
                // Same uuid rule as Step; the sub-build's Steps list must not be null.
                Uuid = (subBuild.Uuid == Guid.Empty ? Guid.NewGuid() : subBuild.Uuid).ToString();
                Steps = subBuild.Steps.Select(s => new Step(s)).ToList();
            }
        }
    }
}
