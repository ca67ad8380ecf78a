/*
 * Converts an LDD model file, either a zipped .lxf or a plain .lxfml XML file, into the text of an
 * LDraw .ldr model. The constructor calls LoadLdrawXml once. That call fills the lookup
 * dictionaries from ldraw.xml and ExceptionalLDD.txt in the application data directory and in each
 * update subfolder. ConvertLxfToLdr then only reads those dictionaries. For each Part element it
 * picks an LDraw file name, a color code and a correction matrix, combines the matrix with the
 * part's bone transform, and writes one LDraw type-1 line. Transformation and Decoration entries
 * write into the same transform maps, so the order in which files and entries load decides which
 * matrix wins.
 */
using Ionic.Zip;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.DataModel.Info;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using UnityEngine;

namespace LDDToLDrawConvert
{
    public class LDDToLDrawConverter_v5 : ILDDToLDrawConverter
    {
        public const string LDrawMappingFileName = "ldraw.xml";
        public const string ParsingLxfMessage = "Parsing lxf...";
        
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly IFileSystemService _fileSystemService;
        private readonly IColorLibrary _colorLibrary;
        private readonly IPartInfoService _partInfoService;
        private readonly StudioPathInfoManager _studioPathInfoManager;
        private Dictionary<string, Assembly> _assemblyMapFromLDD;
        /// <summary>
        /// Maps a lowercase LDD design ID to an LDraw file name. Only Transformation entries with
        /// no type or with type from_lego fill it.
        /// </summary>
        private Dictionary<string, string> _brickMapFromLDD;
        /// <summary>
        /// Keyed by lowercase LDD design ID and decoration ID. Filled by Decoration entries with no
        /// type or with type from_lego. It is consulted first, and only when a part carries a
        /// decoration.
        /// </summary>
        private Dictionary<(string lddId, string lddDecoration), string> _decorationMapFromLDDToLDraw;
        /// <summary>
        /// Keys are "designID_decorationColor", built from the first two tab-separated columns of
        /// an ExceptionalLDD.txt line. The value is the third column.
        /// </summary>
        private Dictionary<string, string> _exceptionalLddToLdrawMappingDic;
        /// <summary>
        /// Correction matrix keyed by LDraw file name alone. Used only when no matrix exists for
        /// the exact LDD/LDraw pair.
        /// </summary>
        private Dictionary<string, Matrix4x4> _transformationMapFromLDD;
        /// <summary>
        /// Correction matrix for an exact pair of LDD ID and LDraw file name. It takes priority
        /// over the per-LDraw-name map.
        /// </summary>
        private Dictionary<(string lddId, string lDrawId), Matrix4x4> _transformationMapFromLDDToLDraw;

        public LDDToLDrawConverter_v5(INewPartsUpdatePathList newPartsUpdatePathList, IFileSystemService fileSystemService, IColorLibrary colorLibrary, IPartInfoService partInfoService, StudioPathInfoManager studioPathInfoManager)
        {
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _colorLibrary = colorLibrary;
            _partInfoService = partInfoService;
            _studioPathInfoManager = studioPathInfoManager;
            // The maps are filled once here. Conversions afterwards read them without reloading.
            LoadLdrawXml();
        }
        
        /// <summary>
        /// Returns the .ldr text. Any extension other than .lxf or .lxfml gives an empty string,
        /// and cancellation between parts gives null. Load failures are only logged, so an
        /// unreadable file yields just the four header lines.
        /// </summary>
        public string ConvertLxfToLdr(string filePath, CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate = null)
        {
            var _document = new XmlDocument();
            // With no resolver, the XML loader does not fetch external entities or DTDs that the
            // file refers to.
            _document.XmlResolver = null;
            if (filePath.EndsWith(".lxf"))
            {
                // try the model stored inside the .lxf archive first, and if that fails load the file directly
                bool compressed = false;
                // Any failure opening the archive, including a file that is not a zip at all,
                // falls through to the plain-XML load below.
                try
                {
                    MemoryStream memoryStream = new MemoryStream();
                    ZipFile zipFile = new ZipFile(filePath);
                    foreach (ZipEntry entry in zipFile)
                    {
                        // Only the entry named IMAGE100.LXFML is read. Every other entry in the
                        // archive is skipped.
                        if (entry.FileName != "IMAGE100.LXFML")
                            continue;
                        entry.Extract(memoryStream);
                        try
                        {
                            // Extract leaves memoryStream positioned at its end, so the bytes are
                            // copied into a new stream that starts at position 0 for the loader.
                            _document.Load(new MemoryStream(memoryStream.ToArray()));
                            compressed = true;
                            break;
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    zipFile.Dispose();
                    memoryStream.Close();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
                // Reached when the archive had no loadable IMAGE100.LXFML, or could not be opened
                // as a zip.
                if (!compressed)
                {
                    try
                    {
                        using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        {
                            _document.Load(fileStream);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            else if (filePath.EndsWith(".lxfml"))
            {
                try
                {
                    using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        _document.Load(fileStream);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
            {
                return "";
            }

            // Report starting progress (step 2)
            progressUpdate?.Report(new BasicProgressData(1, 0, ParsingLxfMessage));

            // GetElementsByTagName searches the whole tree, so Part elements are found at any
            // depth.
            var partNodes = _document.GetElementsByTagName("Part");
            var ldrFile = "";
            // These four header lines are always written, even if no parts follow.
            ldrFile += "0 FILE UntitledModel.ldr\r\n" +
                       "0 Untitled Model\r\n" +
                       "0 Name:  UntitledModel\r\n" +
                       "0 Author:  \r\n";
            var count = partNodes.Count;
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // Check cancellation at the beginning of each part processing
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return null;
                    }
                    
                    var part = new Part(partNodes[i]);
            
                    string mat;
                    var color = 0;
                    // The first material is the body color. A second material, when present,
                    // becomes part of the ExceptionalLDD key; with only one material the key ends
                    // in "_0". An empty materials array throws here, and the outer catch returns
                    // the lines written so far.
                    var materialColor = part.materials[0];
                    var decorationColor = 0;
                    if (part.materials.Length > 1)
                    {
                        decorationColor = part.materials[1];
                    }
                    
                    
                    // Lookup order is: the decoration map (only when the part has a decoration),
                    // then the ExceptionalLDD key, then the brick map, then the design ID plus
                    // ".dat". Example: design 3001 with no decoration, no exceptional entry and no
                    // brick mapping becomes "3001.dat".
                    if (string.IsNullOrEmpty(part.decoration) || !_decorationMapFromLDDToLDraw.TryGetValue((part.designID, part.decoration), out mat))
                    {
                        if (!_exceptionalLddToLdrawMappingDic.TryGetValue(part.designID + "_" + decorationColor, out mat))
                        {
                            if (_brickMapFromLDD.TryGetValue(part.designID, out var ldrawMat))
                            {
                                mat = ldrawMat;
                            }
                            else
                            {
                                mat = part.designID + ".dat";
                            }
                        }
                    }

                    // A -1 result is only logged. The -1 is still written as the color code on the
                    // part's line.
                    if ((color = _colorLibrary.GetLDrawColorCodeFromLDDId(materialColor)) == -1)
                    {
                        Debug.Log("No mapping Info. for material ID: " + materialColor);
                    }

                    var localLddToLdrawCorr= Matrix4x4.identity;
                    // The exact pair has priority. On a hit, the LDraw part's info also gets this
                    // LDD design ID recorded as its LDD item number.
                    if (_transformationMapFromLDDToLDraw.ContainsKey((part.designID, mat)))
                    {
                        localLddToLdrawCorr = _transformationMapFromLDDToLDraw[(part.designID, mat)];
                        PartInfo mappingInfo = _partInfoService.GetFirstMappingInfoFromLDraw(mat);
                        if (mappingInfo != null)
                        {
                            mappingInfo.LDDItemNo = part.designID;
                        }
                        else
                        {
                            Debug.Log("MissingPart: " + mat);
                        }                   
                    }
                    else
                    {
                        // Fallback keyed by the LDraw name alone. If neither map has an entry, the
                        // correction stays the identity matrix.
                        if (_transformationMapFromLDD.TryGetValue(mat, out var l2lCorrection))
                        {
                            localLddToLdrawCorr = l2lCorrection;
                        }
                    }

                    var transMat = Matrix4x4.identity;
                    var lddTransform = part.bone.transformation;

                    var partTransformInLxfCoords = lddTransform.inverse;
                    // transMat starts as identity, so after this it equals the correction matrix.
                    transMat *= localLddToLdrawCorr;

                    var boneTransform = transMat.inverse;
                    // Zeroing m03, m13 and m23 removes the translation column from p and q. This
                    // leaves only their 3x3 parts, so p*q rotates without adding an offset.
                    var p = partTransformInLxfCoords;
                    p.m03 = 0;
                    p.m13 = 0;
                    p.m23 = 0;
                    var q = boneTransform;
                    q.m03 = 0;
                    q.m13 = 0;
                    q.m23 = 0;

                    // Column 3 holds the translation: the correction's offset here, and the part
                    // origin in LXF coordinates on the next line.
                    var boneTranslationLdraw = transMat.GetColumn(3);
                    var originTransLxf = lddTransform.GetColumn(3);

                    var rotateAroundXAxis = Matrix4x4.identity;
                    // With m00 = -1 this matrix negates the x coordinate. Applying it on both
                    // sides of p*q flips the sign of m01, m02, m10 and m20 and leaves the other
                    // entries unchanged.
                    rotateAroundXAxis.m00 = -1;

                    var tf = rotateAroundXAxis * p * q * rotateAroundXAxis;
                    var judy = p * q;
                    // Because judy has no translation, MultiplyPoint only rotates the correction's
                    // offset.
                    var judyTransformed = (Vector4)judy.MultiplyPoint((Vector3)boneTranslationLdraw);
                    // The correction offset rotated into place is subtracted from the LXF origin,
                    // the result is scaled by 25, and y and z are negated. Example: with identity
                    // bone and correction, judyTransformed is zero and tf is identity, so origin
                    // (0.8, 0.96, 0) gives position (20, -24, 0).
                    var localPosition = new Vector4((originTransLxf.x - judyTransformed.x) * 25, -(originTransLxf.y - judyTransformed.y) * 25, -(originTransLxf.z - judyTransformed.z) * 25, 1);
                    // The f6 format uses the invariant culture, so the decimal separator is always
                    // a dot.
                    var str = "1 " + color + " " +
                              string.Format(CultureInfo.InvariantCulture, "{0:f6}", localPosition.x) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", localPosition.y) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", localPosition.z) + " " +
                              string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m00) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m01) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m02) + " " +
                              string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m10) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m11) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m12) + " " +
                              string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m20) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m21) + " " + string.Format(CultureInfo.InvariantCulture, "{0:f6}", tf.m22) + " " + mat;
                    // Each part line ends in CRLF. The whole text is built in memory by
                    // concatenation.
                    ldrFile += str + "\r\n";

                    // Report progress update (step 2).
                    progressUpdate?.Report(new BasicProgressData(count, i, ParsingLxfMessage));
                }
            }
            catch (Exception e)
            {
                // An exception on any part ends the loop. The lines built before it are still
                // returned.
                Debug.LogException(e);
            }
            return ldrFile;
        }
        
        /// <summary>
        /// Clears the maps if they already exist, so a repeated call rebuilds them from the files
        /// instead of mixing in old entries.
        /// </summary>
        private void LoadLdrawXml()
        {
            if (_brickMapFromLDD == null)
            {
                _brickMapFromLDD = new Dictionary<string, string>();
            }
            else
            {
                _brickMapFromLDD.Clear();
            }
            if (_assemblyMapFromLDD == null)
            {
                _assemblyMapFromLDD = new Dictionary<string, Assembly>();
            }
            else
            {
                _assemblyMapFromLDD.Clear();
            }
            if (_transformationMapFromLDD == null)
            {
                _transformationMapFromLDD = new Dictionary<string, Matrix4x4>();
            }
            else
            {
                _transformationMapFromLDD.Clear();
            }
            if (_decorationMapFromLDDToLDraw == null)
            {
                _decorationMapFromLDDToLDraw = new Dictionary<(string, string), string>();
            }
            else
            {
                _decorationMapFromLDDToLDraw.Clear();
            }
            if (_transformationMapFromLDDToLDraw == null)
            {
                _transformationMapFromLDDToLDraw = new Dictionary<(string, string), Matrix4x4>();
            }
            else
            {
                _transformationMapFromLDDToLDraw.Clear();
            }
            if (_exceptionalLddToLdrawMappingDic == null)
            {
                _exceptionalLddToLdrawMappingDic = new Dictionary<string, string>();
            }
            else
            {
                _exceptionalLddToLdrawMappingDic.Clear();
            }

            try
            {
                // The path is built by plain concatenation, so ApplicationDataDirectory must
                // already end with a separator.
                string filePath = _studioPathInfoManager.ApplicationDataDirectory + LDrawMappingFileName;
                XmlDocument document = new XmlDocument();
                using (Stream stream = _fileSystemService.GetFileStream(filePath))
                {
                    document.Load(stream);
                    XmlNodeList nodeList = document.GetElementsByTagName("Transformation");
                    XmlNodeList nodeList2 = document.GetElementsByTagName("Decoration");
                    // Transformations are inserted before Decorations, so a Decoration entry for
                    // the same LDD/LDraw pair overwrites that matrix.
                    InsertTransformMapping(nodeList);
                    InsertDecorationMapping(nodeList2);
                }
                
                // Each line is split on tabs and needs at least three columns. A shorter line
                // throws into the outer catch, which stops all further loading, including the
                // update folders.
                var lines = File.ReadAllLines(_studioPathInfoManager.ApplicationDataDirectory + "ExceptionalLDD.txt");
                for (int i = 1; i < lines.Length; i++) // 첫 줄은 제목이므로 제외
                {
                    var parts = lines[i].Split('\t');
                    // Assignment through the indexer means a repeated key keeps the value from the
                    // later line.
                    _exceptionalLddToLdrawMappingDic[parts[0]+"_"+parts[1]] = parts[2];
                }
                
                if (_newPartsUpdatePathList.HasUpdatesDirectory)
                {
                    // Folders load in the order returned after the base files. Every insert is an
                    // overwrite, so a later folder's entries replace earlier ones with the same
                    // key.
                    var list = _newPartsUpdatePathList.GetSortedNewPartsSubFolders();
                    foreach (string subdir in list)
                    {
                        string filePath2 = Path.Combine(subdir, "ldraw.xml");
                        if (_fileSystemService.FileExists(filePath2))
                        {
                            using (Stream stream2 = _fileSystemService.GetFileStream(filePath2))
                            {
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.Load(stream2);
                                XmlNodeList nodeList3 = xmlDocument.GetElementsByTagName("Transformation");
                                XmlNodeList nodeList4 = xmlDocument.GetElementsByTagName("Decoration");
                                InsertTransformMapping(nodeList3);
                                InsertDecorationMapping(nodeList4);
                            }
                        }

                        var filePath3 = subdir + Path.DirectorySeparatorChar + "ExceptionalLDD.txt";
                        if (_fileSystemService.FileExists(filePath3))
                        {
                            var exceptionalLines = File.ReadAllLines(filePath3);
                            for (int i = 1; i < exceptionalLines.Length; i++) // 첫 줄은 제목이므로 제외
                            {
                                var parts = exceptionalLines[i].Split('\t');
                                _exceptionalLddToLdrawMappingDic[parts[0]+"_"+parts[1]] = parts[2];
                            }
                        }
                    }
                }
            }
            catch (Exception arg)
            {
                // Loading stops at the first failure. The maps keep whatever was inserted before
                // it.
                Debug.LogException(arg);
            }
        }
        
        /// <summary>
        /// Each element needs the attributes ldraw, lego, type, tx, ty, tz, ax, ay, az and angle. A
        /// missing one throws for that node only; the node is logged and the loop continues.
        /// </summary>
        private void InsertTransformMapping(XmlNodeList nodeList)
        {
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode xmlNode = nodeList[i];
                if (xmlNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                try
                {
                    // IDs and type are stored in lowercase, so lookups only match lowercase keys.
                    string ldrawId = xmlNode.Attributes["ldraw"].Value.ToLower();
                    string lddId = xmlNode.Attributes["lego"].Value.ToLower();
                    string type = xmlNode.Attributes["type"].Value.ToLower();
                    var tx = xmlNode.Attributes.GetNamedItem("tx").InnerText;
                    var ty = xmlNode.Attributes.GetNamedItem("ty").InnerText;
                    var tz = xmlNode.Attributes.GetNamedItem("tz").InnerText;
                    var ax = xmlNode.Attributes.GetNamedItem("ax").InnerText;
                    var ay = xmlNode.Attributes.GetNamedItem("ay").InnerText;
                    var az = xmlNode.Attributes.GetNamedItem("az").InnerText;
                    var rad = xmlNode.Attributes.GetNamedItem("angle").InnerText;
                    Vector3 pos = new Vector3(float.Parse(tx, CultureInfo.InvariantCulture), float.Parse(ty, CultureInfo.InvariantCulture), float.Parse(tz, CultureInfo.InvariantCulture));
                    // The angle is in radians and is converted to degrees for AngleAxis. For
                    // example, 1.5708 × 57.2958 ≈ 90°.
                    Quaternion rot = Quaternion.AngleAxis(float.Parse(rad, CultureInfo.InvariantCulture) * (360.0f / (Mathf.PI * 2f)), new Vector3(float.Parse(ax, CultureInfo.InvariantCulture), float.Parse(ay, CultureInfo.InvariantCulture), float.Parse(az, CultureInfo.InvariantCulture)));
                    // Unit scale, so the matrix is the rotation followed by the translation.
                    Matrix4x4 mat = Matrix4x4.TRS(pos, rot, Vector3.one);
                    // Empty type fills all three maps and records the LDD item number. "to_lego"
                    // only records the item number. "from_lego" fills the pair map and the brick
                    // map. Any other type value adds nothing.
                    if (string.IsNullOrEmpty(type))
                    {
                        _transformationMapFromLDDToLDraw[(lddId, ldrawId)] = mat;
                        _transformationMapFromLDD[ldrawId] = mat;
                        _brickMapFromLDD[lddId] = ldrawId;
                        PartInfo info = _partInfoService.GetFirstMappingInfoFromLDraw(ldrawId);
                        if (info != null)
                        {
                            info.LDDItemNo = lddId;
                        }
                        continue;
                    }
                    if (type == "to_lego")
                    {
                        PartInfo info2 = _partInfoService.GetFirstMappingInfoFromLDraw(ldrawId);
                        if (info2 != null)
                        {
                            info2.LDDItemNo = lddId;
                        }
                    }
                    else if (type == "from_lego")
                    {
                        _transformationMapFromLDDToLDraw[(lddId, ldrawId)] = mat;
                        _brickMapFromLDD[lddId] = ldrawId;
                    }
                }
                catch (Exception arg)
                {
                    // The node's XML is logged next to the exception so the bad entry can be
                    // found.
                    Debug.Log(xmlNode.OuterXml);
                    Debug.LogException(arg);
                }
            }
        }

        /// <summary>
        /// Same attribute set as Transformation plus decoration. Decoration entries never touch the
        /// brick map.
        /// </summary>
        private void InsertDecorationMapping(XmlNodeList nodeList)
        {
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode xmlNode = nodeList[i];
                if (xmlNode.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                try
                {
                    string ldrawId = xmlNode.Attributes["ldraw"].Value.ToLower();
                    string lddId = xmlNode.Attributes["lego"].Value.ToLower();
                    string type = xmlNode.Attributes["type"].Value.ToLower();
                    string decorationId = xmlNode.Attributes["decoration"].Value.ToLower();
                    // The decoration mapping is stored before the transform attributes are parsed,
                    // so it is kept even if those attributes are missing.
                    if (string.IsNullOrEmpty(type) || type == "from_lego")
                    {
                        _decorationMapFromLDDToLDraw[(lddId, decorationId)] = ldrawId;
                    }
                    var tx = xmlNode.Attributes.GetNamedItem("tx").InnerText;
                    var ty = xmlNode.Attributes.GetNamedItem("ty").InnerText;
                    var tz = xmlNode.Attributes.GetNamedItem("tz").InnerText;
                    var ax = xmlNode.Attributes.GetNamedItem("ax").InnerText;
                    var ay = xmlNode.Attributes.GetNamedItem("ay").InnerText;
                    var az = xmlNode.Attributes.GetNamedItem("az").InnerText;
                    var rad = xmlNode.Attributes.GetNamedItem("angle").InnerText;
                    Vector3 pos = new Vector3(float.Parse(tx, CultureInfo.InvariantCulture), float.Parse(ty, CultureInfo.InvariantCulture), float.Parse(tz, CultureInfo.InvariantCulture));
                    Quaternion rot = Quaternion.AngleAxis(float.Parse(rad, CultureInfo.InvariantCulture) * (360.0f / (Mathf.PI * 2f)), new Vector3(float.Parse(ax, CultureInfo.InvariantCulture), float.Parse(ay, CultureInfo.InvariantCulture), float.Parse(az, CultureInfo.InvariantCulture)));
                    Matrix4x4 mat = Matrix4x4.TRS(pos, rot, Vector3.one);
                    // Empty type or "to_lego" puts the matrix in both transform maps. "from_lego"
                    // puts it only in the pair map.
                    if (string.IsNullOrEmpty(type) || type == "to_lego")
                    {
                        _transformationMapFromLDDToLDraw[(lddId, ldrawId)] = mat;
                        _transformationMapFromLDD[ldrawId] = mat;
                    }
                    else if (type == "from_lego")
                    {
                        _transformationMapFromLDDToLDraw[(lddId, ldrawId)] = mat;
                    }
                }
                catch (Exception arg)
                {
                    Debug.Log(xmlNode.OuterXml);
                    Debug.LogException(arg);
                }
            }
        }
    }
}
