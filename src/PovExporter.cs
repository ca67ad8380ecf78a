/*
 * Converts an LDraw model into a POV-Ray scene file and then runs the POV-Ray renderer to turn
 * that file into an image. doPovExport drives _doPovExport, which picks the top model, optionally
 * loads the LGEO XML mappings, writes scene-wide sections through the shared PovWriter, scans and
 * declares colours, and then walks the model tree with writeModel, writeModelObject and
 * writeModelLine. doImageExport writes a per-render INI file and launches the renderer: directly
 * on Windows, or on macOS through a generated bash script that is sometimes run inside Terminal.
 * It then waits for the process to exit, moves the image into place and deletes or backs up the
 * temporary files. Both exports are IEnumerator coroutines that yield null between steps, so the
 * caller advances them frame by frame. The declare-name, processed, empty and written model
 * collections are shared by all the writing methods and by PovWriter, which receives this exporter
 * in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;
using Studio.Application.Configuration.Path;
using static Studio.Application.Configuration.Path.StudioPath;
using Studio.Application.Services.Info;
using UnityEngine;
using Process = System.Diagnostics.Process;

/// <summary>
/// Holds all state for one exporter instance; _doPovExport clears only the long-name maps and the
/// macro set. Within this class, m_declareNames is only ever added to or overwritten, so declare
/// names stay across runs on the same instance.
/// </summary>
public class PovExporter {
	/// <summary>
	/// Status moves through these values: doPovExport sets PovCreating and then Finished;
	/// doImageExport sets BashCheck when /bin/bash is missing, ImageCreating while rendering,
	/// Finished on success, and Canceled on a thread abort.
	/// </summary>
	public enum PovStatus {
		None,
		BashCheck,
		PovCreating,
		ImageCreating,
		Finished,
		Canceled,
	}
	
	/// <summary>
	/// CheckDirectory returns TargetDirNotExist, TargetDirPermission or None. NoError is an alias
	/// with the same value as None.
	/// </summary>
	public enum PovError {
		None,
		TargetDirNotExist,
		TargetDirPermission,
		NoBash,
		Pov,
		Image,
		Unknown,
		NoError = None,
	}

	/// <summary>
	/// log prints only categories present in logCategory, and the first call to log fills that set
	/// with Default alone, so messages in every other category are dropped.
	/// </summary>
	public enum LogType {
		Default,
		WriteModel,
		FindGeo,
		SmoothGeo,
		SmoothGeo2,
		ColorCode,
		PrimSub,
		PrimSub2,
		Test,
		SmoothCalc,
	}

	public enum ColorType {
		Solid, Transparent, Chrome, Metallic, Speckle, Pearl, Glitter, Milky, Rubber,
	}

	/// <summary>
	/// Static, so every exporter shares it; it stays empty until the first log call fills it.
	/// </summary>
	private static readonly HashSet<LogType> logCategory = new HashSet<LogType>();

	public const float colorMax = 1.0f;
	/// <summary>
	/// getModelFilename replaces model file names longer than this many characters with generated
	/// newmodelname_N names.
	/// </summary>
	private const int MaxModelFileNameLength = 50;
	
	/// <summary>
	/// The file name is fixed, so every render writes its exception log to the same file inside the
	/// temporary render-data directory.
	/// </summary>
	public string ExceptionLogFullPath {
		get { return Path.Combine(_povRayRenderCachedDataPath, renderExceptionLogFilename); }
	}
	
	public readonly string WorkingDir;
	public readonly string PovBinPath;
	public readonly string IniFilePath;
	/// <summary>
	/// Created in the constructor. The per-render INI file and the renderer logs are written here,
	/// and _doImageExport uses it as the renderer's working directory.
	/// </summary>
	private readonly string _povRayRenderCachedDataPath;
	private readonly string _cachedApplicationDataDirectory;
	private readonly ISystemInfoService _systemInfoService;
	private readonly Services.LDraw.ILDrawCopier _ldrawCopier;
	private readonly Services.LDraw.ILDrawModelFlattener _flattener;
	private readonly string _povRayIncludeFolder;
	private readonly string _povRayLGEOarFolder;
	private readonly string _povRayLGEOlgFolder;
	/// <summary>
	/// Maps an over-long original file name to its generated replacement, so the same model always
	/// gets the same short name within one export.
	/// </summary>
	private readonly Dictionary<string, string> _longModelFileNameConvertingDic = new Dictionary<string, string>();
	/// <summary>
	/// Generated replacement names already handed out; NewModelFileName skips these so two long
	/// names never share a replacement.
	/// </summary>
	private readonly HashSet<string> _newNameSetForlongModelFileName = new HashSet<string>();
    private readonly string renderExceptionLogFilename = "render_exception.txt";

    private readonly PovWriter povWriter;

	/// <summary>
	/// Set at the start of _doPovExport; NewModelFileName asks it whether a candidate name collides
	/// with an existing submodel.
	/// </summary>
	private LDrawFile _targetLDrawFile;
	
	public PovConfig conf;

	/// <summary>
	/// Kept in step with Epsilon by its setter; for example, Epsilon = 0.01 gives InvEpsilon = 100.
	/// </summary>
	public float InvEpsilon { get; private set; } = 1f;

	private float epsilon;

	/// <summary>
	/// Filled by scanModelColors, plus colour 7, which _doPovExport always adds; writeModelColors
	/// emits one declaration per entry.
	/// </summary>
	private readonly HashSet<int> m_colorsUsed = new HashSet<int>();

	/// <summary>
	/// Conditional-line points collected by scanEdgePoint and passed by reference to
	/// povWriter.writeEdges.
	/// </summary>
	private List<Vector3> m_condEdgePoints = new List<Vector3>();
	/// <summary>
	/// Keys are lowercased model file names, optionally followed by ":mirror" and then ":sub_part"
	/// or ":in_part". findXmlModelInclude and findModelInclude overwrite entries with names taken
	/// from LGEO or .inc files.
	/// </summary>
	private readonly Dictionary<string /* key for m_declareNames */, string /* generated pov name */> m_declareNames = new Dictionary<string, string>();
	public XmlNode m_dependenciesElement;
	/// <summary>
	/// Edge points from scanPoints, already transformed into top-model space.
	/// </summary>
	private List<Vector3> m_edgePoints = new List<Vector3>();
	/// <summary>
	/// Declare names whose geometry search found nothing; writeModel and writeModelLine skip these
	/// so no empty object or reference is emitted.
	/// </summary>
	public HashSet<string> m_emptyModels = new HashSet<string>();
	public Dictionary<string, string> m_includeVersions = new Dictionary<string, string>();
	public Dictionary<string, Matrix4x4> m_matrices = new Dictionary<string, Matrix4x4>();
	/// <summary>
	/// Reused twice per export: by scanModelColors to visit each model once, and then by
	/// writeModel. writeModelColors clears it between the two passes.
	/// </summary>
	private readonly HashSet<string> m_processedModels = new HashSet<string>();
	/// <summary>
	/// Searched in insertion order (lg before ar); findModelInclude uses the first .inc file that
	/// yields a declare name.
	/// </summary>
	private readonly List<string> m_searchPath = new List<string>();
	/// <summary>
	/// Maps a model FileName to the PNG atlas texture written for it, so each texture file is
	/// written only once per export.
	/// </summary>
	public Dictionary<string, string> m_textureImage = new Dictionary<string, string>();
	/// <summary>
	/// Declare names whose object body has already been written; writeModelObject uses Add's return
	/// value as its guard.
	/// </summary>
	public HashSet<string> m_writtenModels = new HashSet<string>();
	/// <summary>
	/// Declare names that PovWriter writes as in-place macros: models with an atlas, and parents
	/// that reference such a model with colour 16.
	/// </summary>
	private readonly HashSet<string> _macroModels = new HashSet<string>();

	/// <summary>
	/// LGEO colour mappings keyed by LDraw colour number, loaded only when conf.IsUseLgeo() is
	/// true.
	/// </summary>
	public Dictionary<int, PovMapping> m_xmlColors = new Dictionary<int, PovMapping>();
	/// <summary>
	/// LGEO element mappings keyed by lowercased LDraw file name. A hit here makes getDeclareName
	/// ignore the mirror and part suffixes, and makes findModelGeometry return false.
	/// </summary>
	public Dictionary<string, PovElement> m_xmlElements = new Dictionary<string, PovElement>();
	/// <summary>
	/// Named matrices from the LGEO Matrices section, looked up by an element's MatrixRef.
	/// </summary>
	public Dictionary<string, Matrix4x4> m_xmlMatrices = new Dictionary<string, Matrix4x4>();

	public bool m_primSubCheck;
	public LDrawModel m_pTopModel;
	/// <summary>
	/// A name such as studio_root that no submodel uses; getDeclareName returns it for the top
	/// model.
	/// </summary>
	private string m_topModelName;
	
	/// <summary>
	/// Turns file-name characters into word tokens so a file name can become a POV identifier. Both
	/// slash kinds map to _slash_, so "a/b" and "a\b" yield the same name.
	/// </summary>
	private readonly Dictionary<char, string> sm_replacementChars;
	
	/// <summary>
	/// Counter that gives each non-ASCII file name a distinct numbered identifier.
	/// </summary>
	private int uniqueNameGenerator;

	public PovStat povStat;
	public PovExporter(
		PovConfig povConf, 
		IPovRayApplicationPaths povRayApplicationPaths, 
		CachedApplicationDataDirectory cachedApplicationDataDirectory, 
		ISystemInfoService systemInfoService,
		Services.LDraw.ILDrawCopier ldrawCopier, 
		Services.LDraw.ILDrawModelMeshService meshService,
		Services.LDraw.ILDrawModelFlattener flattener)
	{
		_ldrawCopier = ldrawCopier;
		_flattener = flattener;
		Status = PovStatus.None;
		Error = PovError.None;
		conf = povConf;
		// The writer receives this exporter and reads and writes its public maps, so both objects
		// share one set of export state.
		povWriter = new PovWriter(conf, this, meshService, flattener);
		povStat = new PovStat(conf);
		WorkingDir = povRayApplicationPaths.RootDirectory;
		PovBinPath = povRayApplicationPaths.BinaryPath;
		IniFilePath = povRayApplicationPaths.IniFilePath;
		_systemInfoService = systemInfoService;
		_povRayIncludeFolder = Path.Combine(WorkingDir, "include");
		_povRayLGEOarFolder = Path.Combine(WorkingDir, "LGEO", "ar");
		_povRayLGEOlgFolder = Path.Combine(WorkingDir, "LGEO", "lg");
		// The lg folder is added before ar, so a replacement found in lg wins.
		m_searchPath.Add(_povRayLGEOlgFolder);
		m_searchPath.Add(_povRayLGEOarFolder);
		sm_replacementChars = new Dictionary<char, string>();
		sm_replacementChars['.'] = "_dot_";
		sm_replacementChars['-'] = "_dash_";
		sm_replacementChars['/'] = "_slash_";
		sm_replacementChars['\\'] = "_slash_";
		sm_replacementChars['#'] = "_hash_";
		sm_replacementChars[':'] = "_colon_";
		sm_replacementChars['!'] = "_bang_";
		sm_replacementChars['('] = "_openparen_";
		sm_replacementChars[')'] = "_closeparen_";
		sm_replacementChars['['] = "_openbracket_";
		sm_replacementChars[']'] = "_closebracket_";
		sm_replacementChars['{'] = "_openbrace_";
		sm_replacementChars['}'] = "_closebrace_";
		sm_replacementChars[' '] = "_space_";
		sm_replacementChars['\t'] = "_tab_";
		sm_replacementChars['&'] = "_ampersand_";
		sm_replacementChars['~'] = "_tilde_";
		sm_replacementChars['`'] = "_backtick_";
		sm_replacementChars['@'] = "_at_";
		sm_replacementChars['$'] = "_dollar_";
		sm_replacementChars['%'] = "_percent_";
		sm_replacementChars['^'] = "_caret_";
		sm_replacementChars['*'] = "_star_";
		sm_replacementChars['+'] = "_plus_";
		sm_replacementChars['='] = "_equals_";
		sm_replacementChars['\''] = "_tick_";
		sm_replacementChars['"'] = "_quote_";
		sm_replacementChars[';'] = "_semicolon_";
		sm_replacementChars['|'] = "_pipe_";
		sm_replacementChars['?'] = "_question_";
		sm_replacementChars['<'] = "_lessthan_";
		sm_replacementChars['>'] = "_greaterthan_";
		sm_replacementChars[','] = "_comma_";
		_cachedApplicationDataDirectory = cachedApplicationDataDirectory.Path;
		_povRayRenderCachedDataPath = povRayApplicationPaths.TempRenderDataPath;
		// Creating the directory here lets the INI and log files be written later without a
		// separate existence check; CreateDirectory does nothing when the folder already exists.
		Directory.CreateDirectory(_povRayRenderCachedDataPath);
	}

	public float Epsilon {
		get {
			return epsilon;
		}
		// Setting zero leaves InvEpsilon at its previous value instead of dividing by zero.
		set {
			epsilon = value;
			if (value != 0) {
				InvEpsilon = 1.0f / epsilon;
			}
		}
	}

	// ************************************* REPORTING AND PROPERTIES ***************************************

	public PovStatus Status { get; set; }
	public PovError Error { get; private set; }

	public string ErrorLogFileName { get; set; }

	public int ProgressTotalCnt { get; private set; }
	public int ProgressCompletedCnt { get; private set; }

	/// <summary>
	/// Writes to the Unity console with a "[Pov:Category]" prefix. For example, log(LogType.Test,
	/// ...) from OutputHandler prints nothing, because only Default is enabled.
	/// </summary>
	public static void log(LogType logType, string str) {
		if (logCategory.Count == 0) {
			foreach (var category in new[] { LogType.Default }) {
				logCategory.Add(category);
			}
		}
		if (logCategory.Contains(logType)) {
			UnityEngine.Debug.Log("[Pov:" + logType + "] " + str);
		}
	}

	/// <summary>
	/// Advances the completed count that is reported against ProgressTotalCnt.
	/// </summary>
	public void increaseCompleted(int value = 1) {
		ProgressCompletedCnt += value;
	}

	/// <summary>
	/// Needs exactly 16 comma-separated values, ignoring empty entries. Unity's single-index
	/// Matrix4x4 setter is column-major, so the first four values fill the first column. When the
	/// count differs, the method returns false and the matrix is left unchanged.
	/// </summary>
	private bool parseStringToMatrix(string matrixString, ref Matrix4x4 matrix) {
		var values = matrixString.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		if (values.Length == 16) {
			for (int i = 0; i < 16; i++) {
				matrix[i] = int.Parse(values[i]);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Each child's element name becomes the key; children that do not parse are skipped, and a
	/// repeated name replaces the earlier matrix.
	/// </summary>
	private void loadXmlMatrices(XmlNode element) {
		foreach (XmlNode item in element.ChildNodes) {
			var itemString = item.InnerText;
			var matrix = new Matrix4x4();
			if (parseStringToMatrix(itemString, ref matrix)) {
				m_xmlMatrices[item.Name] = matrix;
			}
		}
	}

	/// <summary>
	/// Appends the text of every POVCode child to the mapping, keeping document order.
	/// </summary>
	private void loadPovCodes(XmlNode element, PovMapping mapping) {
		foreach (XmlNode item in element.SelectNodes("POVCode")) {
			var value = item.InnerText;
			mapping.povCodes.Add(value);
		}
	}

	/// <summary>
	/// When a version is given, it is recorded for each include file name, and a later mapping
	/// naming the same file overwrites it.
	/// </summary>
	private void loadPovFilenames(XmlNode element, PovMapping mapping, string povVersion = "") {
		foreach (XmlNode item in element.SelectNodes("POVFilename")) {
			var value = item.InnerText;
			mapping.povFilenames.Add(value);
			if (povVersion.Length > 0) {
				m_includeVersions[value] = povVersion;
			}
		}
	}

	/// <summary>
	/// The Dependency text is used as an XPath under the Dependencies node. POVVersion is read from
	/// the Dependency element itself, not from the node it refers to. An empty or unresolved
	/// reference adds nothing.
	/// </summary>
	private void loadPovDependency(XmlNode element, PovMapping mapping) {
		var refName = element.InnerText;
		if (refName.Length > 0) {
			var dependencyNode = m_dependenciesElement.SelectSingleNode(refName);
			if (dependencyNode != null) {
				var povVersion = string.Empty;
				var versionNode = element.SelectSingleNode("POVVersion");
				if (versionNode != null) {
					povVersion = versionNode.InnerText;
				}

				loadPovFilenames(dependencyNode, mapping, povVersion);
				loadPovCodes(dependencyNode, mapping);
            }
		}
	}

	/// <summary>
	/// Dependencies can be resolved only when loadLDrawPovXml has found a Dependencies section;
	/// without one, every Dependency child is ignored.
	/// </summary>
	private void loadPovDependencies(XmlNode element, PovMapping mapping) {
		if (m_dependenciesElement != null) {
			foreach (XmlNode item in element.SelectNodes("Dependency")) {
				loadPovDependency(item, mapping);
			}
		}
	}
	
	// Return value: ldrawFilename
	private string loadPovMapping(XmlNode element, string ldrawElementName, PovMapping mapping) {
		var names = element.SelectNodes("POVName");
		if (names.Count == 0) {
			return "";
		}
		
		foreach (XmlNode item in names) {
			var povName = new PovName();
			povName.name = item.InnerText;
			// All attributes are kept, so findPovName can later match pairs such as
			// Alternate=Clear or Texture=Slope.
			foreach (XmlAttribute attribute in item.Attributes) {
				povName.attributes[attribute.Name] = attribute.Value;
			}
			mapping.names.Add(povName);
		}

		var iorElement = element.SelectSingleNode("IoR");
		if (iorElement != null) {
			mapping.ior = iorElement.InnerText;
		}

		var ldrawNameElement = element.SelectSingleNode(ldrawElementName);
		if (ldrawNameElement == null) {
			return "";
		}
		var ret = ldrawNameElement.InnerText;

		loadPovDependencies(element, mapping);
		loadPovFilenames(element, mapping);
		return ret;
	}

	// "Colors"
	private void loadXmlColors(XmlNode colors) {
		foreach (XmlNode item in colors.ChildNodes) {
			PovMapping mapping = new PovMapping();
			var ldrawColorString = loadPovMapping(item, "LDrawNumber", mapping);
			if (ldrawColorString.Length > 0) {
				int colorCode;
				colorCode = int.Parse(ldrawColorString);
				m_xmlColors[colorCode] = mapping;
			}
		}
	}

	// "Elements"
	private void loadXmlElements(XmlNode elements) {
		// An entry with MatrixRef must name a matrix that is already loaded. Because
		// loadLDrawPovXml handles sections in document order, Matrices has to come before Elements
		// in the file. MatrixRef takes precedence over an inline Matrix, and identity is the
		// default.
		foreach (XmlNode item in elements.ChildNodes) {
			PovElement povElement = new PovElement();
			string ldrawFilename = loadPovMapping(item, "LDrawFilename", povElement);
			if (ldrawFilename.Length > 0) {
				var matrixRefElement = item.SelectSingleNode("MatrixRef");
				var matrix = Matrix4x4.identity;
				if (matrixRefElement != null) {
					matrix = m_xmlMatrices[matrixRefElement.InnerText];
				}
				else {
					var matrixElement = item.SelectSingleNode("Matrix");
					if (matrixElement != null) {
						// A malformed inline matrix leaves the identity in place, because
						// parseStringToMatrix changes nothing on failure.
						parseStringToMatrix(matrixElement.InnerText, ref matrix);
					}
				}
				povElement.matrix = matrix;

				// Lowercasing the key makes lookups from getModelFilename(...).ToLower() match
				// regardless of file-name case.
				m_xmlElements[ldrawFilename.ToLower()] = povElement;
			}
		}
	}

	/// <summary>
	/// A load failure is only logged; the empty document then has no LDrawPOV root, and the method
	/// returns with no mappings loaded.
	/// </summary>
	private void loadLDrawPovXml() {
		var xmlFilePath = Path.Combine(WorkingDir, "LGEO", "LGEO.xml");
		
		XmlDocument doc = new XmlDocument();

		try {
			doc.Load(xmlFilePath);
		} catch (Exception e) {
			UnityEngine.Debug.LogException(e);
		}

		var roots = doc.SelectNodes("LDrawPOV");

		if (roots.Count == 0) {
			return;
		}
		
		var root = roots.Item(0);
		var elements = root.ChildNodes;

		// The Dependencies section is located before the loop, so Colors and Elements can resolve
		// dependencies wherever that section appears in the file.
		m_dependenciesElement = root.SelectSingleNode("Dependencies");

		foreach (XmlNode element in elements) {
			if (element.Name.Equals("Colors")) {
				// Matrices are always loaded, colours only when LGEO is enabled, and elements only
				// when LGEO models are enabled.
				if (conf.IsUseLgeo()) {
					loadXmlColors(element);
				}
			} else if (element.Name.Equals("Matrices")) {
				loadXmlMatrices(element);
			} else if (element.Name.Equals("Elements") && conf.IsUseLgeoModel()) {
				loadXmlElements(element);
			}
		}
	}

	/// <summary>
	/// Generates triangles for every submodel, takes the active model as the top model, stores its
	/// bounding-box diagonal as conf.m_radius, and picks an unused root name.
	/// </summary>
	private void loadTopModel(LDrawFile ldrawFile) {
		foreach (var subModel in ldrawFile.SubModels) {
			subModel.GenerateTriangleForGeneratedMesh();
		}
		
		var sourceModel = ldrawFile.ActiveModel;
		m_pTopModel = sourceModel;
		
		conf.m_radius = calcMaxRadius(sourceModel, true);
	    
		var baseName = "studio_root";
		int suffix = 0;
		string name = baseName;
		// The candidate gets a growing suffix until no submodel has it as its file name (exact,
		// case-sensitive match). For example, if "studio_root" and "studio_root1" exist, the
		// result is "studio_root2".
		while (true) {
			var foundMatch = true;
			for(int i = 0; i < ldrawFile.SubModels.Count; i++) {
				if(ldrawFile.SubModels[i].FileName.Equals(name)) {
					foundMatch = false;
					break;
				}
			}
			if (foundMatch) {
				break;
			}
			suffix++;
			name = baseName + suffix;
		}
		
		m_topModelName = name;
	}

	/// <summary>
	/// Returns the length of the bounding-box diagonal; a box of size (3, 4, 0) gives 5.
	/// </summary>
	private float calcMaxRadius(LDrawModel model, bool watchBBoxIgnore) {
		var bound = model.Bounds;
		return bound.size.magnitude;
	}

	/// <summary>
	/// For example, "out/scene.png" gives "log_scene.txt". The directory and extension are dropped,
	/// so outputs in different folders with the same base name share a log name.
	/// </summary>
	public static string GetAllLogFileName(string povOutputPath) {
		return "log_" + Path.GetFileNameWithoutExtension(povOutputPath) + ".txt";
	}
	
	public string GetAllLogFullPath(string povOutputPath) {
		return Path.Combine(_povRayRenderCachedDataPath, GetAllLogFileName(povOutputPath));
	}

	/// <summary>
	/// For example, "scene.png" gives "log_scene_error.txt".
	/// </summary>
	public string GetErrorLogFileName(string povOutputPath) {
		return "log_" + Path.GetFileNameWithoutExtension(povOutputPath) + "_error.txt";
	}

	public string GetErrorLogFullPath(string povOutputPath) {
		return Path.Combine(_povRayRenderCachedDataPath, GetErrorLogFileName(povOutputPath));
	}

	/// <summary>
	/// Tests writability by opening the target for writing. File.OpenWrite does not truncate an
	/// existing file, and a file created by the probe is deleted again. Only
	/// UnauthorizedAccessException is mapped to TargetDirPermission; other exceptions propagate to
	/// the caller.
	/// </summary>
	public static PovError CheckDirectory(string newFilePath) {
		if (!Directory.Exists(Path.GetDirectoryName(newFilePath))) {
			return PovError.TargetDirNotExist;
		}

		try {
			var isExist = File.Exists(newFilePath);
			try {
				using (var temp = File.OpenWrite(newFilePath)) {}
				if (!isExist && File.Exists(newFilePath)) {
					File.Delete(newFilePath);
				}
			} catch (Exception e) {
				if (!isExist && File.Exists(newFilePath)) {
					File.Delete(newFilePath);
				}
				// Rethrown after the cleanup so the outer catch can turn an access failure into
				// TargetDirPermission.
				throw e;
			}
		} catch (UnauthorizedAccessException) {
			return PovError.TargetDirPermission;
		}

		return PovError.None;
	}

	/// <summary>
	/// Writes the POV-Ray options for one render. Both antialias branches use a 0.05 threshold and
	/// differ only in Sampling_Method: 1 when shadow softness is below 2, otherwise 2.
	/// </summary>
	private void CreateIniFile(string iniFilePath, string inputFilePath, string outputFilePath, bool isMac) {
		using (StreamWriter iniWriter = new StreamWriter(iniFilePath, false)) {
			iniWriter.WriteLine("Width=" + conf.ImageWidth.ToString(CultureInfo.InvariantCulture));
			iniWriter.WriteLine("Height=" + conf.ImageHeight.ToString(CultureInfo.InvariantCulture));
			iniWriter.WriteLine("Antialias=On");
			if (conf.m_shadowSoftness < 2) {
				iniWriter.WriteLine("Antialias_Threshold=" + 0.05.ToString(CultureInfo.InvariantCulture));
				iniWriter.WriteLine("Sampling_Method=" + 1);
			} else {
				iniWriter.WriteLine("Antialias_Threshold=" + 0.05.ToString(CultureInfo.InvariantCulture));
				iniWriter.WriteLine("Sampling_Method=" + 2);
			}

			iniWriter.WriteLine("Bounding_Threshold=" + 3);
			iniWriter.WriteLine("Display=" + (conf.IsQueueItem ? "Off" : "On"));
			iniWriter.WriteLine("Verbose=On");
			// Adds the standard include folder and both LGEO folders to the renderer's library
			// path, so include directives in the scene resolve against them.
			iniWriter.WriteLine("Library_Path=\"" + _povRayIncludeFolder + "\"");
			iniWriter.WriteLine("Library_Path=\"" + _povRayLGEOarFolder + "\"");
			iniWriter.WriteLine("Library_Path=\"" + _povRayLGEOlgFolder + "\"");
			iniWriter.WriteLine("Output_to_File=true");

			// Only .png, .jpg and .bmp are accepted (written as N8, J and B). Any other format
			// throws after part of the INI file has been written; the using block still closes the
			// writer.
			var imageFormat = conf.ImageFormat;
			if (imageFormat.Equals(".png")) {
				iniWriter.WriteLine("Output_File_Type=N8");
			} else if (imageFormat.Equals(".jpg")) {
				iniWriter.WriteLine("Output_File_Type=J");
			} else if (imageFormat.Equals(".bmp")) {
				iniWriter.WriteLine("Output_File_Type=B");
			} else {
				throw new Exception("Unsupported image file format.");
			}
			
			// Without a floor, the image is written with an alpha channel.
			if (!conf.m_floor) {
				iniWriter.WriteLine("Output_Alpha=true");
			}
			if (isMac) {
				iniWriter.WriteLine("Input_File_Name=\"" + inputFilePath + "\"");
				iniWriter.WriteLine("Output_File_Name=\"" + outputFilePath + "\"");
			} else {
				iniWriter.WriteLine("Input_File_Name=\"" + inputFilePath.Replace("/", "\\") + "\"");
				iniWriter.WriteLine("Output_File_Name=\"" + outputFilePath.Replace("/", "\\") + "\"");
			}
			// These names are built from the output name the same way GetAllLogFullPath and
			// GetErrorLogFullPath build them under _povRayRenderCachedDataPath, the renderer's
			// working directory, so GetTempFileList can find the logs.
			iniWriter.WriteLine("All_File=\"" + GetAllLogFileName(outputFilePath) + "\"");
			iniWriter.WriteLine("Fatal_File=\"" + GetErrorLogFileName(outputFilePath) + "\"");
			iniWriter.Flush();
		}
	}
	
	/// <summary>
	/// Deletes any existing scene file and forwards every yield of _doPovExport. An exception from
	/// the sub-coroutine escapes MoveNext, leaving Status at PovCreating and finishedAt unset.
	/// </summary>
	public IEnumerator doPovExport(LDrawFile ldrawFile) {
		var newFilePath = conf.povPath;
		povStat.startedAt = DateTime.UtcNow;
		// The part count comes from the globally loaded file's active model, not from the
		// ldrawFile argument.
		povStat.numParts = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;

		if (File.Exists(newFilePath)) {
			File.Delete(newFilePath);
		}

		Status = PovStatus.PovCreating;
		var subCoroutine = _doPovExport(newFilePath, ldrawFile);
		while (subCoroutine.MoveNext()) {
			yield return subCoroutine.Current;
		}
		log(LogType.Default, "pov exporting completed");
		Status = PovStatus.Finished;
		povStat.finishedAt = DateTime.UtcNow;
		povStat.status = this.Status;
		yield return null;
	}

	/// <summary>
	/// Lists every file a render can leave behind. For example, povPath "/t/a.pov" with ".png"
	/// gives /t/a.pov, /t/a.pov-state, /t/a.sh, povray_a.ini, log_a_error.txt and log_a.txt (the
	/// last three in the render-data folder), plus /t/a-Tex*.png texture files.
	/// </summary>
	public List<string> GetTempFileList() {
		var newFilePath = conf.povPath;
		var imageFormat = conf.ImageFormat;
		var tempImageName = Path.ChangeExtension(newFilePath, imageFormat);
		
		var tempFileList = new List<string>();
		tempFileList.Add(newFilePath);
		tempFileList.Add(newFilePath + "-state");
		tempFileList.Add(Path.ChangeExtension(newFilePath, ".sh"));

		string tempIniFilePath = Path.Combine(_povRayRenderCachedDataPath, "povray_" + Path.GetFileNameWithoutExtension(newFilePath) + ".ini");

		tempFileList.Add(tempIniFilePath);
		tempFileList.Add(GetErrorLogFullPath(tempImageName));
		tempFileList.Add(GetAllLogFullPath(tempImageName));

		var newFileDir = Path.GetDirectoryName(newFilePath);
		var pattern = Path.GetFileNameWithoutExtension(newFilePath) + "-Tex" + "*" + ".png";
		// Picks up the atlas PNGs that writeModelObject names <base>-Tex.png, <base>-Tex_2.png and
		// so on; Directory.GetFiles throws if the scene directory does not exist.
		foreach (var fileName in Directory.GetFiles(newFileDir, pattern)) {
			tempFileList.Add(fileName);
		}

		return tempFileList;
	}

	/// <summary>
	/// Renders the previously written scene. On macOS the generated script moves the image itself,
	/// so success means the final file exists; on Windows this method moves the temporary image
	/// into place. On success temp files are deleted, otherwise they are renamed to .back.
	/// </summary>
	public IEnumerator doImageExport(LDrawFile ldrawFile) {
		var newFilePath = conf.povPath;
		var finalImagePath = conf.filePath;
		var imageFormat = conf.ImageFormat;
		var tempImageName = "";
		Exception exception = null;

		povStat.startedAt = DateTime.UtcNow;
		povStat.numParts = Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel.SubLDrawPartsList.Count;

		if (File.Exists(finalImagePath)) {
			File.Delete(finalImagePath);
		}

		var isMac = _systemInfoService.IsMacOS();
		// macOS rendering runs through a bash script, so a missing /bin/bash records a failure and
		// skips straight to the throw below.
		if (isMac && !File.Exists("/bin/bash")) {
			Status = PovStatus.BashCheck;
			exception = new Exception("rendering failed. don't have bash");
		}

		if (exception == null) {
			var tempDirName = Path.GetDirectoryName(newFilePath);
			var tempFileNamePrefix = Path.GetFileNameWithoutExtension(newFilePath);
			var tempFile = Path.Combine(tempDirName, tempFileNamePrefix);
			// For example, povPath "/t/a.pov" with ".png" gives "/t/a.png", the image name the INI
			// tells the renderer to write.
			tempImageName = tempFile + imageFormat;

			log(LogType.Default, "now starting rendering ...");
			Status = PovStatus.ImageCreating;
			
			//folder to save png-image must be exist, or image will not be created
			var finalImageDirPath = Path.GetDirectoryName(finalImagePath);
			// A failure to create the folder is only logged; the render then counts as failed
			// because the final image never appears.
			if (!Directory.Exists(finalImageDirPath)) {
				try {
					Directory.CreateDirectory(finalImageDirPath);
				} catch (Exception e) {
					UnityEngine.Debug.LogException(e);
				}
			}

			var subCoroutine = _doImageExport(tempDirName, tempFileNamePrefix, finalImagePath, isMac);
			while (subCoroutine.MoveNext()) {
				yield return subCoroutine.Current;
			}
			bool result;
			if (isMac) {
				// On macOS the script's mv has already placed the image at finalImagePath, so its
				// presence alone decides success.
				result = File.Exists(finalImagePath);
			} else {
				if (File.Exists(tempImageName)) {
					File.Move(tempImageName, finalImagePath);
	                if (!conf.IsQueueItem) {
	                    // Shows the finished image through the operating system unless the render
	                    // is a queued item.
	                    Process.Start(finalImagePath);
	                }
					result = true;
				} else {
					result = false;
				}
			}
			var tempFileList = GetTempFileList();
			if (result) {
				foreach (var fileName in tempFileList) {
					// Each deletion failure is swallowed, so one locked file does not stop the
					// rest from being removed.
					try {
						if(File.Exists(fileName)) {
							File.Delete(fileName);
						}
					} catch {}
				}
			}
			else {
				// On failure the files are kept as .back copies so the scene, INI file and logs
				// can be inspected.
				foreach (var fileName in tempFileList) {
					if(File.Exists(fileName)) {
						File.Move(fileName, fileName + ".back");
					}
				}
				exception = new Exception("rendering failed. (" + finalImagePath + ")");
			}
			if (exception == null) {
				Status = PovStatus.Finished;
				log(LogType.Default, "png creation done: " + finalImagePath);
			}
		}

		// A stored failure is thrown here, so it escapes the coroutine's MoveNext and the
		// statistics below are not recorded for it.
		try {
			if (exception != null) {
				throw exception;
			}
		} catch (System.Threading.ThreadAbortException) {
			log(LogType.Default, "thread abort exception");
            Error = PovError.None;
            Status = PovStatus.Canceled;
		}

		povStat.finishedAt = DateTime.UtcNow;
		povStat.status = this.Status;
		yield return null;
	}

	/// <summary>
	/// Writes the scene in a fixed order: header, quality, global settings, camera, lights, seam
	/// macro, background, edges, colours, model declarations, main model, and optionally a floor.
	/// Progress is counted against 30 plus the top model's part references; for example, 100
	/// references give a total of 130.
	/// </summary>
	public IEnumerator _doPovExport(string newFilePath, LDrawFile ldrawFile) {
		_targetLDrawFile = ldrawFile;
		// Only these per-run maps are reset; name declarations and model sets from earlier runs on
		// this instance stay in place.
		_longModelFileNameConvertingDic.Clear();
		_newNameSetForlongModelFileName.Clear();
		_macroModels.Clear();
		
		loadTopModel(ldrawFile);
		
		ProgressCompletedCnt = 0;
		ProgressTotalCnt = 30 + m_pTopModel.SubLDrawPartsList.Count;

		// Blocks here, without yielding, until PovHelper reports that model loading for rendering
		// has finished.
		while (PovHelper.IsModelLoadingForRender()) {
		}
		ProgressCompletedCnt += 1;
       
		// The writer stays open across the yields below and is closed when the using block ends;
		// povWriter writes through this same stream.
		using (StreamWriter file = new StreamWriter(newFilePath, false)) {
			povWriter.File = file;

			ProgressCompletedCnt += 1;
			yield return null;
			
			// The XML mappings must be in place before the colour scan and writeModel, because
			// getDeclareName and the include lookups consult m_xmlElements.
			if (conf.IsUseLgeo()) {
				loadLDrawPovXml(); // load LGEO XML file
			}
			
			ProgressCompletedCnt += 1;
			yield return null;
			if (!povWriter.writeHeader()) throw new Exception("PovExporter: writeHeader failed.");

			ProgressCompletedCnt += 1;
			yield return null;
			povWriter.writeLgeoQuality(conf.m_quality);
			povWriter.writeGlobalSettings();

			ProgressCompletedCnt += 1;
			yield return null;
			povWriter.writeCamera(conf.getAspectRatioString());
			
			ProgressCompletedCnt += 1;
			yield return null;
			povWriter.writeLights(conf.cameraControlInfo);
			
			ProgressCompletedCnt += 1;
			yield return null;
			povWriter.writeSeamMacro();
			
			ProgressCompletedCnt += 1;
			yield return null;
			povWriter.writeBackgroundColor();
			
			ProgressCompletedCnt += 1;
			yield return null;
			if (conf.m_edges) {
				// Collects transformed edge points from the whole tree, starting with identity at
				// the top model, before the edge macros are written.
				scanPoints(m_pTopModel, Matrix4x4.identity);
				povWriter.writeEdgeLineMacro();
				povWriter.writeEdgeColor();
			}
			
			ProgressCompletedCnt += 1;
			yield return null;
			// Colour 7 is declared even when no primitive uses it.
			m_colorsUsed.Add(7);
			// scanModelColors marks models in m_processedModels; writeModelColors clears that set,
			// so writeModel, which relies on the same set, starts fresh.
			if (!scanModelColors(m_pTopModel, false)) throw new Exception("PovExporter: scanModelColors failed.");
			
			ProgressCompletedCnt += 1;
			if (!writeModelColors()) throw new Exception("PovExporter: writeModelColors failed.");
			
			ProgressCompletedCnt += 1;
			yield return null;
			// Called whether or not edges are enabled; with edges off, no points are added to the
			// lists during this run.
			povWriter.writeEdges(ref m_edgePoints, ref m_condEdgePoints);

			ProgressCompletedCnt += 1;
			yield return null;
			// Declares every model depth-first; the top model's own parts advance the progress
			// count inside writeModel.
			writeModel(m_pTopModel, Matrix4x4.identity, false);

			povWriter.writeMainModel();

			ProgressCompletedCnt += 1;
			yield return null;
			// A floor is written only when the camera's y position is below zero.
			if (conf.cameraPosition.y < 0) {
				povWriter.writeFloor();
			}

			// Jumps to the total because the per-step increments do not necessarily add up to it.
			ProgressCompletedCnt = ProgressTotalCnt;

			povWriter.flush();
		}
	}

	/// <summary>
	/// Writes the render INI file, starts the renderer (through a bash script on macOS, directly on
	/// Windows), and yields once per frame until the process exits. The process is registered in
	/// BelleMex.Instance.PovExportProcess under this exporter for the duration of the render.
	/// </summary>
	public IEnumerator _doImageExport(string tempDir, string tempFileNamePrefix, string finalImagePath, bool isMac) {
		var tempFileName = tempFileNamePrefix + ".pov";
		var tempImageFileName = tempFileNamePrefix + conf.ImageFormat;
		var tempScriptFullPath = Path.Combine(tempDir, tempFileNamePrefix + ".sh");
		
		// A povray.ini in the cached application-data folder is deleted first, so only the
		// per-render INI file passed on the command line takes effect.
		string globalIniFilePath = Path.Combine(_cachedApplicationDataDirectory, "povray.ini");
		if (File.Exists(globalIniFilePath)) {
			File.Delete(globalIniFilePath);
		}
		
		var renderIniFileName = "povray_" + tempFileNamePrefix + ".ini";
		string renderIniFilePath = Path.Combine(_povRayRenderCachedDataPath, renderIniFileName);
		// The INI file receives bare file names for the scene and image, not full paths.
		CreateIniFile(renderIniFilePath, tempFileName, tempImageFileName, isMac);
		yield return null;
		
		Process process = new Process();
		BelleMex.Instance.PovExportProcess.Add(this, process);
		process.StartInfo.WorkingDirectory = Path.GetFullPath(_povRayRenderCachedDataPath);
		if (isMac) {
			finalImagePath = Path.GetFullPath(finalImagePath);
			// Escapes the characters that are special inside a bash double-quoted string.
			// Backslashes are doubled first, so the backslashes added for quote, $ and backtick
			// are not doubled again; for example, a"b$c becomes a\"b\$c.
			finalImagePath = finalImagePath.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");

			var tempScript = "#!/bin/bash\n\n";
			// Puts the bundled mac/lib folder in front of the dynamic library search path, so the
			// renderer binary finds its libraries.
			var additionalPath = "export DYLD_LIBRARY_PATH=\"" + Path.Combine(WorkingDir, "mac/lib/") + "\":$DYLD_LIBRARY_PATH;" + Environment.NewLine;
			tempScript += additionalPath;
			tempScript += "cd \"" + _povRayRenderCachedDataPath + "\";" + Environment.NewLine;
			tempScript += "\"" + PovBinPath + "\" \"" + renderIniFilePath + "\";" + Environment.NewLine;
			// The renderer writes the image beside the scene, under tempDir; the script moves it
			// to the escaped final path.
			var moveCommand = "mv \"" + Path.Combine(tempDir, tempImageFileName) + "\" \"" + finalImagePath + "\";" +
			                  Environment.NewLine;
			tempScript += moveCommand;
			if (!conf.IsQueueItem) {
				tempScript += "open \"" + finalImagePath + "\"";
			}
			// The script is rewritten for every render so that it matches the current paths and
			// queue mode.
			if (File.Exists(tempScriptFullPath)) {
				File.Delete(tempScriptFullPath);
			}
			using (StreamWriter file = new StreamWriter(tempScriptFullPath, false)) {
				file.Write(tempScript);
				file.Flush();
			}

			// Interactive renders run the script in a Terminal tab through osascript. The
			// AppleScript waits while the tab is busy and then quits Terminal if it had not been
			// running and has only this window and tab; otherwise it closes the window. Queued
			// renders run bash directly without Terminal.
			if (!conf.IsQueueItem) {
				var activate = conf.IsQueueItem ? "" : "activate";
				var appleScript = @"tell application ""Terminal""
					set isRunning to (application ""Terminal"" is running)
					if isRunning then
						set myTab to do script """;
				appleScript += "/bin/bash \\\"" + tempScriptFullPath + "\\\"";
				appleScript += @"""
					else
						set myTab to do script """;
				appleScript += "/bin/bash \\\"" + tempScriptFullPath + "\\\"";
				appleScript += @""" in window 1
					end if
					" + activate + @"
					delay 1
					set myWindow to (first window whose tabs contains myTab)
					tell myWindow
						repeat while myTab is busy
							delay 0.2
						end repeat
						delay 0.3
						set numWin to the count (the windows of application ""Terminal"")
						if (not isRunning) and (number of tabs of myWindow = 1) and (numWin = 1) then
							quit
						else
							close
						end if
					end tell
				end tell";

				process.StartInfo.FileName = @"/usr/bin/osascript";
				// The whole AppleScript is passed as one -e argument inside single quotes; the
				// script path inside it uses escaped double quotes.
				process.StartInfo.Arguments = @"-e '" + appleScript + "'";
			} else {
				process.StartInfo.FileName = @"/bin/bash";
				process.StartInfo.Arguments = "\"" + tempScriptFullPath + "\"";
			}
		}
		else {
			var arg0 = "\"" + PovBinPath + "\"";
			// /EXIT makes the Windows renderer quit after rendering, so HasExited becomes true and
			// the wait loop below can finish.
			var arg1 = "/EXIT \"" + renderIniFilePath + "\"";
			process.StartInfo.FileName = arg0;
			process.StartInfo.Arguments = arg1;
		}
		// Queued renders start without a visible window.
		if (conf.IsQueueItem) {
			process.StartInfo.CreateNoWindow = true;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
		}
		process.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
		process.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);
		process.EnableRaisingEvents = true;
		
		process.Start();
        // The priority can be set only once the process is running, so it is applied right after
        // Start.
        process.PriorityClass = RenderPref.Instance.ProcessPriority;
		// Polls once per frame instead of blocking, keeping the caller's frame loop running while
		// the renderer works.
		while (!process.HasExited) {
			yield return null;
		}
		// Unregistered only after the process has exited.
		BelleMex.Instance.PovExportProcess.Remove(this);
	}
	
	private static void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
	{
		// Output is logged under Test, which log does not print unless that category is enabled.
		PovExporter.log(PovExporter.LogType.Test, outLine.Data);
	}
	
	// collect edge points; conditional ones only when enabled.
	private void scanEdgePoint(Vector3 point, bool isConditionalLine = false) {
		if (isConditionalLine) {
			if (conf.m_conditionalEdges) {
				m_condEdgePoints.Add(point);
			}
		} else {
			m_edgePoints.Add(point);
		}
	}

	/// <summary>
	/// Walks the tree, composing parent times child transforms, so every vertex is stored in
	/// top-model space. Hidden primitives, comments and conditional lines are skipped.
	/// MultiplyPoint3x4 applies rotation, scale and translation but ignores the projective row.
	/// </summary>
	private void scanPoints(LDrawModel model, Matrix4x4 matrix) {
		foreach (var step in PovHelper.getModelToDraw(model).Steps) {
			foreach (var prim in step.SubPrimitives) {
				if (prim.IsHided)
					continue;
				if (prim is LDrawComment) {
					continue;
				}

				var ldrawPart = prim as LDrawPart;
				if (ldrawPart != null) {
					var subMatrix = matrix * ldrawPart.TransformMatrix;
					scanPoints(ldrawPart.Model, subMatrix);
				} else if (prim is LDrawConditionalLine) {
					// ignore
				} else {
					foreach (var v in prim.Vertices) {
						var vertex = matrix.MultiplyPoint3x4(v);
						scanEdgePoint(vertex);
					}
				}
			}
		}
	}

	/// <summary>
	/// Records every colour code used by visible part references and by visible non-line
	/// primitives. Each model is visited once, keyed by its non-mirrored declare name, and the
	/// in-part flag stays true below the first single part. Colour 16 is recorded as is. Always
	/// returns true.
	/// </summary>
	private bool scanModelColors(LDrawModel model, bool inPart) {
		var modelName = getDeclareName(model, false, inPart);
		if (m_processedModels.Contains(modelName)) {
			return true;
		}
		m_processedModels.Add(modelName);
		foreach (var step in PovHelper.getModelToDraw(model).Steps) {
			foreach (var prim in step.SubPrimitives) {
				if (prim.IsHided)
					continue;
				if (prim is LDrawPart) {
					var partModel = (prim as LDrawPart).Model;
					if (partModel != null) {
						m_colorsUsed.Add(prim.ColorCode);
						scanModelColors(partModel, PovHelper.IsASinglePart(partModel) || inPart);
					}
				} else if (prim is LDrawComment) {
					// Ignore
				} else if (prim is LDrawLine || prim is LDrawConditionalLine) {
					// Ignore
				} else {
					m_colorsUsed.Add(prim.ColorCode);
				}
			}
		}
		return true;
	}
    
	/// <summary>
	/// Declares every collected colour and then clears m_processedModels, so writeModel can reuse
	/// the set for its own visit tracking.
	/// </summary>
	private bool writeModelColors() {
		foreach (var colorCode in m_colorsUsed) {
			povWriter.writeColorDeclaration(colorCode);
		}
		m_processedModels.Clear();
		return true;
	}

	/// <summary>
	/// Builds and caches the POV identifier for a model file. For example, "3001.dat" mirrored,
	/// with smooth curves off, gets the key "3001.dat:mirror" and the name
	/// "LDX_3001_dot_dat_mirror". Names mapped in the XML skip every suffix, so all their variants
	/// share one key.
	/// </summary>
	public string getDeclareName(string modelFilename, bool mirrored, bool inPart = false, bool isPart = false) {
		var rawFileName = modelFilename;
		modelFilename = modelFilename.ToLower();
		var isXmlName = m_xmlElements.ContainsKey(modelFilename);
		string key;
		if (mirrored && (!isXmlName)) {
			key = modelFilename + ":mirror";
		}
		else {
			key = modelFilename;
		}
		
		if (conf.m_smoothCurves && (!isXmlName)) {
			if (inPart) {
				if (isPart) {
					key += ":sub_part";
				}
				else {
					key += ":in_part";
				}
			}
		}

		// The key is lowercased, so "A.dat" and "a.dat" share whichever name was generated first,
		// including that name's original case.
		string result;
		if (m_declareNames.TryGetValue(key, out result)) {
			return result;
		}

		string baseName;
		string name;

		// Encoding to ASCII turns non-ASCII characters into '?', so the round trip differs exactly
		// when the name has a non-ASCII character; such names get a numbered identifier instead.
		var isAscii = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(rawFileName)) == rawFileName;
		if (!isAscii) {
			baseName = "LDX2_submodel_not_in_ascii_" + uniqueNameGenerator++;
		}
		else {
			baseName = "LDX_" + replaceSpecialChacters(rawFileName); // Assume filenames are ASCII only
		}

		if (Char.IsDigit(baseName[0])) {
			name = "_" + baseName; // Let's not start with a number
		}
		else {
			name = baseName;
		}
		
		if (mirrored && (!isXmlName)) {
			name += "_mirror";
		}
		if (conf.m_smoothCurves && (!isXmlName)) {
			if (inPart) {
				if (isPart) {
					name += "_sub_part";
				}
				else {
					name += "_in_part";
				}
			}
		}

		m_declareNames[key] = name;
		return name;
	}

	/// <summary>
	/// The top model always gets m_topModelName, whatever mirrored and inPart are; every other
	/// model goes through its possibly shortened file name.
	/// </summary>
	public string getDeclareName(LDrawModel model, bool mirrored, bool inPart = false) {
		if (model == m_pTopModel) {
			return m_topModelName;
		} else {
			return getDeclareName(getModelFilename(model), mirrored, inPart, PovHelper.IsASinglePart(model));
		}
	}

	/// <summary>
	/// Names up to 50 characters are returned as they are. Longer names get a generated replacement
	/// the first time they are seen, and the same replacement afterwards, e.g. newmodelname_1.
	/// </summary>
	private string getModelFilename(LDrawModel model) {
		var modelFilename = model.FileName;
		if (model.FileName.Length > MaxModelFileNameLength && !_longModelFileNameConvertingDic.TryGetValue(model.FileName, out modelFilename)) {
			modelFilename = NewModelFileName();
			_longModelFileNameConvertingDic[model.FileName] = modelFilename;
			_newNameSetForlongModelFileName.Add(modelFilename);
		}

		return modelFilename;
	}

	/// <summary>
	/// Returns the first newmodelname_N, counting from 1, that has not already been handed out and
	/// that the target file accepts as a new submodel name.
	/// </summary>
	private string NewModelFileName() {
		var index = 1;
		var modelFilename = $"newmodelname_{index}";
		
		while (_newNameSetForlongModelFileName.Contains(modelFilename.ToLower()) || !_targetLDrawFile.IsNewSubModelFileName(modelFilename.ToLower())) {
			index++;
			modelFilename = $"newmodelname_{index}";
		}

		return modelFilename;
	}
	
	/// <summary>
	/// Replaces each mapped character with its token and keeps all others; for example, "my
	/// part.dat" becomes "my_space_part_dot_dat".
	/// </summary>
	private string replaceSpecialChacters(string str) {
		var result = "";
		for (int i = 0; i < str.Length; i++) {
			string replace;
			if (sm_replacementChars.TryGetValue(str[i], out replace)) {
				result += replace;
			}
			else {
				result += str[i].ToString();
			}
		}

		return result;
	}
	
	// ************************** PRINT POV MODEL DEFINITIONS FROM OTHER LIBRARIES ***********************************

	private bool findXmlModelInclude(LDrawModel model) {
		var modelFilename = getModelFilename(model).ToLower();
		PovElement povElement;
		if (m_xmlElements.TryGetValue(modelFilename, out povElement)) {
			foreach (var item in povElement.povCodes) {
				povWriter.writeCode(item, true);
			}

			var i = 0;
			foreach (string item in povElement.povFilenames) {
				LDrawModel primitiveModel = null;
				if (i == povElement.povFilenames.Count - 1) {
					primitiveModel = model;
				}
				povWriter.writeInclude(item, true, primitiveModel);
				i++;
			}

			var mainName = povWriter.findMainPovName(povElement);
			m_declareNames[modelFilename] = mainName;
			m_declareNames[modelFilename + ":mirror"] = mainName;
			m_matrices[modelFilename] = povElement.matrix;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Tries the XML mapping first, then, when replacements are enabled, a same-named .inc file in
	/// the search path; for example, "3001.dat" is looked up as "3001.inc". Returns false when
	/// neither provides a declaration.
	/// </summary>
	private bool findModelInclude(LDrawModel model) {
		if (conf.IsUseLgeoModel() && findXmlModelInclude(model)) {
			return true;
		}
		
		if (!conf.m_findReplacements) {
			return false;
		}
		var modelFilename = getModelFilename(model);

		var dot = modelFilename.LastIndexOf(".");
		if (dot >= 0) {
			modelFilename = modelFilename.Substring(0, dot);
		}

		modelFilename += ".inc";

		foreach (var dname in m_searchPath) {
			string incFilename = Path.Combine(dname, modelFilename);
			if (File.Exists(incFilename)) {
				using (StreamReader reader = new StreamReader(incFilename)) {
					var haveName = false;
					string declare = "";
					string s;
					// Reads the whole file, so the last #declare that yields a name wins. The name
					// must be followed by a space or tab: "#declare lg_x = union" gives "lg_x",
					// while "#declare lg_x=union" adds no name.
					while ((s = reader.ReadLine()) != null) {
						// A null argument makes TrimStart remove leading white space.
						s = s.TrimStart(null);
						if (PovHelper.stringHasCaseInsensitivePrefix(s, "#declare")) {
							s = s.Substring("#declare".Length);
							s = s.TrimStart(null);
							var nameEnd = s.IndexOfAny(new[] { ' ', '\t' });
							if (nameEnd > 0) {
								declare = s.Substring(0, nameEnd);
							}
							if (declare.Length > 0) {
								haveName = true;
							}
						}
					}
					if (haveName) {
						// Only the plain lowercased key is registered, so lookups with mirror or
						// part suffixes keep their generated names.
						m_declareNames[getModelFilename(model).ToLower()] = declare;
						povWriter.writeInclude(modelFilename, true, model);
						return true;
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Writes children before the parent, so the parent's object can reference declarations that
	/// already exist. Each declare name is written once, and models found as includes get no
	/// children. A parent joins _macroModels when it references, with colour 16, a child that has
	/// an atlas or is itself a macro.
	/// </summary>
	private bool writeModel(LDrawModel model, Matrix4x4 matrix, bool inPart) {
		log(LogType.WriteModel, "- - - - writeModel: " + model.ModelName);
		var mirrored = PovHelper.hasMirroredStud(conf.m_unmirrorStuds, model, matrix);
		var declareName = getDeclareName(model, mirrored, inPart);

		if (m_processedModels.Contains(declareName) || m_emptyModels.Contains(declareName)) {
			return true;
		}

		m_processedModels.Add(declareName);
		log(LogType.WriteModel, "\t- - - - " + model.ModelName + " isPart=" + PovHelper.IsASinglePart(model));
		var foundInclude = findModelInclude(model);
		if (!foundInclude) {
			log(LogType.WriteModel, "Steps= " + model.Steps.Count);
			foreach (var step in PovHelper.getModelToDraw(model).Steps) {
				foreach (var prim in step.SubPrimitives) {
					if (prim.IsHided)
						continue;

					if (prim is LDrawPart) {
						var part = prim as LDrawPart;
						var subModel = part.Model;
						if (subModel != null) {
							// Divided-vertex subparts are declared first, outside any part context
							// (inPart false), with their own transforms.
							if(subModel.subPartsForDividingVertex != null) {
								foreach (var item in subModel.subPartsForDividingVertex) {
									writeModel(item.Model, matrix * item.TransformMatrix, false);
								}
							}
							log(LogType.WriteModel, "- - - - writeModel: " + subModel.ModelName);
							var subModelMatrix = matrix * part.TransformMatrix;
							// Once the walk enters a single part, everything below it is treated
							// as inside a part, which changes its declare-name suffix when smooth
							// curves are enabled.
							var subModelInPart = inPart || PovHelper.IsASinglePart(model);
							var subModelMirrored = PovHelper.hasMirroredStud(conf.m_unmirrorStuds, model, matrix);
							var subModelDeclareName = getDeclareName(subModel, subModelMirrored, subModelInPart);
							writeModel(subModel, subModelMatrix, subModelInPart);
							if (part.ColorCode == 16) {
								if (subModel.Atlas != null || _macroModels.Contains(subModelDeclareName)) {
									_macroModels.Add(declareName);
								}
							}
						}

						// Each part reference in the top model advances progress by one, matching
						// the part count added to ProgressTotalCnt.
						if (model == m_pTopModel) {
							ProgressCompletedCnt += 1;
						}
					}
				}
			}
			// The parent's object is written only after all its children, so _macroModels already
			// reflects them when writeModelObject checks it.
			return writeModelObject(model, mirrored, matrix, inPart);
		} else {
			return true;
		}
	}
	
	/// <summary>
	/// Collects visible triangles and quads (and lines when smooth curves are on) into a
	/// colour-to-shapes map, replacing colour 16 with the inherited colorNumber. With smooth
	/// curves, it recurses into sub-files that primitive substitution does not handle. Returns true
	/// when geometry or a non-empty child reference is found; the top model always returns true.
	/// </summary>
	private bool findModelGeometry(LDrawModel model, ref Dictionary<int /* color */, List<PovShape>> colorGeometryMap, bool mirrored, Matrix4x4 matrix, bool inPart, bool isTopCall, int colorNumber = 16) {
		var ret = false;
		var skip = false;
		var fileName = getModelFilename(model);
		log(LogType.FindGeo, "******* xml elems ******** (" + model.ModelName + "/" + model.ModelNameWOExt + "/" + model.FileName + ") " + isTopCall);
		// An element mapped in the XML contributes no collected geometry, because its shape comes
		// from the LGEO include.
		if (fileName != null && m_xmlElements.ContainsKey(fileName.ToLower())) {
			return false;
		}
		if (conf.m_smoothCurves) {
			log(LogType.FindGeo, model.ModelName + "] inPart: " + inPart + ", isTopCall: " + isTopCall);
			// The top call for a model already inside a part collects nothing of its own, because
			// its geometry is gathered into its enclosing part.
			if (inPart && isTopCall) {
				skip = true;
			}
			m_primSubCheck = true;
		}
		foreach (var step in PovHelper.getModelToDraw(model).Steps) {
			foreach (var prim in step.SubPrimitives) {
				if (prim.IsHided)
					continue;
				if (prim is LDrawPart) {
					var ldrawPart = prim as LDrawPart;
					var partModel = ldrawPart.Model;
					if (partModel != null) {
						if (!skip && conf.m_smoothCurves) {
							if (PovHelper.IsASinglePart(model) || !isTopCall) {
								if (!conf.m_primSub || !performPrimitiveSubstitution(partModel, false)) {
									var preMatrix = ldrawPart.TransformMatrix;
									// Nested calls compose transforms; the top call starts from
									// the part's own transform, because writeModelObject passes
									// identity.
									if (!isTopCall) {
										preMatrix = matrix * preMatrix;
									}
									var partColorCode = prim.ColorCode;
									// For example, a reference with colour 16 inside a call for
									// colour 4 recurses with colour 4, so the inherited colour
									// reaches its primitives.
									if (partColorCode == 16) {
										partColorCode = colorNumber;
									}

									if (findModelGeometry(
										partModel, ref colorGeometryMap, mirrored, preMatrix,
										false, false, partColorCode)) {
										ret = true;
									}
								}
							}
						}
						
						// A child part whose declaration is not empty counts as content, even when
						// no geometry was collected from it.
						if (!m_emptyModels.Contains(getDeclareName(partModel, mirrored, inPart))) {
							ret = true;
						}
					}
				} else if (prim is LDrawTriangle || prim is LDrawQuad ||
				           (conf.m_smoothCurves && prim is LDrawLine)) {
					log(LogType.SmoothGeo,
						"model=" + model.ModelName + ", skipping=" + skip + ", colorCode=" + prim.ColorCode);
					if (!skip) {
						var primColor = prim.ColorCode;
						if (primColor == 16) {
							primColor = colorNumber;
						}

						// A shape that fails to construct is logged and dropped; the other
						// primitives are still collected.
						try {
							var shape = new PovShape(
								prim.Vertices, matrix);
							List<PovShape> shapes;
							if (colorGeometryMap.TryGetValue(primColor, out shapes)) {
								shapes.Add(shape);
							} else {
								colorGeometryMap.Add(primColor, new List<PovShape>{shape});
							}
							ret = true;							
						} catch (Exception e) {
							UnityEngine.Debug.LogException(e);
						}
					}
				}

			}
		}
		if (isTopCall) {
			foreach (var pair in colorGeometryMap) {
				log(LogType.SmoothGeo2, "\tshapes: color=" + pair.Key + ", count = " + pair.Value.Count);
			}
		}
		m_primSubCheck = false;
		if (model == m_pTopModel) {
			return true;
		} else {
			return ret;
		}
	}
	
	// find the PovMapping name with the attribute pair
	private PovName findPovName(PovMapping mapping, string attrName, string attrValue) {
		foreach (var item in mapping.names) {
			string value;
			if (item.attributes.TryGetValue(attrName, out value) && value.Equals(attrValue)) {
				return item;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Parses the file name's leading fraction into the writer's numerator and denominator fields,
	/// which the substitute calls below read.
	/// </summary>
	private float startingFraction(String filename) {
		return PovHelper.startingFraction(filename, ref povWriter.m_filenameNumerator, ref povWriter.m_filenameDenom);
	}

	/// <summary>
	/// Maps known primitive file names to analytic shapes written by PovWriter and returns the
	/// writer's result. The low-resolution stud files listed below are never substituted. A "48/"
	/// or "48\" prefix selects the high-resolution variant.
	/// </summary>
	private bool performPrimitiveSubstitution(LDrawModel model, bool bfc) {
		var fileName = model.FileName;
		povWriter.m_modelName = fileName;

		if (conf.m_primSub) {
			var isNeg = false;
			var ringNumber = 0;
			var isRing56 = false;
			if (fileName != null) {
				if (fileName.Equals("LDL-LOWRES:stu2.dat", StringComparison.OrdinalIgnoreCase)) {
					return false;
				} else if (fileName.Equals("LDL-LOWRES:stu22.dat", StringComparison.OrdinalIgnoreCase)) {
					return false;
				} else if (fileName.Equals("LDL-LOWRES:stu22a.dat", StringComparison.OrdinalIgnoreCase)) {
					return false;
				} else if (fileName.Equals("LDL-LOWRES:stu23.dat", StringComparison.OrdinalIgnoreCase)) {
					return false;
				} else if (fileName.Equals("LDL-LOWRES:stu23a.dat", StringComparison.OrdinalIgnoreCase)) {
					return false;
				} else if (fileName.Equals("LDL-LOWRES:stu24.dat", StringComparison.OrdinalIgnoreCase)) {
					return false;
				} else if (fileName.Equals("LDL-LOWRES:stu24a.dat", StringComparison.OrdinalIgnoreCase)) {
					return false;
				} else if (fileName.Equals("stud.dat", StringComparison.OrdinalIgnoreCase)) {
					return povWriter.substituteStud();
				} else if (fileName.Equals("1-8sphe.dat", StringComparison.OrdinalIgnoreCase)) {
					return povWriter.substituteEighthSphere(bfc, false);
				} else if (fileName.Equals(@"48/1-8sphe.dat", StringComparison.OrdinalIgnoreCase) || fileName.Equals(@"48\1-8sphe.dat", StringComparison.OrdinalIgnoreCase)) {
					return povWriter.substituteEighthSphere(bfc, true);
				} else if (fileName.Equals("1-8sphc.dat", StringComparison.OrdinalIgnoreCase)) {
					return povWriter.substituteEighthSphereCorner(bfc, false);
				} else if (fileName.Equals(@"48/1-8sphc.dat", StringComparison.OrdinalIgnoreCase) ||
				           fileName.Equals(@"48\1-8sphc.dat", StringComparison.OrdinalIgnoreCase)) {
					return povWriter.substituteEighthSphereCorner(bfc, true);
				} else if (PovHelper.isCyli(fileName, ref isNeg, true)) {
					return povWriter.substituteCylinder(startingFraction(fileName), bfc, isNeg);
				} else if (PovHelper.isCyls(fileName, ref isNeg, true)) {
					return povWriter.substituteSlopedCylinder(startingFraction(fileName), bfc, isNeg);
				} else if (PovHelper.isCyls2(fileName, ref isNeg, true)) {
					return povWriter.substituteSlopedCylinder2(startingFraction(fileName), bfc, isNeg);
				} else if (PovHelper.isChrd(fileName, ref isNeg, true)) {
					return povWriter.substituteChrd(startingFraction(fileName), bfc, isNeg);
				} else if (PovHelper.isDisc(fileName, ref isNeg, true)) {
					return povWriter.substituteDisc(startingFraction(fileName), bfc, isNeg);
				} else if (PovHelper.isNdis(fileName, ref isNeg, true)) {
					return povWriter.substituteNotDisc(startingFraction(fileName), bfc, isNeg);
				} else if (PovHelper.isEdge(fileName, ref isNeg, true)) {
					return povWriter.substituteCircularEdge(startingFraction(fileName), isNeg);
				} else if (PovHelper.isCon(fileName, ref isNeg, true)) {
					// The count follows the first 6 characters of the name, or 3 characters later
					// when isNeg is set; for example, "1-4con12.dat" reads from "12.dat".
					var conStart = 0;
					if (isNeg) {
						conStart = 3;
					}
					int con_count = PovHelper.startingInt(fileName.Substring(6 + conStart));
					return povWriter.substituteCone(startingFraction(fileName), con_count, bfc, isNeg);
				} else if (PovHelper.isRing(fileName, ref ringNumber, ref isRing56, ref isNeg, true)) {
					if (isRing56) {
						return povWriter.substituteRing(startingFraction(fileName), ringNumber, bfc, isNeg, false);
					} else {
						return povWriter.substituteRing(1, ringNumber, bfc, isNeg, true);
					}
				} else if (PovHelper.isTorus(fileName, true, ref isNeg, true)) {
					int major;
					float minor;
					var torusStart = 0;
					// When isNeg is set, a 3-character prefix is dropped first. The denominator is
					// then read from position 1 and the major value from position 4, and minor is
					// 1 divided by the denominator; a denominator of 4 gives 0.25.
					string tmp = fileName;
					if (isNeg) {
						tmp = tmp.Substring(3);
					}
					povWriter.m_filenameNumerator = 1;
					povWriter.m_filenameDenom = PovHelper.startingInt(tmp.Substring(1 + torusStart));
					major = PovHelper.startingInt(tmp.Substring(4 + torusStart));
					minor = 1f / povWriter.m_filenameDenom;
					if (PovHelper.isTorusO(fileName, ref isNeg, true)) {
						var torusOStart = 0;
						if (isNeg) {
							torusOStart = 3;
						}
						// An 'R' at the start of an outer-torus name (after any negation prefix)
						// flips the sign of major.
						if (Char.ToUpper(fileName[torusOStart]).Equals('R')) {
							major = -major;
						}
						return povWriter.substituteTorusIO(false, minor, major, bfc, isNeg);
					} else if (PovHelper.isTorusI(fileName, ref isNeg, true)) {
						return povWriter.substituteTorusIO(true, minor, major, bfc, isNeg);
					} else if (PovHelper.isTorusQ(fileName, ref isNeg, true)) {
						return povWriter.substituteTorusQ(minor, major, bfc, isNeg);
					}
				}
			}
		}
		// This check sits outside the m_primSub block. When light geometry is disabled, light.dat
		// counts as handled, so nothing is emitted for it.
		if (conf.m_noLightGeom && povWriter.m_modelName != null && fileName.Equals("light.dat", StringComparison.OrdinalIgnoreCase)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Writes one model's declaration: primitive substitution may handle the model completely,
	/// empty models are recorded instead of written, plain models emit part references and
	/// collected geometry, and atlas models emit a PNG texture plus texture geometry. The top model
	/// also gets the common section before the declaration is closed.
	/// </summary>
	private bool writeModelObject(LDrawModel model, bool mirrored, Matrix4x4 matrix, bool inPart) {
		log(LogType.WriteModel, "- - - - writeModelObject: " + model.ModelName);
		if (conf.m_primSub && performPrimitiveSubstitution(model, false)) {
			return true;
		}
		
		var declareName = getDeclareName(model, mirrored, inPart);
		log(LogType.WriteModel, "- - - - writeModelObject declareName: " + declareName);
		// Add returns false for a name that was already written, so each declaration appears only
		// once in the file.
		if (!m_writtenModels.Add(declareName)) {
			return true;
		}
		var colorCode = 16;
		var colorGeometryMap = new Dictionary<int, List<PovShape>>();
		var smoothPrimSub = true;
		// Passing true for isTopCall makes findModelGeometry treat this as the outermost call.
		if (!findModelGeometry(model, ref colorGeometryMap, mirrored, Matrix4x4.identity, inPart, smoothPrimSub, colorCode)) {
			// Divided models are written even without collected geometry, because their content is
			// in their subparts.
			if (!model.isDividedModel) {
				log(LogType.WriteModel, "]]]] empty - " + declareName);
				m_emptyModels.Add(declareName);
				return true;
			}
		}
		
		var insideRadius = false;
	
		var topLevel = false;
		var studsStarted = false;
		var insideRadiusStarted = false;

		var inPlaceMacro = _macroModels.Contains(declareName);
		povWriter.writeModelObjectDeclareBegin(declareName, model, inPlaceMacro);
		var applySeamMatrix = PovHelper.ArePartsEligibleForSeamMatrix(model);
		if (model.Atlas == null) {
			foreach (LDrawStep step in PovHelper.getModelToDraw(model).Steps) {
				foreach (var prim_ in step.SubPrimitives) {
					if (prim_.IsHided) {
						continue;
					}

					{
						var prim = prim_ as LDrawPart;
						if (prim != null) {
							writeModelLine(
								prim, ref studsStarted,
								matrix,
								inPart || PovHelper.IsASinglePart(model), applySeamMatrix);
							continue;
						}
					}

					{
						var prim = prim_ as LDrawComment;
						if (prim != null) {
							// A comment ends any open run of studs, so the stud grouping does not
							// span a comment.
							povWriter.endStuds(ref studsStarted);
							writeCommentLine(
								prim, ref insideRadius, ref topLevel, ref insideRadiusStarted);
							continue;
						}
					}
				}
			}

			povWriter.endStuds(ref studsStarted);

			if (insideRadius) {
				UnityEngine.Debug.Log(new StringBuilder("0 L3P ENDPOV missing from file.").ToString());
			}
			// Collected geometry is written after all part references, inside the same
			// declaration.
			povWriter.writeGeometry(ref colorGeometryMap);
		}
		else {
			if (!m_textureImage.ContainsKey(model.FileName)) {
				if (model.Atlas.AtlasTexture == null) {
					// FlattenModel is called when no atlas texture exists yet; the texture is then
					// encoded to PNG.
					_flattener.FlattenModel(model);
				}
				var bytes = model.Atlas.AtlasTexture.EncodeToPNG();
				
				var filePath = Path.GetDirectoryName(conf.povPath);
				var fileBaseName = Path.GetFileNameWithoutExtension(conf.povPath) + "-Tex";
				var fileName = fileBaseName + ".png";
				string path = Path.Combine(filePath, fileName);
				int i = 2;
				// Existing files are never overwritten: with a.pov, the names tried are a-Tex.png,
				// a-Tex_2.png, a-Tex_3.png and so on.
				while (File.Exists(path)) {
					fileName = fileBaseName + "_" + (i++) + ".png";
					path = Path.Combine(filePath, fileName);
				}

				Stream outputStream = new FileStream(path, FileMode.Create);
				outputStream.Write(bytes, 0, bytes.Length);
				outputStream.Close();
				m_textureImage.Add(model.FileName, path);
			}
			povWriter.writeGeometryForTexturePart(model);

			if (model.subPartsForDividingVertex != null) {
				foreach (LDrawPart prim in model.subPartsForDividingVertex) {
					writeModelLine(prim, ref studsStarted, matrix, false, applySeamMatrix);
					continue;
				}
			}
		}

		if (model == m_pTopModel) {
			povWriter.writeCommon();
		}
		povWriter.writeModelObjectDeclareEnd(model, inPlaceMacro);
		return true;
	}

	/// <summary>
	/// Emits one reference to a part's declaration, computing mirroring from the combined
	/// transform. References to empty models are dropped, and consecutive stud references are
	/// grouped between startStuds and endStuds.
	/// </summary>
	private void writeModelLine(LDrawPart part, ref bool studsStarted, Matrix4x4 matrix, bool inPart, bool applySeamMatrix) {
		log(LogType.WriteModel, "------ [WML] 0");
		var partModel = part.Model;
		if (partModel == null) {
			return;
		}
		log(LogType.WriteModel, "------ [WML] 1 not null");
		var mirrored = PovHelper.hasMirroredStud(conf.m_unmirrorStuds, partModel, matrix * part.TransformMatrix);
		var declareName = getDeclareName(partModel, mirrored, inPart);

		// Don't bother emitting model references for those which will be totally empty.
		if (m_emptyModels.Contains(declareName)) {
			foreach(var i in m_emptyModels)
				log(LogType.WriteModel, "\t\t" + i);
			log(LogType.WriteModel, "------ [WML] 2 empty: " + declareName);
			return;
		}
		log(LogType.WriteModel, "------ [WML] 2 possibly not empty");
		if (PovHelper.isStud(partModel)) {
			povWriter.startStuds(ref studsStarted);
		} else {
			povWriter.endStuds(ref studsStarted);
		}
		log(LogType.WriteModel, "------ [WML] 3 isStud? " + PovHelper.isStud(partModel));

		PovElement povElem = null;
		var isXml = false;
		var colorCode = part.ColorCode;

		if (conf.IsUseLgeoModel()) {
			isXml = m_xmlElements.TryGetValue(getModelFilename(partModel).ToLower(), out povElem);
			log(LogType.WriteModel, "------ [WML] 4 isXml? " + isXml);
			// For a transparent colour, an LGEO element's Alternate=Clear name, when present,
			// replaces the declare name.
			if (isXml && PovHelper.isColorTransparent(colorCode)) {
				log(LogType.WriteModel, "------ [WML] 5 xml && transparent");
				var pn = findPovName(povElem, "Alternate", "Clear");
				if (pn != null) {
					declareName = pn.name;
				}
			}
		}

		povWriter.writeInnerModelLine(declareName, part, mirrored, false, ref studsStarted, inPart, _macroModels.Contains(declareName), applySeamMatrix);

		// An LGEO element with a Texture=Slope name gets a second reference for that texture,
		// written with the same transform.
		if (isXml) {
			var pn = findPovName(povElem, "Texture", "Slope");
			if (pn != null) {
				povWriter.writeInnerModelLine(pn.name, part, mirrored, true, ref studsStarted, inPart, _macroModels.Contains(pn.name), applySeamMatrix);
			}
		}
	}

	private void writeCommentLine(LDrawComment comment, ref bool ifStarted, ref bool elseStarted, ref bool povMode) {
	}
}
