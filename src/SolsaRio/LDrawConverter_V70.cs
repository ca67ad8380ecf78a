/*
 * Turns a parsed LDrawFile into an LXFML XmlDocument. ConvertLDrawToLXFML first resets all per-run
 * state with Clear and loads the LDraw-to-LEGO mapping XML into lookup tables keyed by color code,
 * material type or the "" catch-all. It then walks the main model recursively, turning each step
 * into a group, each mapped part into a Brick with Parts and Bones, and each step camera into a
 * flattened camera. Steps, bricks and cameras are keyed by the step plus the access path of
 * submodel placements, so the same submodel placed twice yields separate entries. The document is
 * then written section by section, and the diagnostic lists filled on the way are reported through
 * GetErrors and GetMissingPartsInfoFromLastConversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using InstructionMaker;
using Studio.Application.Configuration.Path;
using static Studio.Application.Configuration.Path.StudioPath;
using Studio.Application.Services;
using Studio.Common;
using Studio.DataModel.Camera;
using Studio.DataModel.Export;
using Studio.DataModel.Info;
using Studio.DataModel.Version;
using UnityEngine;

namespace SolsaRio
{
    /// <summary>
    /// All conversion state lives in instance fields that Clear replaces at the start of each
    /// ConvertLDrawToLXFML call, so the diagnostics read later always describe the latest
    /// conversion made on this instance.
    /// </summary>
    public class LDrawConverter_V70 : ILDrawConverter
    {
        /// <summary>
        /// The same file name is searched first under the application's data folder and then in
        /// every update folder; LoadMappingFile picks which copy is read.
        /// </summary>
        private const string LXFMLMappingFileName = "ldraw_lxfv56.xml";

        /// <summary>
        /// The version this converter reports through ILDrawConverter. The written document header
        /// takes its major version from a separate constant, set in ConvertLDrawToLXFML.
        /// </summary>
        public LXFMLVersion LXFMLVersion => LXFMLVersion.V7_0;

        /// <summary>
        /// Returns the mapping as a parsed XmlDocument. A missing file makes File.ReadAllText
        /// throw, and malformed XML makes LoadXml throw, so a conversion cannot go on without a
        /// readable mapping.
        /// </summary>
        private XmlDocument LoadMappingFile()
        {
            // Default location, used unless an update folder holds a file of the same name.
            string xmlMappingFilePath = Path.Combine(_appFolderPath, "data/" + LXFMLMappingFileName);

            // Update folders are sorted and scanned in order, and the last one that holds the
            // mapping file wins. When none holds it, the bundled data copy is used.
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                // The order of this list decides which update folder wins, because every hit
                // replaces the path chosen so far.
                var sortedFolderPaths = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();

                foreach (var folderPath in sortedFolderPaths)
                {
                    var nextPath = Path.Combine(folderPath, LXFMLMappingFileName);
                    // Existence is checked through the file system service, while the chosen file
                    // is read directly below with File.ReadAllText.
                    if (_fileSystemService.FileExists(nextPath))
                    {
                        xmlMappingFilePath = nextPath;
                    }
                }
            }

            // The whole file is read into memory as text and then handed to LoadXml.
            var mappingString = File.ReadAllText(xmlMappingFilePath);

            XmlDocument mappingFile = new XmlDocument();
            mappingFile.LoadXml(mappingString);
            return mappingFile;
        }

        /// <summary>
        /// Rebuilds every lookup table from the mapping file, reading the root's Brick,
        /// Transformation, Assembly and Decoration children in that fixed order. Later row kinds
        /// can overwrite or read what earlier ones stored, so changing the order changes the
        /// result. Outer keys are the row's lowercased type, or "" for "to_lego". Any other type
        /// text is stored as given, which is why lookups also try the part's color code as a key.
        /// </summary>
        private void LoadAndBuildLDrawToLDDMap()
        {
            Debug.Log("BuildLDrawBrickToLEGOBrickMap");

            XmlDocument ldrawBrickMappingData = LoadMappingFile();

            XmlElement ldrawTranslationRootNode = ldrawBrickMappingData.DocumentElement;

            // A new table per call, so no rows from an earlier conversion or an older mapping file
            // remain.
            _ldrawBrickToLEGOBrickDic = new Dictionary<string, Dictionary<string, string>>();

            // SelectNodes with a bare name matches only direct children of the root element.
            foreach (XmlNode brickMapping in ldrawTranslationRootNode.SelectNodes("Brick"))
            {
                // Each row must carry type, ldraw and lego attributes; a row missing one of them
                // throws when its Value is read.
                var materialType = brickMapping.Attributes["type"].Value.ToLower();
                var sourceBrickID = brickMapping.Attributes["ldraw"].Value;

                // "from_lego" rows map the opposite direction and are skipped. "to_lego" is stored
                // under the "" key, which every lookup falls back to last.
                if (materialType == "from_lego") continue;
                else if (materialType == "to_lego") materialType = "";

                // A duplicate is only warned about; the later row overwrites the earlier one.
                if (_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out var dic))
                {
                    if(dic.ContainsKey(sourceBrickID))
                        Debug.LogWarning("Duplicated brick mapping");
                }

                // Creates the inner table the first time a material type appears.
                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out dic))
                {
                    dic = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[materialType] = dic;
                }

                // The value stored is the LEGO design ID written in the row's lego attribute.
                dic[sourceBrickID] = brickMapping.Attributes["lego"].Value;
            }

            // These tables are reset only after all Brick rows are read, since Brick rows never
            // touch them.
            _ldrawBrickToTransformationDic = new Dictionary<string, Dictionary<string, Matrix4x4>>();
            _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic = new Dictionary<string, List<string[]>>();
            _ldrawToAssemblyInfoDic = new Dictionary<string, List<AssemblyPart>>();
            _ldrawToLDDAssemblyChildNodesInfoDic = new Dictionary<string, XmlNodeList>();
            _ldrawBrickToLEGOFlexibleBrickDic = new Dictionary<string, Vector3[]>();

            // Transformation rows add a correction matrix and, optionally, multi-color materials
            // and flex bone offsets for an LDraw ID.
            foreach (XmlNode brickTransform in ldrawTranslationRootNode.SelectNodes("Transformation"))
            {
                var materialType = brickTransform.Attributes["type"].Value.ToLower();

                if (materialType == "from_lego") continue;
                else if (materialType == "to_lego") materialType = "";

                var sourceBrickID = brickTransform.Attributes["ldraw"].Value;
                // Get-or-create for the design ID table of this material type, as in the Brick
                // loop.
                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out var designIDMap))
                {
                    designIDMap = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[materialType] = designIDMap;
                }

                // A Transformation row also sets the design ID and overwrites any Brick row for
                // the same ID. Its matrix, though, keeps the first one seen.
                designIDMap[sourceBrickID] = brickTransform.Attributes["lego"].Value;

                Matrix4x4 matrix;
                // The matrix is read from the row's own attributes; GetTransform later returns it
                // for the LDraw ID.
                ParserUtility.TransformMatrixFromXmlNode(brickTransform, out matrix);

                if (!_ldrawBrickToTransformationDic.TryGetValue(materialType, out var transforms))
                {
                    transforms = new Dictionary<string, Matrix4x4>();
                    _ldrawBrickToTransformationDic[materialType] = transforms;
                }

                if (!transforms.ContainsKey(sourceBrickID))
                {
                    transforms.Add(sourceBrickID, matrix);
                }

                // Materials are keyed by LDraw ID alone, with no material type, so a later row for
                // the same ID replaces an earlier one of any type.
                if (brickTransform.Attributes["materials"] != null)
                {
                    // Example: materials "21:0,26" becomes two arrays, ["21","0"] and ["26"].
                    // GetMaterialIDString joins them back, after filling empty slots with the
                    // part's color.
                    var materialsStr = brickTransform.Attributes["materials"].Value;
                    List<string[]> materialsValue = new List<string[]>();
                    string[] materialsStrArray = materialsStr.Split(',');
                    foreach (string materialStr in materialsStrArray)
                    {
                        materialsValue.Add(materialStr.Split(':'));
                    }

                    _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[sourceBrickID] = materialsValue;
                }

                if (brickTransform.Attributes["bones"] != null)
                {
                    //FULCRUM_AND_RACK_START
                    // string converted Vector3 ex) [12]:2:5.5,5.5,4,4,4,5.5,5.5 -> [BoneNum]:Axis:[distanceToNextBone]
                    // string converted Vector3 ex) 12 : 1 : 23.25,12.1,3,5.4,2.2,5.2,3.44 -> [BoneNum]:Axis:numbring

                    var boneStr = brickTransform.Attributes["bones"].Value;
                    // The number of ':' fields picks the format handled below: three for a bone
                    // count with first, middle and last offsets, anything else for an axis with a
                    // full list.
                    string[] splitBoneStr = boneStr.Split(':');
                    Vector3[] bonePositionOffsets = null;
                    // Three fields mean "count:axis:first,middle,last". Every middle bone reuses
                    // the second value. Example: "4:0:1,2,3" gives X offsets 1, 2, 2, 3. A count
                    // below 2 makes the first and last index the same.
                    if (splitBoneStr.Length == 3)
                    {
                        // int.Parse and float.Parse throw on text that is not a number, which
                        // stops the whole mapping load.
                        int boneNum = int.Parse(splitBoneStr[0]);
                        int axis = int.Parse(splitBoneStr[1]);
                        splitBoneStr = splitBoneStr[2].Split(',');

                        bonePositionOffsets = new Vector3[boneNum];

                        bonePositionOffsets[0] = Vector3.zero;
                        // Writing through the array element changes the stored Vector3 in place,
                        // because array elements are variables. The axis must be 0, 1 or 2, or the
                        // Vector3 indexer throws.
                        bonePositionOffsets[0][axis] = float.Parse(splitBoneStr[0], CultureInfo.InvariantCulture);
                        for (int i = 1; i < boneNum - 1; i++)
                        {
                            bonePositionOffsets[i] = Vector3.zero;
                            bonePositionOffsets[i][axis] = float.Parse(splitBoneStr[1], CultureInfo.InvariantCulture);
                        }

                        bonePositionOffsets[boneNum - 1] = Vector3.zero;
                        bonePositionOffsets[boneNum - 1][axis] = float.Parse(splitBoneStr[2], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Two fields mean "axis:v0,v1,...", with one offset per value along the
                        // axis (0=x, 1=y, 2=z).
                        int axis = int.Parse(splitBoneStr[0]);
                        // Only the second field is read in this format; any further ':' fields are
                        // ignored.
                        splitBoneStr = splitBoneStr[1].Split(',');

                        bonePositionOffsets = new Vector3[splitBoneStr.Length];
                        for (int i = 0; i < splitBoneStr.Length; i++)
                        {
                            bonePositionOffsets[i] = Vector3.zero;
                            bonePositionOffsets[i][axis] = float.Parse(splitBoneStr[i], CultureInfo.InvariantCulture);
                        }
                    }

                    // A part found in this table becomes a flex part in AddPartToBrick, with one
                    // more bone than there are offsets here.
                    _ldrawBrickToLEGOFlexibleBrickDic[sourceBrickID] = bonePositionOffsets;
                    //FULCRUM_AND_RACK_END
                }
            }

            // Assembly rows mark an LDraw ID as an assembly and can carry child nodes that
            // describe its LEGO parts directly.
            foreach (XmlNode brick in ldrawTranslationRootNode.SelectNodes("Assembly"))
            {
                var materialType = brick.Attributes["type"].Value.ToLower();
                if (materialType == "from_lego") continue;
                else if (materialType == "to_lego") materialType = "";

                var sourceBrickID = brick.Attributes["ldraw"].Value;
                // A null value only marks the ID as an assembly; ParseLDrawModel checks the keys
                // and never reads the list.
                _ldrawToAssemblyInfoDic[sourceBrickID] = null;
                // With children, the assembly is built from these nodes in ParseLDrawModel;
                // without them, its parts come from the LDraw model's own steps.
                if (brick.ChildNodes.Count > 0)
                {
                    // The node list itself is kept, so each child's designID, materials and first
                    // child's transformation are read from the mapping document at parse time.
                    _ldrawToLDDAssemblyChildNodesInfoDic[sourceBrickID] = brick.ChildNodes;
                }


                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out var dic))
                {
                    dic = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[materialType] = dic;
                }

                // Unlike the Brick and Transformation rows, an Assembly row never overwrites a
                // design ID that is already mapped.
                if (!dic.ContainsKey(sourceBrickID))
                {
                    dic[sourceBrickID] = brick.Attributes["lego"].Value;
                }
            }

            // Decoration rows are read last, so they can borrow transforms and materials stored by
            // the Transformation rows above.
            _ldrawBrickToLEGODecorationBrickDic = new Dictionary<string, Dictionary<string, KeyValuePair<string, string>>>();

            // Each row maps a decorated LDraw part to a LEGO base design and a decoration ID.
            foreach (XmlNode decorationMapping in ldrawTranslationRootNode.SelectNodes("Decoration"))
            {
                var materialType = decorationMapping.Attributes["type"].Value.ToLower();

                if (materialType == "from_lego") continue;
                else if (materialType == "to_lego") materialType = "";

                var sourceDecorationBrickID = decorationMapping.Attributes["ldraw"].Value;


                if (!_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out var dic))
                {
                    dic = new Dictionary<string, string>();
                    _ldrawBrickToLEGOBrickDic[materialType] = dic;
                }
                // As with Brick rows, a later Decoration row replaces any design ID already stored
                // for this LDraw ID and type.
                dic[sourceDecorationBrickID] = decorationMapping.Attributes["lego"].Value;

                Matrix4x4 matrix = Matrix4x4.identity;
                // A decoration without its own tx attribute borrows the transform of its base
                // mold, which is looked up only in the "" table. This works only because
                // Transformation rows are loaded before Decoration rows.
                if (decorationMapping.Attributes["tx"] != null)
                {
                    ParserUtility.TransformMatrixFromXmlNode(decorationMapping, out matrix);
                }
                else
                {
                    // PartInfoService must already hold element info here, which is why
                    // ConvertLDrawToLXFML loads it before this method runs.
                    var baseInfo = PartInfoService.Instance.GetBaseInfoFromLDraw(sourceDecorationBrickID);
                    if (baseInfo == null)
                    {
                        Debug.LogWarning("No base Mold info: " + sourceDecorationBrickID);
                    }
                    else
                    {
                        var baseDecoID = baseInfo.LDrawItemNo;
                        // Both the "" table and the base ID must exist; otherwise the identity
                        // matrix set above is kept and a warning is logged.
                        if (!_ldrawBrickToTransformationDic.TryGetValue("", out var baseTransforms) || !baseTransforms.ContainsKey(baseDecoID))
                        {
                            Debug.LogWarning("No transform for base Mold: " + baseDecoID);
                        }
                        else
                        {
                            matrix = baseTransforms[baseDecoID];
                        }
                    }
                }

                // Decoration transforms go into the same table as Transformation rows, under this
                // row's own material type.
                if (!_ldrawBrickToTransformationDic.TryGetValue(materialType, out var transforms))
                {
                    transforms = new Dictionary<string, Matrix4x4>();
                    _ldrawBrickToTransformationDic[materialType] = transforms;
                }

                if (!transforms.ContainsKey(sourceDecorationBrickID))
                {
                    transforms.Add(sourceDecorationBrickID, matrix);
                }
                else
                {
                    var original = transforms[sourceDecorationBrickID];
                    // A repeated decoration transform is compared element by element. A warning is
                    // logged only when it differs, and the first matrix is always kept.
                    if (Mathf.Approximately(original.m00, matrix.m00) && Mathf.Approximately(original.m10, matrix.m10) && Mathf.Approximately(original.m20, matrix.m20) && Mathf.Approximately(original.m30, matrix.m30) &&
                        Mathf.Approximately(original.m01, matrix.m01) && Mathf.Approximately(original.m11, matrix.m11) && Mathf.Approximately(original.m21, matrix.m21) && Mathf.Approximately(original.m31, matrix.m31) &&
                        Mathf.Approximately(original.m02, matrix.m02) && Mathf.Approximately(original.m12, matrix.m12) && Mathf.Approximately(original.m22, matrix.m22) && Mathf.Approximately(original.m32, matrix.m32) &&
                        Mathf.Approximately(original.m03, matrix.m03) && Mathf.Approximately(original.m13, matrix.m13) && Mathf.Approximately(original.m23, matrix.m23) && Mathf.Approximately(original.m33, matrix.m33))
                    { }
                    else
                    {
                        Debug.LogWarning("Duplicated transformation");
                    }
                }

                // Materials given on the decoration row win over anything inherited from the base
                // mold.
                if (decorationMapping.Attributes["materials"] != null)
                {
                    var materialsStr = decorationMapping.Attributes["materials"].Value;
                    List<string[]> materialsValue = new List<string[]>();
                    string[] materialsStrArray = materialsStr.Split(',');
                    foreach (string materialStr in materialsStrArray)
                    {
                        materialsValue.Add(materialStr.Split(':'));
                    }

                    _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[sourceDecorationBrickID] = materialsValue;
                }
                else
                {
                    // With no materials of its own, a decoration inherits the base mold's
                    // multi-color materials when those exist.
                    var baseInfo = PartInfoService.Instance.GetBaseInfoFromLDraw(sourceDecorationBrickID);
                    // Inheritance works only if the base mold's materials were already stored, by
                    // a Transformation row or an earlier Decoration row.
                    if (baseInfo != null)
                    {
                        var baseDecoID = baseInfo.LDrawItemNo;
                        if (_ldrawBrickToLEGOBrickMultiColorPartMaterialsDic.ContainsKey(baseDecoID))
                        {
                            _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[sourceDecorationBrickID] = _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic[baseDecoID];

                        }
                    }
                }

                // Get-or-create for the decoration table of this material type.
                if (!_ldrawBrickToLEGODecorationBrickDic.TryGetValue(materialType, out var decorationMaterialDic))
                {
                    decorationMaterialDic = new Dictionary<string, KeyValuePair<string, string>>();
                    _ldrawBrickToLEGODecorationBrickDic[materialType] = decorationMaterialDic;
                }

                // A repeated decoration only logs; the assignment below replaces the earlier
                // entry.
                if (decorationMaterialDic.TryGetValue(sourceDecorationBrickID, out var att))
                {
                    Debug.LogWarning("Duplicated decoration mapping info.: " + sourceDecorationBrickID);
                }

                // The mapping stores the LEGO design ID together with the decoration ID. A row
                // without a "decoration" attribute throws here.
                decorationMaterialDic[sourceDecorationBrickID] = new KeyValuePair<string, string>(decorationMapping.Attributes["lego"].Value, decorationMapping.Attributes["decoration"].Value);
            }
        }


        /// <summary>
        /// Starts at 1, unlike the other counters. Bag groups and step groups draw from this one
        /// counter, so their refIDs never collide across the two group systems.
        /// </summary>
        private int _currentGroupRefId = 1;
        /// <summary>
        /// Each counter numbers its kind of element in write order; Clear puts them back to their
        /// start values before every conversion.
        /// </summary>
        private int _currentBrickRefId = 0;
        private int _currentPartRefId = 0;
        private int _currentBoneRefId = 0;
        private int _currentStepRefId = 0;
        private int _currentSubBuildRefId = 0;

        // structures to construct LXFML
        private Dictionary<Ins_SerializedLDrawStep, List<Brick>> _serializedStepToBricksDic = null;
        /// <summary>
        /// The list index becomes the camera's refID in the output. Index 0 is the viewport camera
        /// when ParseLDrawFile found one.
        /// </summary>
        private List<CameraControlInfo> _cameraInfoList = null;
        /// <summary>
        /// Set by ParseLDrawFile when a viewport camera was added, and read when the Bricks element
        /// is written.
        /// </summary>
        private bool _hasDefaultCameraForBricks = false;
        /// <summary>
        /// The flattened camera of each step, read by OutputStepLXFML for the step's rotation and
        /// pivot.
        /// </summary>
        private Dictionary<Ins_SerializedLDrawStep, CameraControlInfo> _serializedStepToFlattenCameraInfo = null;
        /// <summary>
        /// Top-level step groups; submodel step groups hang under these as subGroups.
        /// </summary>
        private List<Group> _brickGroups = null;
        /// <summary>
        /// Bag groups, one per bag started in ParseLDrawModel, written under the "BOMBags" group
        /// system.
        /// </summary>
        private List<Group> _brickGroupsForBag = null;

        private string _mainModelName = null;

        // LDraw parsing structures
        private Dictionary<string, Dictionary<string, UnityEngine.Matrix4x4>> _ldrawBrickToTransformationDic = null;                // ldraw color code -> ldraw id -> transformation
        private Dictionary<string, Dictionary<string, string>> _ldrawBrickToLEGOBrickDic = null;                                    // ldraw color code -> ldraw id -> lego details
        private Dictionary<string, Dictionary<string, KeyValuePair<string, string>>> _ldrawBrickToLEGODecorationBrickDic = null;    // ldraw color code -> ldraw id -> KVP< LEGO details, decoration details >
        /// <summary>
        /// Keyed by LDraw ID alone. Each value is the split materials attribute: one string array
        /// per comma-separated entry.
        /// </summary>
        private Dictionary<string, List<string[]>> _ldrawBrickToLEGOBrickMultiColorPartMaterialsDic = null;
        private Dictionary<string, List<AssemblyPart>> _ldrawToAssemblyInfoDic = null;
        /// <summary>
        /// Child nodes of Assembly rows, keyed by LDraw ID. ParseLDrawModel builds parts from them
        /// before trying the LDraw model's own steps.
        /// </summary>
        private Dictionary<string, XmlNodeList> _ldrawToLDDAssemblyChildNodesInfoDic = null;
        /// <summary>
        /// Per-bone offsets from the bones attribute; their count plus one is the bone count of the
        /// flex part.
        /// </summary>
        private Dictionary<string, Vector3[]> _ldrawBrickToLEGOFlexibleBrickDic = null;   //FULCRUM_AND_RACK

        // diagnostics
        private List<string> _missingAssemblies;
        private List<string> _missingDecorations;
        private List<string> _missingStickers;
        private List<string> _missingMaterials;
        private List<string> _legacyMaterials;
        /// <summary>
        /// Read by GetErrors and NonExistingPartInfoList; Clear starts it empty for each
        /// conversion.
        /// </summary>
        private List<string> _nonExistingParts;
        private List<string> _changedParts;
        private List<string> _legacyParts;
        /// <summary>
        /// Holds raw part names from AddPartToBrick, with their file extension, unlike the other
        /// lists, which hold IDs without one.
        /// </summary>
        private List<string> _missingParts;

        /// <summary>
        /// Builds a new PartInfo list on every access. The LEGO design ID comes only from the
        /// catch-all table, and the description only when ModelLibrary knows the file.
        /// </summary>
        private List<PartInfo> NonExistingPartInfoList
        {
            get
            {
                List<PartInfo> nonExistingPartInfoList = new List<PartInfo> { };
                foreach (var nonExistingPartID in _nonExistingParts)
                {
                    var partInfo = new PartInfo();
                    var nonExistingPartIDDat = nonExistingPartID + ".dat";
                    partInfo.LDrawItemNo = nonExistingPartIDDat;
                    // With empty material type and color code, the lookup can match only the ""
                    // table. On a miss, LDDItemNo ends up "" or null, depending on which tables
                    // exist.
                    GetDesignID("", "", nonExistingPartIDDat, out string designID);
                    partInfo.LDDItemNo = designID;
                    // A part unknown to ModelLibrary keeps an empty description but is still
                    // listed.
                    var ldrawModel = ModelLibrary.Instance.GetModelForFileName(nonExistingPartIDDat);
                    if (ldrawModel != null)
                    {
                        partInfo.Description = ldrawModel.Description;
                    }
                    nonExistingPartInfoList.Add(partInfo);
                }

                return nonExistingPartInfoList;
            }
        }

        /// <summary>
        /// Same shape as NonExistingPartInfoList, built from _missingParts.
        /// </summary>
        private List<PartInfo> MissingPartInfoList
        {
            get
            {
                List<PartInfo> missingPartInfoList = new List<PartInfo> { };
                foreach (var missingPartID in _missingParts)
                {
                    var partInfo = new PartInfo();
                    var missingPartIDDat = missingPartID + ".dat";
                    partInfo.LDrawItemNo = missingPartIDDat;
                    // This list passes the ID without ".dat" to GetDesignID, unlike the others.
                    // _missingParts holds the raw PartName.
                    GetDesignID("", "", missingPartID, out string designID);
                    partInfo.LDDItemNo = designID;
                    var ldrawModel = ModelLibrary.Instance.GetModelForFileName(missingPartIDDat);
                    if (ldrawModel != null)
                    {
                        partInfo.Description = ldrawModel.Description;
                    }
                    missingPartInfoList.Add(partInfo);
                }

                return missingPartInfoList;
            }
        }

        /// <summary>
        /// Same shape as NonExistingPartInfoList, built from the assemblies that had no usable
        /// mapping.
        /// </summary>
        private List<PartInfo> MissingAssemblyInfoList
        {
            get
            {
                List<PartInfo> missingAssemblyInfoList = new List<PartInfo> { };
                foreach (var missingPartID in _missingAssemblies)
                {
                    var partInfo = new PartInfo();
                    var missingPartIDDat = missingPartID + ".dat";
                    partInfo.LDrawItemNo = missingPartIDDat;
                    GetDesignID("", "", missingPartIDDat, out string designID);
                    partInfo.LDDItemNo = designID;
                    var ldrawModel = ModelLibrary.Instance.GetModelForFileName(missingPartIDDat);
                    if (ldrawModel != null)
                    {
                        partInfo.Description = ldrawModel.Description;
                    }
                    missingAssemblyInfoList.Add(partInfo);
                }

                return missingAssemblyInfoList;
            }
        }

        /// <summary>
        /// Same shape as NonExistingPartInfoList, built from parts whose ID looked decorated when
        /// their lookup failed.
        /// </summary>
        private List<PartInfo> MissingDecorationsInfoList
        {
            get
            {
                List<PartInfo> missingDecorationForInfo = new List<PartInfo> { };
                foreach (var missingPartID in _missingDecorations)
                {
                    var partInfo = new PartInfo();
                    var missingPartIDDat = missingPartID + ".dat";
                    partInfo.LDrawItemNo = missingPartIDDat;
                    GetDesignID("", "", missingPartIDDat, out string designID);
                    partInfo.LDDItemNo = designID;
                    var ldrawModel = ModelLibrary.Instance.GetModelForFileName(missingPartIDDat);
                    if (ldrawModel != null)
                    {
                        partInfo.Description = ldrawModel.Description;
                    }
                    missingDecorationForInfo.Add(partInfo);
                }

                return missingDecorationForInfo;
            }
        }

        /// <summary>
        /// Same shape as NonExistingPartInfoList, built from parts whose ID looked like a sticker
        /// when their lookup failed.
        /// </summary>
        private List<PartInfo> MissingStickersInfoList
        {
            get
            {
                List<PartInfo> missingStickersForInfo = new List<PartInfo> { };
                foreach (var missingPartID in _missingStickers)
                {
                    var partInfo = new PartInfo();
                    var missingPartIDDat = missingPartID + ".dat";
                    partInfo.LDrawItemNo = missingPartIDDat;
                    GetDesignID("", "", missingPartIDDat, out string designID);
                    partInfo.LDDItemNo = designID;
                    var ldrawModel = ModelLibrary.Instance.GetModelForFileName(missingPartIDDat);
                    if (ldrawModel != null)
                    {
                        partInfo.Description = ldrawModel.Description;
                    }
                    missingStickersForInfo.Add(partInfo);
                }

                return missingStickersForInfo;
            }
        }

        /// <summary>
        /// Each non-empty diagnostic list becomes one entry, keyed by its message for the user.
        /// </summary>
        public Dictionary<string, List<string>> GetErrors()
        {
            // The lists are created by Clear, so calling this before any conversion throws.
            // Because Clear later replaces the lists with new ones, a dictionary returned here
            // keeps the contents of its own conversion.
            Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
            if (_missingAssemblies.Count > 0)
            {
                errors.Add("The following assemblies could not be found. Replace with individual parts if possible in Studio, or add assemblies in ldrawassembly.xml translation file.", _missingAssemblies);
            }

            if (_missingDecorations.Count > 0)
            {
                errors.Add("The following bricks contained decorations, which have been removed. Add them manually after creation.", _missingDecorations);
            }

            if (_missingStickers.Count > 0)
            {
                errors.Add("The following bricks contained stickers, which have been removed. There is no support for stickers from Studio.", _missingStickers);
            }

            if (_missingMaterials.Count > 0)
            {
                errors.Add("The following materials could not be found. Use alternative materials if possible in Studio, or add mapping to known material in ldraw.xml translation file.", _missingMaterials);
            }

            if (_legacyMaterials.Count > 0)
            {
                errors.Add("The following materials were only found as legacy materials. Use alternative materials if possible in Studio.", _legacyMaterials);
            }

            if (_nonExistingParts.Count > 0)
            {
                errors.Add("The following parts could not be found. Use alternative parts if possible in Studio, or add mapping to known part in ldraw.xml translation file.", _nonExistingParts);
            }

            if (_changedParts.Count > 0)
            {
                errors.Add("The following parts were changed to an alternative part.", _changedParts);
            }

            if (_legacyParts.Count > 0)
            {
                errors.Add("The following parts were only found as legacy parts. Colliders and connectivity information will not be available for these parts. Use alternative parts if possible in Studio.", _legacyParts);
            }

            if (_missingParts.Count > 0)
            {
                errors.Add("The following parts have no transformation in ldraw.xml translation file. Use alternative parts if possible in Studio, or add them manually.", _missingParts);
            }

            return errors;
        }

        // Brick uuid -> bone data
        private Dictionary<string, List<string>> uuidToFlexDataDic = new Dictionary<string, List<string>>();


        #region LDraw to LEGO Converting Methods

        /// <summary>
        /// One output brick. A submodel placement also gets a Brick, with only ldrawPart and
        /// subModelPartTransform set and no parts, so it serves as a placeholder in steps and
        /// groups.
        /// </summary>
        private class Brick
        {
            /// <summary>
            /// Assigned only in OutputBrickLXFML; until then it is 0 for every brick.
            /// </summary>
            public int refId;

            public string designID;
            public LDrawPart ldrawPart;
            /// <summary>
            /// The placement transform already converted to LEGO space, used only for submodel
            /// placeholders when their bricks are written.
            /// </summary>
            public UnityEngine.Matrix4x4 subModelPartTransform;
            public List<Part> parts = new List<Part>();
        }

        /// <summary>
        /// One LXFML Part. The materials string has the "color:..." form from GetMaterialIDString,
        /// and a non-empty decoration string is written as its own attribute.
        /// </summary>
        private class Part
        {
            public int refId;

            public string designID;
            public string materialID;
            public string decoration;
            /// <summary>
            /// One bone makes a rigid part; more than one makes a flex part.
            /// </summary>
            public Bone[] bones;
        }

        /// <summary>
        /// One bone of a part, with its transform in LEGO space relative to the enclosing submodel.
        /// OutputBrickLXFML multiplies in the accumulated submodel transform when writing it.
        /// </summary>
        private class Bone
        {
            public int refId;
            public UnityEngine.Matrix4x4 transformation;
        }

        private class SubModelReference
        {
            public UnityEngine.Matrix4x4 transformation;
            public string name;
            public int referenceNumber;
        }

        private class SubModel
        {
            public int refId;

            public string name;
            public LDrawModel ldrawModel;
            public List<Brick> bricks = new List<Brick>();
            public List<SubModelReference> subModelReferences = new List<SubModelReference>();
        }

        private class Step
        {
            public int refId;

            public string name;
            public CameraControlInfo cameraControlInfo;
            public List<Brick> bricks = new List<Brick>();
            public List<SubModel> subModels = new List<SubModel>();
        }

        /// <summary>
        /// Used both for bags and for step groups. A step group's bricks list is the same list
        /// object stored in _serializedStepToBricksDic for that step, so bricks added later appear
        /// in both.
        /// </summary>
        private class Group
        {
            public int refId;

            public string name;
            public List<Brick> bricks = new List<Brick>();
            public List<Group> subGroups = new List<Group>();
        }

        /// <summary>
        /// Resets the per-conversion state. duplicatedWarningCheck and uuidToFlexDataDic are not
        /// touched here, so they carry over between conversions on the same instance;
        /// duplicatedBricksCheckDic is cleared in ParseLDrawFile instead.
        /// </summary>
        private void Clear()
        {
            _currentGroupRefId = 1;
            _currentBrickRefId = 0;
            _currentPartRefId = 0;
            _currentBoneRefId = 0;
            _currentStepRefId = 0;
            _currentSubBuildRefId = 0;

            _serializedStepToBricksDic = new Dictionary<Ins_SerializedLDrawStep, List<Brick>>();
            _serializedStepToFlattenCameraInfo = new Dictionary<Ins_SerializedLDrawStep, CameraControlInfo>();
            _cameraInfoList = new List<CameraControlInfo>();
            _brickGroups = new List<Group>();
            _brickGroupsForBag = new List<Group>();
            _bagsDic = new Dictionary<string, Group>();

            _missingAssemblies = new List<string>();
            _missingDecorations = new List<string>();
            _missingStickers = new List<string>();
            _missingMaterials = new List<string>();
            _legacyMaterials = new List<string>();
            _nonExistingParts = new List<string>();
            _changedParts = new List<string>();
            _legacyParts = new List<string>();
            _missingParts = new List<string>();

            // Filled while bricks are written and read when the Build tree is written, so it must
            // be empty at the start of each run.
            _usedUUIDSet = new HashSet<string>();
            duplicationCheck.Clear();
        }

        private readonly IColorLibrary _colorLibrary;
        private readonly LocalRepository _localRepository;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly IFileSystemService _fileSystemService;
        private readonly ViewportsManager _viewportsManager;
        private readonly string _appFolderPath;

        /// <summary>
        /// Dependencies are stored as given. The application folder path is copied once from
        /// AppDirectory, and the mapping file is looked up under it.
        /// </summary>
        public LDrawConverter_V70(
            IColorLibrary colorLibrary,
            LocalRepository localRepository,
            INewPartsUpdatePathList newPartsUpdatePathList,
            IFileSystemService fileSystemService,
            ViewportsManager viewportsManager,
            AppDirectory appDirectoryPath)
        {
            _colorLibrary = colorLibrary;
            _localRepository = localRepository;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _viewportsManager = viewportsManager;
            _appFolderPath = appDirectoryPath.Path;
        }

        public XmlDocument ConvertLDrawToLXFML(LDrawFile ldrawfile, string name)
        {
            // Clear resets the ref counters and diagnostics, so each conversion numbers from
            // scratch. The mapping is reloaded on every call.
            Clear();
            // Element info is loaded before the mapping is built, because Decoration rows ask
            // PartInfoService for their base molds.
            PartInfoService.Instance.loadElementInfo(null, true, false);
            LoadAndBuildLDrawToLDDMap();
            // Parsing fills all step, brick, group and camera structures; everything written below
            // only reads them, apart from the refIds and UUIDs assigned while bricks are written.
            ParseLDrawFile(ldrawfile);

            XmlDocument doc = new XmlDocument();
            doc.CreateXmlDeclaration("1.0", "UTF-8", "no");
            XmlElement LXFMLNode = doc.CreateElement("LXFML");
            // The legacy LDD format is version 5, the one the LXFML open reads back with the v5 converter.
            LXFMLNode.SetAttribute("versionMajor", LDrawConstants.V5_LXFML_versionMajor);
            LXFMLNode.SetAttribute("versionMinor", "0");
            LXFMLNode.SetAttribute("versionPatch", "0");
            LXFMLNode.SetAttribute("name", name);
            doc.AppendChild(LXFMLNode);

            XmlElement metatNode = doc.CreateElement("Meta");
            LXFMLNode.AppendChild(metatNode);

            XmlElement applicationNode = doc.CreateElement("Application");
            applicationNode.SetAttribute("name", "LDraw Converter");

            // The version comes from the local repository. A null result, or the text "Editor",
            // leads to the fixed "1"/"1" version below.
            VersionInfoForClient versionInfo = _localRepository.getVersionInfo();
            if (versionInfo != null && versionInfo.version.ToString() != "Editor")
            {
                var version = versionInfo.version.ToString();
                // A non-editor version string is expected as "major_minor". A value without "_"
                // throws here.
                var minorVersion = version.Split('_')[1];
                version = version.Split('_')[0];

                applicationNode.SetAttribute("versionMajor", version);
                applicationNode.SetAttribute("versionMinor", minorVersion);
            }
            else
            {
                applicationNode.SetAttribute("versionMajor", "1");
                applicationNode.SetAttribute("versionMinor", "1");
            }

            metatNode.AppendChild(applicationNode);

            // cameras
            XmlElement camerasNode = doc.CreateElement("Cameras");
            LXFMLNode.AppendChild(camerasNode);
            // Cameras are written from the list filled during parsing, in list order.
            OutputCamerasLXFML(doc, camerasNode);

            // bricks
            XmlElement bricksNode = doc.CreateElement("Bricks");
            if (_hasDefaultCameraForBricks)
            {
                // Points at camera refID 0, which is the viewport camera whenever this flag is
                // set.
                bricksNode.SetAttribute("cameraRef", "0");
            }

            LXFMLNode.AppendChild(bricksNode);
            // Bricks must be written before groups, the build and steps, because those read the
            // refIds and UUIDs assigned here.
            OutputBrickLXFML(ldrawfile.SubModels[0], UnityEngine.Matrix4x4.identity, doc, bricksNode, null);

            // Grouping
            XmlElement groupSystemsNode = doc.CreateElement("GroupSystems");
            LXFMLNode.AppendChild(groupSystemsNode);

            XmlElement brickGroupSystemNode = doc.CreateElement("BrickGroupSystem");
            // The named system holds the bag groups. These top-level groups are written without
            // transformation and pivot, because outputExtraInfo is false.
            brickGroupSystemNode.SetAttribute("name", "BOMBags");
            brickGroupSystemNode.SetAttribute("isHierarchical", "true");
            brickGroupSystemNode.SetAttribute("isUnique", "true");
            groupSystemsNode.AppendChild(brickGroupSystemNode);
            OutputGroupLXFML(_brickGroupsForBag, doc, brickGroupSystemNode, false);

            XmlElement subGroupNode2 = doc.CreateElement("BrickGroupSystem");
            subGroupNode2.SetAttribute("isHierarchical", "true");
            subGroupNode2.SetAttribute("isUnique", "true");
            groupSystemsNode.AppendChild(subGroupNode2);
            // The second, unnamed system holds the step groups, with submodel steps nested under
            // the step that placed the submodel.
            OutputGroupLXFML(_brickGroups, doc, subGroupNode2, true);

            // configurations.
            XmlElement configurationsNode = doc.CreateElement("Configurations");
            LXFMLNode.AppendChild(configurationsNode);

            // design
            XmlElement designConfigurationNode = doc.CreateElement("Configuration");
            designConfigurationNode.SetAttribute("type", "design");
            configurationsNode.AppendChild(designConfigurationNode);
            // The Build tree references bricks by UUID, so it can be written only after
            // OutputBrickLXFML has filled _usedUUIDSet.
            OutputConfigurationOfDesignLXFML(ldrawfile.SubModels[0], doc, designConfigurationNode);

            // steps
            XmlElement instructionNode = doc.CreateElement("BuildingInstruction");
            LXFMLNode.AppendChild(instructionNode);

            XmlElement stepsForInstructionNode = doc.CreateElement("Steps");
            // The rotation of the Steps element is fixed; per-step rotations are added in
            // OutputStepLXFML.
            stepsForInstructionNode.SetAttribute("rotation", string.Format("{0},{1},{2}", 0, -90, 0));
            instructionNode.AppendChild(stepsForInstructionNode);
            // Step and SubBuild refIDs are numbered here, in the order the recursion visits the
            // steps.
            OutputStepLXFML(ldrawfile.SubModels[0], doc, stepsForInstructionNode, UnityEngine.Matrix4x4.identity);

            return doc;
        }

        /// <summary>
        /// Part name to every position seen so far in LEGO space; used only to log likely
        /// duplicates.
        /// </summary>
        Dictionary<string, List<Vector3>> duplicatedBricksCheckDic = new Dictionary<string, List<Vector3>>();

        /// <summary>
        /// Writes one Camera element per entry in _cameraInfoList, with the list index as its
        /// refID. Every camera is written as perspective with a fixed field of view, and its
        /// distance is the length from camera to target after scaling.
        /// </summary>
        public void OutputCamerasLXFML(XmlDocument doc, XmlElement parentNode)
        {
            for (int i = 0; i < _cameraInfoList.Count; i++)
            {
                CameraControlInfo cameraInfo = _cameraInfoList[i];
                XmlElement cameraElement = doc.CreateElement("Camera");
                parentNode.AppendChild(cameraElement);

                cameraElement.SetAttribute("refID", i.ToString());
                cameraElement.SetAttribute("orthographic", false.ToString());
                cameraElement.SetAttribute("fieldOfView", "24.6781730652");

                // The camera position is derived from the rotation with zero extra angles; the
                // rotation itself is then replaced below.
                Quaternion rotation = cameraInfo.GetRotation(0, 0, 0);
                // The stored camera distance is scaled by 2.5, then mapped to LEGO space: Y is
                // negated and everything is multiplied by 0.04. The rotation is rebuilt to look
                // from the target toward the camera.
                Vector3 cameraPosition = cameraInfo.GetCameraPosition(rotation) * 2.5f;
                cameraPosition = new Vector3(cameraPosition.x, -cameraPosition.y, cameraPosition.z) * 0.04f;
                Vector3 targetPosition = new Vector3(cameraInfo.TargetPos.x, -cameraInfo.TargetPos.y, cameraInfo.TargetPos.z) * 0.04f;
                rotation = Quaternion.LookRotation((cameraPosition - targetPosition).normalized, Vector3.up);
                // Example: if GetCameraPosition gives (0,0,-100) and the target is the origin,
                // scaling makes (0,0,-250), then (0,0,-10), so distance is 10.
                var orthographicScale = (targetPosition - cameraPosition).magnitude;
                cameraElement.SetAttribute("distance", string.Format(CultureInfo.InvariantCulture, "{0}", orthographicScale));

                var cameraTransformation = Matrix4x4.TRS(cameraPosition, rotation, Vector3.one);
                // The rotation terms snap to 1e-5 and the translation to 1e-8 before being written
                // with six decimals, column by column.
                cameraElement.SetAttribute("transformation",
                        LDrawPrimitive.roundFloat(cameraTransformation.m00, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m10, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m20, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," +
                        LDrawPrimitive.roundFloat(cameraTransformation.m01, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m11, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m21, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," +
                        LDrawPrimitive.roundFloat(cameraTransformation.m02, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m12, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m22, 1e-5f).ToString("F6", CultureInfo.InvariantCulture) + "," +
                        LDrawPrimitive.roundFloat(cameraTransformation.m03, 1e-8f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m13, 1e-8f).ToString("F6", CultureInfo.InvariantCulture) + "," + LDrawPrimitive.roundFloat(cameraTransformation.m23, 1e-8f).ToString("F6", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Collects the element IDs written as itemNos; Clear empties it.
        /// </summary>
        HashSet<string> duplicationCheck = new HashSet<string>();

        /// <summary>
        /// Walks one model level by level. accessPath lists the submodel placements that led here,
        /// and parentCombinedTransform is their product in LDraw space. parentGroup receives this
        /// model's step groups when the model was placed by a parent step.
        /// </summary>
        private void ParseLDrawModel(LDrawFile ldrawFile, LDrawModel model, UnityEngine.Matrix4x4 parentCombinedTransform, List<LDrawPart> accessPath, Group parentGroup = null)
        {
            // first level is steps

            foreach (var step in model.Steps)
            {
                // The key combines the step and the access path, so each placement of a submodel
                // gets its own entries.
                var stepData = new Ins_SerializedLDrawStep(step, accessPath);

                var bricksForCurrentStep = new List<Brick>();
                // Dictionary.Add throws if the same step with the same path is visited twice.
                _serializedStepToBricksDic.Add(stepData, bricksForCurrentStep);

                // A new bag starts for the first step and whenever a "BAG#" or "BAG " step follows
                // a bag that already has bricks. A step whose name matches an earlier bag reuses
                // that bag instead of making a new one.
                if (_brickGroupsForBag.Count == 0 || (!string.IsNullOrEmpty(step.Desc) && (step.Desc.StartsWith("BAG#") || step.Desc.StartsWith("BAG ")) && _brickGroupsForBag[_brickGroupsForBag.Count - 1].bricks.Count != 0))
                {
                    // On a failed lookup, TryGetValue writes null into _currentBag, which the new
                    // Group below then replaces.
                    if (string.IsNullOrEmpty(step.Desc) || !_bagsDic.TryGetValue(step.Desc, out _currentBag))
                    {
                        _currentBag = new Group();

                        _currentBag.refId = _currentGroupRefId++;
                        _currentBag.name = step.Desc;
                        _brickGroupsForBag.Add(_currentBag);

                        if (!string.IsNullOrEmpty(step.Desc))
                        {
                            _bagsDic.Add(step.Desc, _currentBag);
                        }
                    }
                    else
                    {
                        // The earlier bag with this name becomes current again, so its bricks
                        // continue to collect there.
                        Debug.Log("Duplicated step name: " + step.Desc);
                    }
                }

                // Each step becomes a group. Submodel steps nest under the group of the step that
                // placed the submodel.
                var group = new Group();
                // Drawn from the shared group counter, after any new bag made above for this step.
                group.refId = _currentGroupRefId++;
                group.bricks = bricksForCurrentStep;
                if (parentGroup != null)
                {
                    parentGroup.subGroups.Add(group);
                }
                else
                {
                    _brickGroups.Add(group);
                }

                // Null when the step has no item data; the step then gets no flattened camera.
                Ins_StepItemData stepItemData = IStepItemDataService.Instance.GetStepItemData(stepData);

                var cameraInfo = stepItemData?.GetUsedCameraControlInfo();
                if(cameraInfo == null && stepItemData != null)
                {
                    // With no saved camera, a default one is computed, stored back on the step
                    // data, and reused later.
                    cameraInfo = stepItemData.DefaultCameraControlInfo = Ins_RenderTextureWorldExtension.GetCameraControlInfo(stepData, 762, 515, 1, stepItemData.IsForcedTargetPosOffset, false);
                }

                if (cameraInfo != null)
                {
                    // The copy lets the flattened camera be changed without touching the camera
                    // stored on the step data.
                    var flattenCamera = new CameraControlInfo(cameraInfo);
                    flattenCamera.IsOrthographicMode = true;

                    // The target is offset and then taken into root-model space. The zoom is
                    // padded by the ortho scale, the target's distance and the model's bounds so
                    // that the model fits.
                    flattenCamera.TargetPos += stepItemData.TargetPosOffset;
                    flattenCamera.TargetPos = parentCombinedTransform.MultiplyPoint3x4(flattenCamera.TargetPos);

                    // Example: orthographic scale 5, target at (3,4,0) with magnitude 5, and
                    // bounds max with magnitude 10 give a zoom distance of 10 + 5 + 10 = 25.
                    flattenCamera.ZoomDistance = flattenCamera.OrthographicScale * 2f + flattenCamera.TargetPos.magnitude + model.Bounds.max.magnitude;

                    _cameraInfoList.Add(flattenCamera);
                    _serializedStepToFlattenCameraInfo.Add(stepData, flattenCamera);
                }

                var parts = step.SubParts;

                // Per step: the first placement of each submodel, whose camera settings later
                // placements copy.
                Dictionary<LDrawModel, LDrawPart> sourceModelToCameraInfoMap = new Dictionary<LDrawModel, LDrawPart>();

                foreach (var ldrawPart in parts)
                {
                    // Hidden parts get no brick, so they never reach the output or the Build tree.
                    if (ldrawPart.IsHided)
                    {
                        continue;
                    }

                    var fileName = ldrawPart.PartName;
                    if (!string.IsNullOrEmpty(ldrawPart.Model.OriginalFilename))
                    {
                        fileName = ldrawPart.Model.OriginalFilename;
                    }

                    // Example: "3001.dat" gives "3001"; a name without ".dat" is used as it is.
                    var ldrawID = fileName.EndsWith(".dat") ? fileName.Substring(0, fileName.Length - 4) : fileName;

                    // Assemblies are recognized by the model flag or by being listed in the
                    // mapping. Only listed ones are expanded; any other assembly is reported as
                    // missing and, with no parts, is dropped.
                    if (ldrawPart.Model.IsAssembly || _ldrawToAssemblyInfoDic.ContainsKey(fileName))
                    {
                        var brick = new Brick();

                        if (_ldrawToAssemblyInfoDic.ContainsKey(fileName))
                        {
                            // The color's category name becomes the material type, and its LDD
                            // color code becomes the color key for the lookup.
                            if (!GetDesignID(ldrawPart.LDrawColor.CategoryName.ToLower(), ldrawPart.LDrawColor.LDDColorCode.ToString(), fileName, out brick.designID))
                            {
                                brick.designID = ldrawID;
                                _missingAssemblies.Add(ldrawID);
                            }

                            if (_ldrawToLDDAssemblyChildNodesInfoDic.TryGetValue(fileName, out var childNodes))
                            {
                                Matrix4x4 translateMatrix = Matrix4x4.identity;

                                // An assembly without a transform in the mapping keeps the
                                // identity offset.
                                if (!GetTransform(ldrawPart.LDrawColor.CategoryName, ldrawPart.LDrawColor.LDDColorCode.ToString(), fileName, out translateMatrix))
                                {
                                    translateMatrix = Matrix4x4.identity;
                                }

                                foreach (XmlNode childNode in childNodes)
                                {
                                    // Each child node of the mapping adds exactly one rigid part,
                                    // placed by the assembly's own LDraw transform.
                                    AddPartToBrick(brick, childNode, ldrawPart.TransformMatrix, ldrawPart.ColorCode, translateMatrix);
                                }
                            }
                            else
                            {
                                // Sort assembly parts to avoid bugs in some of the assemblies which have mixed rigid & soft parts    //FULCRUM_AND_RACK
                                foreach (var subStep in ldrawPart.Model.Steps)
                                {
                                    // For these assemblies, child primitives are sorted: non-parts
                                    // go last, then shorter design IDs come first, then by ordinal
                                    // text. This fixes a stable rigid/soft order. The sort changes
                                    // the model's own step list in place.
                                    if (fileName.StartsWith(
                                        "bl_973pb") ||          //Triple Roller Pieces
                                        fileName.StartsWith(
                                        "973pb") ||             //Triple Roller Pieces
                                        fileName.StartsWith(
                                        "bl_973c") ||           //Combo Ball Cup
                                        fileName.StartsWith(
                                        "970c") ||              //Combo Ball Cup
                                        fileName.StartsWith(
                                        "bl_970c") ||           //Combo Ball Cup
                                        fileName.StartsWith(
                                        "84133p01") ||          //Compact Track With Reel
                                        fileName.StartsWith(
                                        "3829c01")              //Compact Track With Reel
                                       )
                                    {
                                        subStep.SubPrimitives.Sort(delegate (LDrawPrimitive primitive_a, LDrawPrimitive primitive_b)
                                        {
                                            LDrawPart part_a = primitive_a as LDrawPart;
                                            LDrawPart part_b = primitive_b as LDrawPart;

                                            if (part_a == null)
                                            {
                                                return part_b == null ? 0 : 1;
                                            }

                                            if (part_b == null)
                                            {
                                                return -1;
                                            }

                                            if (part_a == part_b)
                                            {
                                                return 0;
                                            }

                                            string designIDForA = part_a.PartName;
                                            string designIDForB = part_b.PartName;

                                            try
                                            {
                                                // If a lookup throws, the variable keeps whatever
                                                // was written before the throw, which may still be
                                                // the part name.
                                                GetDesignID(part_a.LDrawColor.CategoryName.ToLower(), part_a.LDrawColor.LDDColorCode.ToString(), part_a.PartName, out designIDForA);
                                                GetDesignID(part_b.LDrawColor.CategoryName.ToLower(), part_b.LDrawColor.LDDColorCode.ToString(), part_b.PartName, out designIDForB);
                                            }
                                            catch
                                            {

                                            }


                                            // GetDesignID sets its output to "" before lookup and
                                            // never to null, so a failed lookup sorts as an empty
                                            // ID rather than reaching these null checks.
                                            if (designIDForA == null) return 1;
                                            if (designIDForB == null) return -1;

                                            var length = designIDForA.Length - designIDForB.Length;
                                            // Example: "3001" sorts before "32123" because it is
                                            // shorter. For equal lengths, string.CompareTo
                                            // compares with the current culture's rules.
                                            return length != 0 ? length : designIDForA.CompareTo(designIDForB);
                                        });
                                    }

                                    foreach (var part in subStep.SubParts)
                                    {
                                        // Parts are taken from every sub-step of the assembly's
                                        // model, and each uses the assembly's color as the parent
                                        // color.
                                        AddPartToBrick(brick, part, ldrawPart.TransformMatrix, ldrawPart.ColorCode);
                                    }
                                }
                            }
                        }
                        else
                        {
                            brick.designID = ldrawID;
                            _missingAssemblies.Add(ldrawID);
                        }

                        brick.ldrawPart = ldrawPart;

                        // An assembly that produced no parts is left out of the step and the bag
                        // entirely.
                        if (brick.parts.Count > 0)
                        {
                            bricksForCurrentStep.Add(brick);
                            _currentBag.bricks.Add(brick);
                        }
                        else
                        {
                            Debug.LogWarning("No Mapping Info. for Assembly: " + fileName);
                        }
                    }
                    //FULCRUM_AND_RACK_START
                    else if (ldrawPart.Model.IsFlexibleBrick)
                    {
                        var brick = new Brick();

                        // Flexible bricks keep their LDraw ID as design ID when unmapped, but are
                        // not added to the missing assemblies list.
                        if (!GetDesignID(ldrawPart.LDrawColor.CategoryName.ToLower(), ldrawPart.LDrawColor.LDDColorCode.ToString(), fileName, out brick.designID))
                        {
                            brick.designID = ldrawID;
                        }

                        // The identity parent means the part's own transform alone places it;
                        // AddPartToBrick makes several bones when the mapping has bone offsets.
                        AddPartToBrick(brick, ldrawPart, Matrix4x4.identity, ldrawPart.ColorCode);

                        brick.ldrawPart = ldrawPart;

                        if (brick.parts.Count > 0)
                        {
                            bricksForCurrentStep.Add(brick);
                            _currentBag.bricks.Add(brick);
                        }
                        else
                        {
                            Debug.LogWarning("No Mapping Info. for flexible brick: " + fileName);
                        }
                    }
                    //FULCRUM_AND_RACK_END
                    else if (!ldrawPart.Model.isSubModel)
                    {
                        var brick = new Brick();

                        // On a miss, AddPartToBrick below also fails and records the part as
                        // missing, so the brick ends up with no parts.
                        if (!GetDesignID(ldrawPart.LDrawColor.CategoryName.ToLower(), ldrawPart.LDrawColor.LDDColorCode.ToString(), fileName, out brick.designID))
                        {
                            brick.designID = ldrawID;
                        }

                        // Ordinary parts are placed by their own transform, relative to the model
                        // being walked.
                        AddPartToBrick(brick, ldrawPart, UnityEngine.Matrix4x4.identity, ldrawPart.ColorCode);

                        brick.ldrawPart = ldrawPart;

                        if (brick.parts.Count > 0)
                        {
                            bricksForCurrentStep.Add(brick);
                            _currentBag.bricks.Add(brick);
                        }
                        else
                        {
                            Debug.LogWarning("No Mapping Info.: " + fileName);
                        }
                    }
                    else
                    {
                        // Repeated placements of the same submodel within one step copy the first
                        // placement's camera settings, so every copy renders alike.
                        if (sourceModelToCameraInfoMap.ContainsKey(ldrawPart.Model))
                        {
                            CopyCameraInfoTo(accessPath, sourceModelToCameraInfoMap[ldrawPart.Model], ldrawPart);
                        }
                        else
                        {
                            sourceModelToCameraInfoMap.Add(ldrawPart.Model, ldrawPart);
                        }

                        Brick brick = new Brick();
                        brick.ldrawPart = ldrawPart;
                        bricksForCurrentStep.Add(brick);
                        // The placement is stored converted to LEGO space, ready for
                        // OutputBrickLXFML to chain it with the transforms of enclosing submodels.
                        brick.subModelPartTransform = GetLEGOTransformFromLDrawTransform(ldrawPart.TransformMatrix);

                        // handle submodels, need to recursive way.
                        List<LDrawPart> subParts = new List<LDrawPart>();
                        // A new list is built for each placement, so the recursion never changes
                        // the caller's path.
                        if (accessPath != null) subParts.AddRange(accessPath);
                        subParts.Add(ldrawPart);

                        // Bricks and steps are keyed by the step together with the access path of
                        // placing parts. This lets the same submodel placed twice produce separate
                        // entries.
                        ParseLDrawModel(ldrawFile, ldrawPart.Model, parentCombinedTransform * ldrawPart.TransformMatrix, subParts, group);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the LEGO design ID for an LDraw ID. Callers use the false result to fall back to
        /// the LDraw ID itself.
        /// </summary>
        private bool GetDesignID(string materialType, string colorCode, string ldrawID, out string designID)
        {
            // Only the material type is lowercased. Color codes are matched exactly as given.
            materialType = materialType.ToLower();

            // A failed TryGetValue on an inner table resets designID to null, so after a false
            // return the output is "" only when none of the keys had a table.
            designID = "";

            // Lookup order is color code first, then material type, then the "" ("to_lego")
            // catch-all. GetDecorationID and GetTransform check the material type before the color
            // code, so the two lookups can differ when both keys match.
            if (_ldrawBrickToLEGOBrickDic.TryGetValue(colorCode, out var innerDic) && innerDic.TryGetValue(ldrawID, out designID))
            {
                return true;
            }

            if (_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out innerDic) && innerDic.TryGetValue(ldrawID, out designID))
            {
                return true;
            }

            materialType = "";

            if (_ldrawBrickToLEGOBrickDic.TryGetValue(materialType, out innerDic) && innerDic.TryGetValue(ldrawID, out designID))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same three-step search as GetTransform, returning the pair of LEGO design ID and
        /// decoration ID. On a miss the pair is default, with both parts null.
        /// </summary>
        private bool GetDecorationID(string materialType, string colorCode, string ldrawID, out KeyValuePair<string, string> decoInfo)
        {
            materialType = materialType.ToLower();

            decoInfo = default(KeyValuePair<string, string>);

            if (_ldrawBrickToLEGODecorationBrickDic.TryGetValue(materialType, out var innerDic) && innerDic.TryGetValue(ldrawID, out decoInfo))
            {
                return true;
            }

            if (_ldrawBrickToLEGODecorationBrickDic.TryGetValue(colorCode, out innerDic) && innerDic.TryGetValue(ldrawID, out decoInfo))
            {
                return true;
            }

            materialType = "";

            if (_ldrawBrickToLEGODecorationBrickDic.TryGetValue(materialType, out innerDic) && innerDic.TryGetValue(ldrawID, out decoInfo))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the mapping's correction matrix for an LDraw ID. A failed inner TryGetValue
        /// leaves transform as the default all-zero matrix, which is why callers set identity
        /// themselves on a false return.
        /// </summary>
        private bool GetTransform(string materialType, string colorCode, string ldrawID, out UnityEngine.Matrix4x4 transform)
        {
            materialType = materialType.ToLower();

            transform = UnityEngine.Matrix4x4.identity;

            if (_ldrawBrickToTransformationDic.TryGetValue(materialType, out var outDic) && outDic.TryGetValue(ldrawID, out transform))
            {
                return true;
            }

            if (_ldrawBrickToTransformationDic.TryGetValue(colorCode, out outDic) && outDic.TryGetValue(ldrawID, out transform))
            {
                return true;
            }

            materialType = "";

            if (_ldrawBrickToTransformationDic.TryGetValue(materialType, out outDic) && outDic.TryGetValue(ldrawID, out transform))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives every top-level step of toPart's submodel the camera used by the same step under
        /// fromPart. Both access paths share the parent path and differ only in their last
        /// placement.
        /// </summary>
        private void CopyCameraInfoTo(List<LDrawPart> parentAccessPath, LDrawPart fromPart, LDrawPart toPart)
        {
            var model = fromPart.Model;

            List<LDrawPart> fromSubParts = new List<LDrawPart>();
            if (parentAccessPath != null) fromSubParts.AddRange(parentAccessPath);
            fromSubParts.Add(fromPart);

            List<LDrawPart> toSubParts = new List<LDrawPart>();
            if (parentAccessPath != null) toSubParts.AddRange(parentAccessPath);
            toSubParts.Add(toPart);

            foreach (var step in model.Steps)
            {
                var stepDataFrom = new Ins_SerializedLDrawStep(step, fromSubParts);
                var stepDataTo = new Ins_SerializedLDrawStep(step, toSubParts);

                Ins_StepItemData stepItemDataFrom = IStepItemDataService.Instance.GetStepItemData(stepDataFrom);
                Ins_StepItemData stepItemDataTo = IStepItemDataService.Instance.GetStepItemData(stepDataTo);

                // Null when the file has no instruction data (made in instruction mode): no camera to copy.
                if (stepItemDataTo != null)
                    stepItemDataTo.DefaultCameraControlInfo = stepItemDataFrom.GetUsedCameraControlInfo();
            }
        }

        /// <summary>
        /// Example: Studio position (25, -50, 10) becomes (1, 2, 0.4).
        /// </summary>
        private Vector3 GetLEGOPosFromStudioPos(Vector3 pos)
        {
            return new Vector3(pos.x * 0.04f, -pos.y * 0.04f, pos.z * 0.04f);
        }

        /// <summary>
        /// Converts an LDraw placement into a LEGO one with rotation and translation only; the
        /// scale is always set to one.
        /// </summary>
        private UnityEngine.Matrix4x4 GetLEGOTransformFromLDrawTransform(UnityEngine.Matrix4x4 transform)
        {
            // The rotation is rebuilt with the Z row and column negated, and then the quaternion's
            // X is negated below. Together these take the LDraw rotation into the LEGO handedness;
            // changing one without the other mirrors every part.
            Matrix4x4 m = new Matrix4x4(new Vector4(transform.m00, transform.m01, -transform.m02, 0),
                                        new Vector4(transform.m10, transform.m11, -transform.m12, 0),
                                        new Vector4(-transform.m20, -transform.m21, transform.m22, 0),
                                        new Vector4(0, 0, 0, 1));

            Quaternion q = m.rotation;
            q.x *= -1;

            // LDraw is Y-down with its own units; LEGO space is Y-up, so translation is scaled by
            // 0.04 and Y is negated. The Z term negates twice, so Z keeps its sign. Example: LDraw
            // (25, -50, 10) becomes (1, 2, 0.4).
            Matrix4x4 transform_t = Matrix4x4.TRS(new Vector4(transform.m03 * 0.04f, transform.m13 * -0.04f, -transform.m23 * -0.04f, 1), q, Vector3.one);

            return transform_t;
        }

        private void ParseLDrawFile(LDrawFile ldrawFile)
        {
            // The duplicate log starts empty for each file.
            duplicatedBricksCheckDic.Clear();

            _hasDefaultCameraForBricks = false;

            // The current viewport camera, when one exists, is camera 0. Bricks reference it
            // through cameraRef="0", which is why step cameras are appended after it.
            if (_viewportsManager.CurrentViewport != null)
            {
                CameraControlInfo camData = new CameraControlInfo();
                _viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(camData);
                _cameraInfoList.Add(camData);
                _hasDefaultCameraForBricks = true;
            }

            // Step data must be rebuilt for this file before parsing, since ParseLDrawModel reads
            // each step's camera from this service.
            IStepItemDataService.Instance.Rebuild(ldrawFile);

            // SubModels[0] is taken as the main model, and its walk starts with no access path and
            // no parent group.
            ParseLDrawModel(ldrawFile, ldrawFile.SubModels[0], UnityEngine.Matrix4x4.identity, null);
        }

        /// <summary>
        /// Builds the materials attribute for a part. The multi-color table is searched with
        /// ldrawID exactly as passed; AddPartToBrick passes a name ending in ".dat".
        /// </summary>
        private string GetMaterialIDString(string ldrawID, int ldrawColorCode, int parentLDrawColorCode)
        {
            // Code 16 is LDraw's inherited color, so it takes the parent's code. If the library
            // has no entry for the code, the raw LDraw number is written as the LEGO color ID.
            if (ldrawColorCode == 16)
            {
                ldrawColorCode = parentLDrawColorCode;
            }

            string materialIDStr;
            string legoColorID;
            int ldrawCode = ldrawColorCode;
            // A color missing from the library leaves the LDraw number itself as the LEGO color.
            if (_colorLibrary.GetStudioColorForLDrawCode(ldrawColorCode) != null)
            {
                legoColorID = _colorLibrary.GetStudioColorForLDrawCode(ldrawColorCode).LDDColorCode.ToString();
            }
            else
            {
                legoColorID = ldrawCode.ToString();
            }

            List<string[]> materialsStrList = null;

            if (_ldrawBrickToLEGOBrickMultiColorPartMaterialsDic.TryGetValue(ldrawID, out materialsStrList))
            {
                string[] materialsStrList2 = new string[materialsStrList.Count];
                for (int i = 0; i < materialsStrList.Count; i++)
                {
                    string[] materialsStrList_i = new string[materialsStrList[i].Length];
                    for (int j = 0; j < materialsStrList[i].Length; j++)
                    {
                        // Empty slots in the multi-color mapping are filled with the part's color.
                        // Example: mapping ":0,26" with color 21 gives "21:0,26".
                        if (string.IsNullOrEmpty(materialsStrList[i][j]))
                        {
                            materialsStrList_i[j] = legoColorID;
                        }
                        else
                        {
                            materialsStrList_i[j] = materialsStrList[i][j];
                        }
                    }
                    materialsStrList2[i] = string.Join(":", materialsStrList_i);
                }
                materialIDStr = string.Join(",", materialsStrList2);
            }
            else
            {
                // A part with no multi-color mapping gets one material, "<color>:0".
                materialIDStr = legoColorID + ":0";
            }

            return materialIDStr;
        }

        /// <summary>
        /// Same result shape as the other overload, but the materials come from an assembly child
        /// node in the mapping and empty slots take the parent's color. Example: ":0" with a parent
        /// whose library LDD color is 21 gives "21:0".
        /// </summary>
        private string GetMaterialIDString(string materialsStr, int parentLDrawColorCode)
        {
            string materialIDStr;
            string legoColorID;
            int ldrawColorCode = parentLDrawColorCode;
            int ldrawCode = ldrawColorCode;
            if (_colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode) != null)
            {
                legoColorID = _colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode).LDDColorCode.ToString();
            }
            else
            {
                legoColorID = ldrawCode.ToString();
            }

            List<string[]> materialsStrList = new List<string[]>();
            // Splitting the text here mirrors how Transformation rows are split when the mapping
            // loads.
            string[] materialsStrArray = materialsStr.Split(',');
            foreach (string materialStr in materialsStrArray)
            {
                materialsStrList.Add(materialStr.Split(':'));
            }

            string[] materialsStrList2 = new string[materialsStrList.Count];
            for (int i = 0; i < materialsStrList.Count; i++)
            {
                string[] materialsStrList_i = new string[materialsStrList[i].Length];
                for (int j = 0; j < materialsStrList[i].Length; j++)
                {
                    if (string.IsNullOrEmpty(materialsStrList[i][j]))
                    {
                        materialsStrList_i[j] = legoColorID;
                    }
                    else
                    {
                        materialsStrList_i[j] = materialsStrList[i][j];
                    }
                }
                materialsStrList2[i] = string.Join(":", materialsStrList_i);
            }
            materialIDStr = string.Join(",", materialsStrList2);

            return materialIDStr;
        }

        /// <summary>
        /// Adds one Part to the brick and returns true, or records the part as missing and returns
        /// false without adding anything.
        /// </summary>
        private bool AddPartToBrick(Brick brick, LDrawPart ldrawPart, Matrix4x4 parentTransformation, int parentLDrawColorCode)
        {
            // The model's original file name is preferred over the part name, for the mapping
            // lookup.
            string fileName = ldrawPart.PartName;

            if (!string.IsNullOrEmpty(ldrawPart.Model.OriginalFilename))
            {
                fileName = ldrawPart.Model.OriginalFilename;
            }

            string designID = "";

            // This assumes fileName ends in a four-character extension such as ".dat". A name
            // shorter than four characters throws here.
            string ldrawID = fileName.Substring(0, fileName.Length - 4);

            // Color code 16 means "inherit the parent's color", so the parent's library color is
            // used. If the library has no color for the parent code, this line throws.
            string colorCode = ldrawPart.ColorCode == 16 ? _colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode).LDDColorCode.ToString() : ldrawPart.LDrawColor.LDDColorCode.ToString();
            // Category name and color code both come from the same library color, so the material
            // type and color key stay consistent for the lookups below.
            string materialType = ldrawPart.ColorCode == 16 ? _colorLibrary.GetStudioColorForLDrawCode(parentLDrawColorCode).CategoryName : ldrawPart.LDrawColor.CategoryName;
  
            // On a failed lookup, the ID is tested for decoration ("p..." suffix) and sticker
            // ("d<digits>") patterns only to sort the report. The part is still dropped and
            // recorded as missing.
            if (!GetDesignID(materialType, colorCode, fileName, out designID))
            {
                // Regex.Split with a capturing group returns more than one element only when the
                // pattern matches. Example: "3001p01" splits into ["3001", "p01", ""], which has
                // length 3.
                string[] s = Regex.Split(ldrawID, "(p[a-z]*[0-9]*)");
                if (s.Length > 1)
                {
                    _missingDecorations.Add(ldrawID);
                }

                // The sticker test runs on the text before any decoration match, so a "d<digits>"
                // that appears after a "p" suffix is not counted.
                string[] t = Regex.Split(s[0], "(d[0-9]+)");
                if (t.Length > 1)
                {
                    _missingStickers.Add(ldrawID);
                }

                designID = ldrawID;
                fileName = designID + ".dat";
                // The raw part name is recorded, not the stripped ID; MissingPartInfoList relies
                // on this form.
                _missingParts.Add(ldrawPart.PartName);
                return false;
            }

            // From here on the name always ends in ".dat", which is the form the material,
            // decoration, transform and flex tables are searched with.
            if (!fileName.EndsWith(".dat"))
                fileName += ".dat";

            // The part's own color code is passed; code 16 is swapped for the parent's inside
            // GetMaterialIDString.
            string materialIDStr = GetMaterialIDString(fileName, ldrawPart.ColorCode, parentLDrawColorCode);
            string decoString = "";

            KeyValuePair<string, string> decoInfo;
            // A decoration mapping replaces the design ID with its LEGO base, and the decoration
            // string is prefixed to the full material string. Example: decoration "123" with
            // materials "21:0" gives "123:21:0".
            if (GetDecorationID(materialType, colorCode, fileName, out decoInfo))
            {
                designID = decoInfo.Key;
                decoString = decoInfo.Value + ":" + materialIDStr;
            }

            Matrix4x4 final = Matrix4x4.identity;
            // Decoration and transform use the same material type and color key as the design ID
            // lookup above.
            if (!GetTransform(materialType, colorCode, fileName, out final))
            {
                final = Matrix4x4.identity;
            }

            int numOfBone = 0;
            Vector3[] bonePositionOffsets;
            // Flexible lookups are keyed by the .dat file name only, with no material type. With N
            // offsets, N+1 bones are made.
            if (!_ldrawBrickToLEGOFlexibleBrickDic.TryGetValue(fileName, out bonePositionOffsets))
            {
                numOfBone = 1;
            }
            else
            {
                numOfBone = bonePositionOffsets.Length + 1;
            }

            // decoString stays "" unless a decoration matched, and an empty decoration is not
            // written to the output.
            Part p = new Part() { designID = designID, decoration = decoString, materialID = materialIDStr };
            p.bones = new Bone[numOfBone];

            if (numOfBone == 1)
            {
                // Rigid parts compose the parent and part transform in LDraw space before
                // conversion. The mapping's correction matrix is applied last, in LEGO local
                // space.
                p.bones[0] = new Bone() { transformation = GetLEGOTransformFromLDrawTransform(parentTransformation * ldrawPart.TransformMatrix) * final };
            }
            else
            {
                Vector3 posOffset = Vector3.zero;
                // Each bone sits at the sum of all earlier offsets along the mapping's axis.
                // Example: offsets (0,0,0), (5.5,0,0), (5.5,0,0) give bones at 0, 0, 5.5 and 11.
                // This path ignores parentTransformation.
                for (int i = 0; i < numOfBone; i++)
                {
                    p.bones[i] = new Bone() { transformation = GetLEGOTransformFromLDrawTransform(ldrawPart.TransformMatrix) * final * Matrix4x4.TRS(posOffset, Quaternion.identity, Vector3.one) };
                    if (i != numOfBone - 1)
                    {
                        posOffset += bonePositionOffsets[i];
                    }
                }
            }

            brick.parts.Add(p);
            return true;
        }

        /// <summary>
        /// Builds one rigid part from an Assembly child node of the mapping and always returns
        /// true. The node must have designID and materials attributes and a first child with a
        /// transformation attribute, or reading them throws.
        /// </summary>
        private bool AddPartToBrick(Brick brick, XmlNode childNode, Matrix4x4 parentTransformation, int parentLDrawColorCode, Matrix4x4 offsetTransformation)
        {
            string designID = childNode.Attributes["designID"].Value;
            // The parent color fills every empty slot of the child's materials; there is no
            // multi-color lookup for assembly children.
            string materialIDStr = GetMaterialIDString(childNode.Attributes["materials"].Value, parentLDrawColorCode);
            string decoString = "";
            int numOfBone = 1;

            // This reads the first child element's "transformation" as 12 comma-separated floats,
            // in column order m00,m10,m20,m01,...,m23. Fewer than 12 values throws.
            string str = childNode.FirstChild.Attributes["transformation"].Value;
            Debug.Log(str ?? "");

            string[] valueStrArray = str.Split(',');

            // Starts from identity, so the bottom row stays (0,0,0,1) while the 12 parsed values
            // fill the rotation and translation.
            Matrix4x4 final = Matrix4x4.identity;
            // float.Parse uses the invariant culture here, the same culture used when bones are
            // written.
            final.m00 = float.Parse(valueStrArray[0], CultureInfo.InvariantCulture);
            final.m10 = float.Parse(valueStrArray[1], CultureInfo.InvariantCulture);
            final.m20 = float.Parse(valueStrArray[2], CultureInfo.InvariantCulture);

            final.m01 = float.Parse(valueStrArray[3], CultureInfo.InvariantCulture);
            final.m11 = float.Parse(valueStrArray[4], CultureInfo.InvariantCulture);
            final.m21 = float.Parse(valueStrArray[5], CultureInfo.InvariantCulture);

            final.m02 = float.Parse(valueStrArray[6], CultureInfo.InvariantCulture);
            final.m12 = float.Parse(valueStrArray[7], CultureInfo.InvariantCulture);
            final.m22 = float.Parse(valueStrArray[8], CultureInfo.InvariantCulture);

            final.m03 = float.Parse(valueStrArray[9], CultureInfo.InvariantCulture);
            final.m13 = float.Parse(valueStrArray[10], CultureInfo.InvariantCulture);
            final.m23 = float.Parse(valueStrArray[11], CultureInfo.InvariantCulture);

            Part p = new Part() { designID = designID, decoration = decoString, materialID = materialIDStr };
            p.bones = new Bone[numOfBone];
            // For assembly children, the transformation comes from the mapping XML, which already
            // holds LEGO space. Only the parent goes through the LDraw conversion; the offset is
            // the assembly's own mapping transform.
            p.bones[0] = new Bone() { transformation = GetLEGOTransformFromLDrawTransform(parentTransformation) * offsetTransformation * final };
            brick.parts.Add(p);
            return true;
        }

        //FULCRUM_AND_RACK_START
        private UnityEngine.Matrix4x4[] GetTransformsForFlexibleBrick_SoftAxle(LDrawPart ldrawPart, int numOfBone)
        {
            LDrawPart softAxleStartPart = null;
            LDrawPart softAxleEndPart = null;
            foreach (var childPart in ldrawPart.Model.SubLDrawPartsList)
            {
                // The first end tip found is the start and the last is the end. Fewer than two
                // tips leaves one null, and the loop below then throws.
                if (childPart.PartName.StartsWith("softaxleendtip.dat"))
                {
                    if (softAxleStartPart == null)
                    {
                        softAxleStartPart = childPart;
                    }
                    else
                    {
                        softAxleEndPart = childPart;
                    }
                }
            }

            Matrix4x4[] boneLocalTransform = new Matrix4x4[numOfBone];

            float t = 0;
            Vector3 pos_pre = Vector3.zero;
            Vector3 pos_forward_prv = Vector3.zero;
            Vector3 pos_forward = Vector3.zero;


            // A copy is reversed, so the model's own control point list keeps its order.
            var ff = new List<Vector3>(ldrawPart.Model.ControlPointPositionForFlexiblePart);
            ff.Reverse();
            Vector3[] bonePositions = new Vector3[numOfBone];
            Vector3 p = Vector3.zero;
            for (int i = 0; i < numOfBone; i++)
            {
                if (i == 0)
                {
                    p = softAxleEndPart.Position;
                }
                else if (i == numOfBone - 1)
                {
                    p = softAxleStartPart.Position;
                }
                else
                {
                    // Middle bones are spaced evenly along the reversed control-point polyline.
                    // Example: 5 bones over 3 points puts bone 2 at t=1.0, exactly on point 1.
                    t = 1.0f * i / (numOfBone - 1) * (ff.Count - 1);
                    int controlPointIndex = Mathf.FloorToInt(t);
                    int nextControlPointIndex = Mathf.CeilToInt(t);
                    t -= controlPointIndex;

                    p = Vector3.Lerp(ff[controlPointIndex], ff[nextControlPointIndex], t);
                }

                // Every sample, the two tips included, is shifted by the same -30 on X before the
                // chaining below.
                p += new Vector3(-30, 0, 0);

                if (i != 0)
                {
                    // Each bone advances a fixed 20 units at the ends and 10 in between, in the
                    // direction of the sampled curve, so spacing is set by step length rather than
                    // by curve position.
                    Vector3 forwardFirst = (p - pos_pre).normalized * (i == 1 || i == numOfBone - 1 ? 20 : 10);

                    pos_forward = pos_forward_prv + forwardFirst;
                }
                else
                {
                    // The first bone starts the chain exactly at its sampled position; later bones
                    // are placed by steps from it.
                    pos_forward = p;
                }

                pos_pre = p;
                pos_forward_prv = pos_forward;

                bonePositions[i] = pos_forward;
            }

            Matrix4x4 matForLocal = softAxleEndPart.TransformMatrix;
            Vector3 endUpVector = matForLocal.MultiplyVector(Vector3.up);

            for (int i = 0; i < numOfBone; i++)
            {
                if (i == 0)
                {
                    boneLocalTransform[i] = Matrix4x4.TRS(bonePositions[i], softAxleEndPart.Rotation, Vector3.one);
                }
                else if (i == numOfBone - 1)
                {
                    // The last bone takes the first tip's rotation turned 180° about Z.
                    boneLocalTransform[i] = Matrix4x4.TRS(bonePositions[i], softAxleStartPart.Rotation * Quaternion.Euler(0, 0, 180), Vector3.one);
                }
                else
                {
                    // Each middle bone takes the previous bone's rotation, turned by the bend
                    // between the segment coming in and the segment going out.
                    boneLocalTransform[i] = Matrix4x4.TRS(bonePositions[i], Quaternion.FromToRotation(bonePositions[i] - bonePositions[i - 1], bonePositions[i + 1] - bonePositions[i]) * boneLocalTransform[i - 1].rotation, Vector3.one);
                }
            }

            // This matrix applies a -90° turn about Y to every bone, moving positions as well as
            // rotations.
            Matrix4x4 rot180 = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, -90, 0), Vector3.one);

            // compute total length.
            float length = 0;
            for (int i = 0; i < numOfBone; i++)
            {
                boneLocalTransform[i] = rot180 * boneLocalTransform[i];

                Debug.Log($"rotation_{i}: " + boneLocalTransform[i].rotation.eulerAngles.ToString("f2"));


                if (i != 0)
                {
                    length += (boneLocalTransform[i].MultiplyPoint3x4(Vector3.zero) - boneLocalTransform[i - 1].MultiplyPoint3x4(Vector3.zero)).magnitude;
                }
            }

            return boneLocalTransform;
        }
        //FULCRUM_AND_RACK_END
        private void DuplicationCheck(Matrix4x4 combinedParentMatrix, LDrawPart part)
        {
            // Duplicates are detected by part name and a position within 0.1 LEGO units. They are
            // only logged and never removed.
            Vector3 finalPos = combinedParentMatrix.MultiplyPoint3x4(GetLEGOPosFromStudioPos(part.getCenter()));

            string uuid = part.PartName;
            if (duplicatedBricksCheckDic.TryGetValue(uuid, out var innerList))
            {
                foreach (var pos in innerList)
                {
                    if (Vector3.Distance(finalPos, pos) < 0.1f)
                    {
                        // Only the first close match is logged, and the position is still recorded
                        // below.
                        Debug.Log(string.Format("Duplicated brick: {0}, dist={1}, parent Info: {2}, stepIndex: {3}", part.PartName, (finalPos - pos).magnitude, part.ParentStep.ParentModel.ModelName,
                                                                                                                        part.ParentStep.ParentModel.Steps.IndexOf(part.ParentStep) + 1));
                        break;
                    }
                }
            }
            else
            {
                innerList = new List<Vector3>();
                duplicatedBricksCheckDic.Add(uuid, innerList);
            }

            innerList.Add(finalPos);
        }

        /// <summary>
        /// Warning texts already logged. Clear never empties it, so each distinct warning is logged
        /// once for the life of this instance.
        /// </summary>
        HashSet<string>                     duplicatedWarningCheck = new HashSet<string>();

        /// <summary>
        /// Writes Brick elements depth-first in the same step order that ParseLDrawModel used,
        /// entering placeholder bricks recursively. currentTransformation is the product of the
        /// LEGO placement transforms of all enclosing submodels.
        /// </summary>
        private void OutputBrickLXFML(LDrawModel subModel, UnityEngine.Matrix4x4 currentTransformation, XmlDocument doc, XmlElement bricks, List<LDrawPart> accessPath = null)
        {
            foreach (var ldrawStep in subModel.Steps)
            {
                var stepData = new Ins_SerializedLDrawStep(ldrawStep, accessPath);

                // Steps with no stored bricks are logged and skipped; their key did not match one
                // made during parsing.
                if (!_serializedStepToBricksDic.TryGetValue(stepData, out var bricksList))
                {
                    Debug.Log(subModel.ModelName + ", " + subModel.Steps.IndexOf(ldrawStep));
                    continue;
                }

                foreach (var brick in bricksList)
                {
                    if (brick.ldrawPart.Model.IsUserLevelSubModel)
                    {
                        // Handle submodels.

                        List<LDrawPart> subParts = new List<LDrawPart>();
                        if (accessPath != null) subParts.AddRange(accessPath);
                        subParts.Add(brick.ldrawPart);

                        // The submodel's placement is combined with the transform built so far, so
                        // nested bones end up in root-model space.
                        OutputBrickLXFML(brick.ldrawPart.Model, Matrix4x4Utility.CombineMatrix(currentTransformation, brick.subModelPartTransform), doc, bricks, subParts);
                    }
                    else
                    {
                        var xBrick = doc.CreateElement("Brick");
                        // The refID text and the refId field below take the same counter value;
                        // the increment happens only after both are set.
                        xBrick.SetAttribute("refID", _currentBrickRefId.ToString());

                        xBrick.SetAttribute("designID", brick.designID);

                        // The UUID is an MD5 of the access path's part UIDs joined with "-", so
                        // the same part in two submodel placements gets distinct IDs. The Build
                        // section looks these up again in _usedUUIDSet.
                        string uuid = GenerateUUID(brick.ldrawPart, accessPath);

                        xBrick.SetAttribute("uuid", uuid);
                        // Each UUID written here is what OutputBrickToBuildLXFML checks before
                        // adding a reference to the brick.
                        _usedUUIDSet.Add(uuid);

                        DuplicationCheck(currentTransformation, brick.ldrawPart);

                        if (string.IsNullOrEmpty(brick.designID))
                        {
                            Debug.Log(($"ldraw part Name: " + brick.ldrawPart.PartName));
                        }


                        if (string.IsNullOrEmpty(brick.designID))
                        {
                            Debug.Log(brick.ldrawPart.PartName + "(" + brick.ldrawPart.Model.OriginalFilename + "): " + _ldrawBrickToLEGOBrickDic.ContainsKey(brick.ldrawPart.PartName).ToString());
                        }

                        if (brick.ldrawPart.Model.IsBLItem)
                        {
                            // The BrickLink item number and the BrickLink color for the part's
                            // LDraw color select the element whose ID is written as itemNos.
                            var info = PartInfoService.Instance.getElementInfo(brick.ldrawPart.Model.PartInfo?.BLItemNo, _colorLibrary.GetBLColorIdFromLDrawId(brick.ldrawPart.ColorCode));

                            if (info != null)
                            {
                                xBrick.SetAttribute("itemNos", info.ElementId);
                                duplicationCheck.Add(info.ElementId);
                            }
                            else
                            {
                                var warningStr = string.Format("No element ID info.: {0}, {1}, blColor: {2}, lddColor: {3}",
                                                                brick.ldrawPart.PartName,
                                                                brick.ldrawPart.Model.PartInfo?.BLItemNo,
                                                                _colorLibrary.GetBLColorIdFromLDrawId(brick.ldrawPart.ColorCode),
                                                                _colorLibrary.GetStudioColorForLDrawCode(brick.ldrawPart.ColorCode).LDDColorCode);
                                if (!duplicatedWarningCheck.Contains(warningStr))
                                {
                                    Debug.LogWarning(warningStr);
                                    duplicatedWarningCheck.Add(warningStr);
                                }
                            }
                        }

                        // refId is assigned only here, during output. Group and step output read
                        // it later, so this method must run first.
                        brick.refId = _currentBrickRefId++;

                        bricks.AppendChild(xBrick);

                        foreach (Part p in brick.parts)
                        {
                            var xPart = doc.CreateElement("Part");
                            xPart.SetAttribute("refID", _currentPartRefId.ToString());
                            // The field and the attribute share the counter value before it is
                            // incremented.
                            p.refId = _currentPartRefId;
                            _currentPartRefId++;
                            xPart.SetAttribute("designID", p.designID);
                            // Flex parts carry several bones, one Bone element each.
                            if (p.bones.Length == 1)
                            {
                                xPart.SetAttribute("partType", "rigid");
                            }
                            else
                            {
                                xPart.SetAttribute("partType", "flex");
                            }

                            xPart.SetAttribute("materials", p.materialID);

                            if (!string.IsNullOrEmpty(p.decoration))
                            {
                                xPart.SetAttribute("decoration", p.decoration);
                            }

                            xBrick.AppendChild(xPart);

                            // Stored flex data for this UUID replaces the computed bones. The
                            // value between transformation=" and the last quote in each stored
                            // node is copied verbatim.
                            if (uuidToFlexDataDic.TryGetValue(xBrick.GetAttribute("uuid").ToLower(), out var prevNodes))
                            {
                                Debug.Log("Replace Flex elemeent: uuid=" + xBrick.GetAttribute("uuid"));

                                foreach (var node in prevNodes)
                                {
                                    var bone = doc.CreateElement("Bone");
                                    bone.SetAttribute("refID", _currentBoneRefId.ToString());

                                    // Example: for the stored text <Bone transformation="1,0,0"/>,
                                    // the start lands on "1" and the end on the last "0", so
                                    // "1,0,0" is copied.
                                    int startIndex = node.IndexOf("transformation") + "transformation=\"".Length;
                                    int lastIndex = node.LastIndexOf("\"") - 1;
                                    var transformStr = node.Substring(startIndex, lastIndex - startIndex + 1);

                                    bone.SetAttribute("transformation", transformStr);
                                    xPart.AppendChild(bone);
                                    _currentBoneRefId++;
                                }

                                // Only this part's computed bones are skipped; the loop goes on
                                // with the brick's next part.
                                continue;
                            }

                            foreach (var b in p.bones)
                            {
                                // Bones are written column-major (m00,m10,m20,...,m23) using the
                                // invariant culture.
                                var accTransform = currentTransformation * b.transformation;
                                var xBone = doc.CreateElement("Bone");
                                xBone.SetAttribute("refID", _currentBoneRefId.ToString());

                                xBone.SetAttribute("transformation", accTransform.m00.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m10.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m20.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m01.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m11.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m21.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m02.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m12.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m22.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m03.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m13.ToString(CultureInfo.InvariantCulture) + "," + accTransform.m23.ToString(CultureInfo.InvariantCulture));
                                xPart.AppendChild(xBone);
                                _currentBoneRefId++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one Group element per group with the refIds of its real bricks, then recurses
        /// into subgroups. Nested groups always get transformation and pivot, whatever the caller
        /// passed.
        /// </summary>
        private void OutputGroupLXFML(List<Group> brickGroups, XmlDocument doc, XmlElement parentGroup, bool outputExtraInfo = true)
        {
            foreach (var g in brickGroups)
            {
                List<string> brickRefIDs = new List<string>();
                for (int i = 0; i < g.bricks.Count; i++)
                {
                    // Submodel placeholder bricks have no refId of their own and are left out of
                    // brickRefs.
                    if (!g.bricks[i].ldrawPart.Model.IsUserLevelSubModel)
                    {
                        brickRefIDs.Add(g.bricks[i].refId.ToString());
                    }
                }

                var group = doc.CreateElement("Group");
                group.SetAttribute("refID", g.refId.ToString());
                if (outputExtraInfo)
                {
                    group.SetAttribute("transformation", "1,0,0,0,1,0,0,0,1,0,0,0");
                    group.SetAttribute("pivot", "0,0,0");
                }

                // A group with only submodel placeholders gets an empty brickRefs value but is
                // still written.
                string brickIDsStr = string.Join(",", brickRefIDs.ToArray());
                group.SetAttribute("brickRefs", brickIDsStr);

                parentGroup.AppendChild(group);

                if (g.subGroups.Count > 0)
                {
                    OutputGroupLXFML(g.subGroups, doc, group, true);
                }
            }
        }

        /// <summary>
        /// Writes one Step per LDraw step, depth-first, and turns each submodel placement into a
        /// SubBuild holding that submodel's steps. Step and SubBuild refIDs come from counters that
        /// keep running across the whole recursion.
        /// </summary>
        private void OutputStepLXFML(LDrawModel subModel, XmlDocument doc, XmlElement parentNode, UnityEngine.Matrix4x4 parentCombiledMatrix, List<LDrawPart> accessPath = null)
        {
            foreach (var ldrawStep in subModel.Steps)
            {
                var stepData = new Ins_SerializedLDrawStep(ldrawStep, accessPath);

                // The step has no flattened camera when no step data or camera was found during
                // parsing; camData stays null then.
                _serializedStepToFlattenCameraInfo.TryGetValue(stepData, out var camData);

                XmlElement stepElement = doc.CreateElement("Step");
                if (!string.IsNullOrEmpty(ldrawStep.Desc))
                {
                    stepElement.SetAttribute("name", ldrawStep.Desc);
                }

                stepElement.SetAttribute("refID", _currentStepRefId.ToString());


                if (camData != null)
                {
                    // The stored model rotations are in radians and are turned into degrees for
                    // Quaternion.Euler.
                    UnityEngine.Quaternion targetAngle = Quaternion.Euler(Mathf.Rad2Deg * camData.RotationForModelX, Mathf.Rad2Deg * camData.RotationForModelY, Mathf.Rad2Deg * camData.RotationForModelZ) * parentCombiledMatrix.inverse.rotation;

                    var rot = targetAngle.eulerAngles;
                    // Only the very first step gets the "standard" camera type when it has camera
                    // data.
                    if (_currentStepRefId == 0)
                    {
                        stepElement.SetAttribute("cameraType", "standard");
                    }
                    // The step camera rotation is expressed relative to the enclosing submodel, by
                    // cancelling the parent rotation, and then mapped to LEGO axes with a -90° Y
                    // shift.
                    stepElement.SetAttribute("rotation", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", -rot.x, rot.y - 90, -rot.z));

                    var center = camData.TargetPos;
                    // The pivot is the camera target mapped to LEGO axes, with Y negated and all
                    // values scaled by 0.04.
                    stepElement.SetAttribute("pivot", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", center.x * 0.04f, -center.y * 0.04f, center.z * 0.04f));
                }
                else
                {
                    stepElement.SetAttribute("cameraType", "standard");
                }

                parentNode.AppendChild(stepElement);
                _currentStepRefId++;

                if (_serializedStepToBricksDic.TryGetValue(stepData, out var bricks))
                {
                    foreach (var b in bricks)
                    {
                        if (b.ldrawPart.Model.IsUserLevelSubModel)
                        {
                            // Handle submodels, need to recursive way.
                            XmlElement subBuildElement = doc.CreateElement("SubBuild");
                            subBuildElement.SetAttribute("refID", _currentSubBuildRefId.ToString());
                            stepElement.AppendChild(subBuildElement);
                            _currentSubBuildRefId++;

                            List<LDrawPart> subParts = new List<LDrawPart>();
                            if (accessPath != null) subParts.AddRange(accessPath);
                            subParts.Add(b.ldrawPart);

                            // The placement is chained in LDraw space, unlike brick output, which
                            // uses the converted LEGO transforms.
                            OutputStepLXFML(b.ldrawPart.Model, doc, subBuildElement, parentCombiledMatrix * b.ldrawPart.TransformMatrix, subParts);
                        }
                        else
                        {
                            XmlElement inElement = doc.CreateElement("In");
                            // References the refId set in OutputBrickLXFML, which must therefore
                            // have run before this method.
                            inElement.SetAttribute("brickRef", b.refId.ToString());
                            stepElement.AppendChild(inElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the root Build element and recurses into user-level submodels. The root UUID is
        /// hashed from "MainModel-" plus the model name rather than from a part.
        /// </summary>
        private void OutputConfigurationOfDesignLXFML(LDrawModel model, XmlDocument doc, XmlNode parentNode)
        {
            XmlElement buildElement = doc.CreateElement("Build");

            parentNode.AppendChild(buildElement);
            buildElement.SetAttribute("uuid", GenerateUUID("MainModel-" + model.ModelName));
            buildElement.SetAttribute("name", model.ModelName);
            // Only the model's own child parts are visited here; nested children are handled by
            // the part overload below.
            foreach (var child in model.SubLDrawPartsList)
            {
                if (child.Model.IsUserLevelSubModel)
                {
                    List<LDrawPart> subParts = new List<LDrawPart>();
                    subParts.Add(child);

                    // Top-level submodels start a fresh access path that holds only this child,
                    // which matches the paths used for brick UUIDs.
                    OutputConfigurationOfDesignLXFML(child, doc, buildElement, subParts);
                }
                else
                {
                    OutputBrickToBuildLXFML(child, doc, buildElement);
                }
            }
        }

        /// <summary>
        /// Adds a reference to one written brick, using the UUID rule that OutputBrickLXFML used
        /// for it.
        /// </summary>
        private void OutputBrickToBuildLXFML(LDrawPart part, XmlDocument doc, XmlNode parentNode, List<LDrawPart> accessPath = null)
        {
            var uuid = GenerateUUID(part, accessPath);

            // Parts that were never written as bricks (hidden, unmapped or empty) are skipped, so
            // Build never points at a missing brick.
            if (!_usedUUIDSet.Contains(uuid))
            {
                return;
            }

            XmlElement buildElement = doc.CreateElement("Brick");
            parentNode.AppendChild(buildElement);
            buildElement.SetAttribute("brickRef", uuid);
        }

        /// <summary>
        /// Writes a nested Build for one submodel placement. Its UUID is hashed from the access
        /// path that already ends with this placement.
        /// </summary>
        private void OutputConfigurationOfDesignLXFML(LDrawPart submodelPart, XmlDocument doc, XmlNode parentNode, List<LDrawPart> accessPath)
        {
            XmlElement buildElement = doc.CreateElement("Build");

            parentNode.AppendChild(buildElement);
            buildElement.SetAttribute("uuid", GenerateUUID(submodelPart, accessPath));
            buildElement.SetAttribute("name", submodelPart.PartName);
            foreach (var child in submodelPart.Model.SubLDrawPartsList)
            {
                if (child.Model.IsUserLevelSubModel)
                {
                    List<LDrawPart> subParts = new List<LDrawPart>(accessPath);
                    subParts.Add(child);

                    OutputConfigurationOfDesignLXFML(child, doc, buildElement, subParts);
                }
                else
                {
                    // Children are looked up with the path that leads to this placement, the same
                    // path their bricks were written with.
                    OutputBrickToBuildLXFML(child, doc, buildElement, accessPath);
                }
            }
        }

        /// <summary>
        /// UUIDs of every brick written in the current conversion; Clear replaces the set.
        /// </summary>
        HashSet<string> _usedUUIDSet;

        /// <summary>
        /// One MD5 instance is reused for every hash, so calls must not overlap across threads.
        /// </summary>
        private readonly MD5 _md5 = MD5.Create();

        /// <summary>
        /// Example: path [A, B] and part C hash the text "A-B-C". A null UID counts as "", and with
        /// no path the part's UID is hashed alone.
        /// </summary>
        private string GenerateUUID(LDrawPart part, List<LDrawPart> accessPath = null)
        {
            var accessPathStr = accessPath != null
                ? string.Join("-", accessPath.Select(p => p.UID ?? "")) + "-" + part.UID
                : (part.UID ?? "");

            string uniqueUUID = accessPathStr;

            return GenerateUUID(uniqueUUID);
        }

        private string GenerateUUID(string stringForGeneratingUUID)
        {
            // Encoding.ASCII replaces each non-ASCII character with '?' before hashing, and the
            // digest is then written as lowercase hex.
            string uuid = ToHex(_md5.ComputeHash(Encoding.ASCII.GetBytes(stringForGeneratingUUID)), false);

            // The 32 hex digits are grouped 8-4-4-4-12 in the GUID layout. Example:
            // "0123456789abcdef0123456789abcdef" becomes "01234567-89ab-cdef-0123-456789abcdef".
            uuid = uuid.Substring(0, 8) + "-" + uuid.Substring(8, 4) + "-" + uuid.Substring(12, 4) + "-" + uuid.Substring(16, 4) + "-" + uuid.Substring(20);

            return uuid;
        }

        /// <summary>
        /// Writes two hex digits per byte. Example: bytes 0x0A and 0xFF give "0aff", or "0AFF" in
        /// upper case.
        /// </summary>
        private static string ToHex(byte[] bytes, bool upperCase)
        {
            StringBuilder result = new StringBuilder(bytes.Length * 2);

            for (int i = 0; i < bytes.Length; i++)
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));

            return result.ToString();
        }

        #endregion

        #region MethodsForPublicInterface

        /// <summary>
        /// Each out list is built fresh from the diagnostics of the latest conversion, with design
        /// IDs looked up in the current catch-all table.
        /// </summary>
        public void GetMissingPartsInfoFromLastConversion(
            out List<PartInfo> nonExistingPartInfoList,
            out List<PartInfo> missingPartInfoList,
            out List<PartInfo> missingAssemblyInfoList,
            out List<PartInfo> missingDecorationsInfoList,
            out List<PartInfo> missingStickersInfoList)
        {

            nonExistingPartInfoList = NonExistingPartInfoList;
            missingPartInfoList = MissingPartInfoList;
            missingAssemblyInfoList = MissingAssemblyInfoList;
            missingDecorationsInfoList = MissingDecorationsInfoList;
            missingStickersInfoList = MissingStickersInfoList;
        }

        /// <summary>
        /// Bag name to bag group, so a step that repeats an earlier bag name adds to that bag
        /// again. Clear replaces it with an empty dictionary.
        /// </summary>
        private Dictionary<string, Group> _bagsDic;
        /// <summary>
        /// The bag that receives every brick added in ParseLDrawModel. It is always set at the
        /// first step, because the bag list is empty then.
        /// </summary>
        private Group _currentBag;

        #endregion
    }
}
