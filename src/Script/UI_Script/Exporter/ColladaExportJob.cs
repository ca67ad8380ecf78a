/*
 * Writes the active model of an LDraw file as one COLLADA 1.4.1 XML document, and writes PNG atlas
 * textures next to it. ExportAsync runs fixed stages in order over the shared writer m_writer:
 * asset, camera, lights, images, effects and materials, geometries, nodes, optional animations,
 * then the visual scene. Most stages walk the model tree breadth-first from the active model and
 * skip hidden parts. Later stages reference ids written by earlier ones, so the Get*Id helpers and
 * ColladaExportJobUtility naming must agree across every stage. The geometry stage records parts
 * with no geometry in m_emptyPartsModelName, and the node stage skips those parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Services.LDraw;
using Studio.Application.Services;
using Studio.Application.Utility;
using Studio.Common;
using Studio.DataModel.Info;
using UnityEngine;
using Script.Services.ColladaExport;
using Script.Services.WantedLists;
using Studio.Presentation;

namespace Script.UI_Script.Exporter
{
	/// <summary>
	/// An instance carries one export's settings and several caches (ids, render models, written
	/// geometries, empty parts). ExportAsync fills these caches and nothing in this class clears
	/// them, so they keep their contents between calls.
	/// </summary>
	public class ColladaExportJob : IColladaExportJob
	{
		/// <summary>
		/// Folder that holds the prebuilt mesh XML files. GetColladaMesh looks for
		/// "&lt;name&gt;.xml" here, both for the stud logo and for every mesh file named in the
		/// mesh info.
		/// </summary>
		private readonly string				_colladaMeshDirectory;
		private readonly IColorLibrary		_colorLibrary;
		private readonly LDrawPathLibrary	_ldrawPathLibrary;
		private readonly ILDrawModelMeshService	_meshService;
		private readonly ILDrawModelFlattener	_flattener;
		
		
		private readonly string			_fileName;
		private readonly bool			_isClockwise;
		private readonly bool			_isRightHanded;
		/// <summary>
		/// Maps part dictionary keys to objects whose property names are mesh file names. Each
		/// value has a MaterialType and a Colors array of color numbers, where -1 stands for the
		/// part's own resolved color. It must be non-null, because GetColladaMeshInfo calls
		/// TryGetValue on it directly.
		/// </summary>
		private readonly JObject		_loadedColladaMeshInfo;
		private readonly CameraInformation _renderCameraInformation;
		private readonly bool			_showLogoOnStud;
		private readonly IProgress<BasicProgressData> _updateProgress;
		
		
		/// <summary>
		/// When true, RenderConfig must be set, because the camera, material and animation stages
		/// read it without null checks. This flag also fixes the stud logo name and reverses
		/// triangle winding whatever _isClockwise says.
		/// </summary>
		protected bool				IsForEyeSight = false;
		protected LDrawFile			LdrawFile { get; set; }
		protected TELBEVEXRendererConfig	RenderConfig = null;
		

		/// <summary>
		/// Material types used in mesh info entries. Base maps to an empty type, so its material
		/// ids get no suffix. Slope adds the rough-surface setting and gets no "-logo" twin
		/// material.
		/// </summary>
		private const string k_MaterialTypeBase					= "Base";
		private const string k_MaterialTypeSlope				= "Slope";
		private const string k_StudLogoCCWName					= "logo-lego_ccw";
		private const string k_StudLogoName						= "logo-lego";
		
		/// <summary>
		/// Number of step intervals that one falling brick's animation spans. CreateAnimations
		/// recomputes it from the root step count before the visibility and falling animations read
		/// it.
		/// </summary>
		private int m_brickFallingStepOverlap = 3;

		/// <summary>
		/// Dictionary keys of parts whose geometry came out empty. CreateGeometryLibraryAsync fills
		/// it and WriteInnerNode reads it, so no node instances a geometry that was never written.
		/// </summary>
		private HashSet<string>					m_emptyPartsModelName = new HashSet<string>();
		
		/// <summary>
		/// Render models cached by normalized lower-case file name. GetPartModelForRender fills it,
		/// so each part file is reloaded and re-flattened at most once per job.
		/// </summary>
		public Dictionary<string, LDrawModel>	m_modelForRender = new Dictionary<string, LDrawModel>();
		/// <summary>
		/// Maps a model file name to its unique id. Every Get*Id helper builds on this id, so a
		/// model keeps the same id in the geometry, material, node and animation stages.
		/// </summary>
		private Dictionary<string, string>		m_modelNameToId = new Dictionary<string, string>();
		private Dictionary<string, string>		m_modelNameToTextureImageId = new Dictionary<string, string>();
		/// <summary>
		/// Part key to model for each part whose geometry has been attempted, so each geometry
		/// element is emitted only once.
		/// </summary>
		private Dictionary<string, LDrawModel>	m_partsDict = new Dictionary<string, LDrawModel>();

		private Dictionary<LDrawPart, string>	m_partToInnerNodeId = new Dictionary<LDrawPart, string>();

		/// <summary>
		/// Shared by every Create* and Write* method. ExportAsync first points it at an in-memory
		/// buffer, then at the output file for the final copy.
		/// </summary>
		private StreamWriter					m_writer;


		/// <summary>
		/// Copies the export settings and sets ProgressTotal to the number of parts that the
		/// part-out service flattens out of the active model. CreateGeometryLibraryAsync then
		/// counts Progress against that total.
		/// </summary>
		public ColladaExportJob(
			string								colladaMeshDirectory,
			CameraInformation					cameraInformation,
			ColladaExportJobConfiguration		exportConfig,
			IProgress<BasicProgressData>		progressUpdate,
			IColorLibrary						colorLibrary,
			IPartOutService						partOutService,
			LDrawPathLibrary					ldrawPathLibrary,
			ILDrawModelMeshService				meshService,
			ILDrawModelFlattener				flattener
		)
		{
			_colorLibrary = colorLibrary;
			_ldrawPathLibrary = ldrawPathLibrary;

			LdrawFile = exportConfig.LDrawFile;
			_renderCameraInformation = cameraInformation;
			_meshService = meshService;
			_flattener = flattener;
			_loadedColladaMeshInfo = exportConfig.LoadedColladaMeshInfo;
			_isRightHanded = exportConfig.IsRightHanded;
			_isClockwise = exportConfig.IsClockwise;
			_showLogoOnStud = exportConfig.ShowLogoOnStud;
			_fileName = exportConfig.OutputFilePath;
			_colladaMeshDirectory = colladaMeshDirectory;
			_updateProgress = progressUpdate;
			
			var tempModelsForCount = new List<LDrawPart>();
			partOutService.FlattenModel(LdrawFile.ActiveModel, tempModelsForCount);
			ProgressTotal = tempModelsForCount.Count;
		}
		
		public LDrawModel Model => LdrawFile.ActiveModel;
		public int Progress { get; private set; }
		public int ProgressTotal { get; protected set; }
		public bool IsRunning { get; private set; }

		/// <summary>
		/// Name of the logo mesh file and of the geometry id that logo nodes instance. The
		/// counter-clockwise variant is used only when IsForEyeSight is false and _isClockwise is
		/// false; in every other case it is the plain name.
		/// </summary>
		private string StudLogoName
		{
			get
			{
				if( !IsForEyeSight )
					return _isClockwise ? k_StudLogoName : k_StudLogoCCWName;
				else
					return k_StudLogoName;
			}
		}
		
		/// <summary>
		/// Virtual hook read by both the geometry stage (whether to write the logo geometry) and
		/// the node stage (whether to write logo nodes), so overriding it switches both together.
		/// </summary>
		protected virtual bool IsShowLogoOnStud()
		{
			return _showLogoOnStud;
		}

		/// <summary>
		/// Returns null when the key is missing. Callers treat null as "build the geometry from
		/// mesh service data". The cast throws if the stored token is not a JSON object.
		/// </summary>
		private JObject GetColladaMeshInfo(string key)
		{
			if( _loadedColladaMeshInfo.TryGetValue(key, out var result) )
			{
				return (JObject)result;
			}
			return null;
		}

		/// <summary>
		/// Swaps the second and third number of every triple in each float_array of a geometry XML
		/// string, then returns the outer XML of the root geometry element. Example: "1 2 3 4 5 6"
		/// becomes "1 3 2 4 6 5". Values are parsed and printed with the invariant culture, so
		/// decimal points survive any locale.
		/// </summary>
		private static string ConvertIntoLeftHandedCoordinate(string xmlString)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources referenced by the mesh file are not resolved
			// while it loads.
			doc.XmlResolver = null;
			doc.LoadXml(xmlString);
			XmlNodeList floatArrayNodes = doc.SelectNodes("//float_array");
			foreach (XmlNode node in floatArrayNodes) 
			{
				// TrimEnd stops Split from producing an empty last entry. The loop reads three
				// entries at a time, so the count must be a multiple of three.
				var floatArray = node.InnerText.TrimEnd().Split(' ');
				for (int i = 0; i < floatArray.Length; i += 3)
				{
					float z = float.Parse(floatArray[i], CultureInfo.InvariantCulture);
					float y = float.Parse(floatArray[i + 2], CultureInfo.InvariantCulture); // Swap Y and Z
					float x = float.Parse(floatArray[i + 1], CultureInfo.InvariantCulture);
					
					floatArray[i] = z.ToString(CultureInfo.InvariantCulture);
					floatArray[i + 1] = y.ToString(CultureInfo.InvariantCulture);
					floatArray[i + 2] = x.ToString(CultureInfo.InvariantCulture);
				}

				node.InnerText = string.Join(' ', floatArray);
			}
			// SelectSingleNode on the document only matches a root element named geometry. Any
			// other root makes this line throw.
			return doc.SelectSingleNode("geometry")!.OuterXml;
		}
		

		/// <summary>
		/// Reads "&lt;meshFileName&gt;.xml" from the mesh folder. If the file is missing it logs a
		/// warning, sets value to null and returns false, so callers can skip that mesh.
		/// </summary>
		private bool GetColladaMesh(string meshFileName, out string value)
		{
			string dataPath = Path.Combine(_colladaMeshDirectory, meshFileName + ".xml");
			if (File.Exists(dataPath))
			{
				value = File.ReadAllText(dataPath);
				return true;
			}

			Debug.LogWarning($"Could not find the following mesh file for {meshFileName} at path {dataPath}");
			value = null;
			return false;
		}


		/// <summary>
		/// The stages depend on this order. Images come before materials, so the image ids used by
		/// textured effects are already written. Geometry comes before nodes, so
		/// m_emptyPartsModelName is filled. The node library comes before the animations, whose
		/// channels target node sids. The output file is only opened after the closing tag, when
		/// the whole document is complete in memory.
		/// </summary>
		public async UniTask ExportAsync()
		{
			IsRunning = true;
			// Reports zero out of ProgressTotal before any stage runs.
			_updateProgress?.Report(new BasicProgressData(ProgressTotal, 0, "Exporting"));
			
			
			await using (var ms = new MemoryStream())
			await using (m_writer = new StreamWriter(ms))
			{
				m_writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				m_writer.WriteLine("<COLLADA xmlns=\"http://www.collada.org/2005/11/COLLADASchema\" version=\"1.4.1\">");
			
				CreateAssetInfo();

				CreateCameraLibrary(_renderCameraInformation);

				CreateLightLibrary();

				await CreateImageLibraryAsync();

				CreateMaterialLibrary();

				await CreateGeometryLibraryAsync();

				CreateNodeLibrary(_renderCameraInformation);

				// Animations are written only with IsForEyeSight and RenderConfig.IsAnim. With
				// IsForEyeSight true, RenderConfig must be non-null here.
				if (IsForEyeSight && RenderConfig.IsAnim)
					CreateAnimations();

				CreateVisualSceneLibrary(_renderCameraInformation);

				m_writer.WriteLine("</COLLADA>");
				// Flush pushes the writer's buffered text into the MemoryStream before ToArray
				// reads it; without it the end of the document would be missing.
				m_writer.Flush();

				// Reassigning m_writer does not change which writer the outer using disposes. The
				// buffered bytes are decoded with Encoding.Default and written to _fileName,
				// replacing any existing file.
				await using (m_writer = new StreamWriter(_fileName, false))
					m_writer.Write(System.Text.Encoding.Default.GetString(ms.ToArray()));
			}
			
			IsRunning = false;
		}

		/// <summary>
		/// The unit declares one LDU as 0.04 m, the scale of every coordinate written later. The
		/// timestamps use DateTime.ToString with the current culture.
		/// </summary>
		private void CreateAssetInfo()
		{
			m_writer.WriteLine("<asset>");
			m_writer.WriteLine("\t<created>" + DateTime.UtcNow.ToString() + "</created>");
			m_writer.WriteLine("\t<modified>" + DateTime.UtcNow.ToString() + "</modified>");
			m_writer.WriteLine("\t<unit name=\"LDU\" meter=\"0.04\" />");
			//	Putting <up_axis> as Y_UP for <asset> field.
			//	This info can help EyeSight convert from Y_UP to Z_UP
			m_writer.WriteLine("\t<up_axis>Y_UP</up_axis>");
			m_writer.WriteLine("</asset>");
		}

		/// <summary>
		/// Writes the single camera "camera_id_main", which CreateCamerasAndLights instances. The
		/// resolution is 1024x768 unless IsForEyeSight supplies RenderConfig sizes. xfov comes from
		/// RenderManager.GetHFov using the camera's vertical field of view and that resolution.
		/// </summary>
		private void CreateCameraLibrary(CameraInformation cameraInformation)
		{
			m_writer.WriteLine("<library_cameras>");
			m_writer.WriteLine("\t<camera id=\"camera_id_main\">");
			m_writer.WriteLine("\t\t<optics><technique_common>");

			int imgWidth = IsForEyeSight ? RenderConfig.ImageWidth : 1024;
			int imgHeight = IsForEyeSight ? RenderConfig.ImageHeight : 768;
			float xfov = RenderManager.GetHFov(cameraInformation.fieldOfView, imgWidth, imgHeight);
			if ( cameraInformation.orthographic ) 
			{
				m_writer.WriteLine("\t\t\t<orthographic>");
				// Float division. 1024 / 768 is written as about 1.3333, using the invariant
				// culture.
				m_writer.WriteLine("\t\t\t\t<aspect_ratio> " + ((float)imgWidth / imgHeight).ToString(CultureInfo.InvariantCulture) + " </aspect_ratio>");
				// xmag scales the orthographic size by the aspect ratio. A size of 300 at 1024x768
				// gives 300 / 768 * 1024 = 400.
				m_writer.WriteLine("\t\t\t\t<xmag>" + (cameraInformation.orthographicSize / imgHeight * imgWidth).ToString(CultureInfo.InvariantCulture) + "</xmag> ");
				m_writer.WriteLine("\t\t\t\t<xfov>" + xfov.ToString(CultureInfo.InvariantCulture) +"</xfov>");
				m_writer.WriteLine("\t\t\t\t<znear>" + cameraInformation.nearClipPlane.ToString(CultureInfo.InvariantCulture) +"</znear>");
				m_writer.WriteLine("\t\t\t\t<zfar>" + cameraInformation.farClipPlane.ToString(CultureInfo.InvariantCulture) +"</zfar>");
				m_writer.WriteLine("\t\t\t</orthographic>");
			} 
			else 
			{
				m_writer.WriteLine("\t\t\t<perspective>");
				m_writer.WriteLine("\t\t\t\t<aspect_ratio> " + ((float)imgWidth / imgHeight).ToString(CultureInfo.InvariantCulture) + " </aspect_ratio>");
				m_writer.WriteLine("\t\t\t\t<xfov>" + xfov.ToString(CultureInfo.InvariantCulture) +"</xfov>");
				m_writer.WriteLine("\t\t\t\t<znear>" + cameraInformation.nearClipPlane.ToString(CultureInfo.InvariantCulture) +"</znear>");
				m_writer.WriteLine("\t\t\t\t<zfar>" + cameraInformation.farClipPlane.ToString(CultureInfo.InvariantCulture) +"</zfar>");
				m_writer.WriteLine("\t\t\t</perspective>");
			}
			m_writer.WriteLine("\t\t</technique_common></optics>");

			// The extra block always carries the resolution. Lens, panorama and depth-of-field
			// values are added only when IsForEyeSight is set.
			m_writer.WriteLine("\t\t<extra><technique profile = \"eyesight\">");
			m_writer.WriteLine("\t\t\t<resolution_x type=\"int\">" + imgWidth.ToString() + "</resolution_x>");
			m_writer.WriteLine("\t\t\t<resolution_y type=\"int\">" + imgHeight.ToString() + "</resolution_y>");
			
			if (IsForEyeSight)
			{
				// The lens length is written only when positive; zero or negative leaves the tag
				// out.
				if (RenderConfig.LensLength > 0)
					m_writer.WriteLine("\t\t\t<lens_mm>" + RenderConfig.LensLength.ToString(CultureInfo.InvariantCulture) + "</lens_mm>");
				// Fisheye and panorama are exclusive branches. Any other lens type writes no
				// panorama tags at all.
				if (RenderConfig.LensType == TELBEVEXRendererConfig.LensTypeT.Fisheye)
				{
					m_writer.WriteLine("\t\t\t<panorama_type type=\"string\"> fisheye_equisolid </panorama_type>");
					m_writer.WriteLine("\t\t\t<panorama_fisheye_lens_mm>" + RenderConfig.FisheyeLensLength.ToString(CultureInfo.InvariantCulture) +
									   "</panorama_fisheye_lens_mm>");
					m_writer.WriteLine("\t\t\t<panorama_fisheye_fov>" + RenderConfig.FisheyeFov.ToString(CultureInfo.InvariantCulture) +
									   "</panorama_fisheye_fov>");
				}
				else if (RenderConfig.LensType == TELBEVEXRendererConfig.LensTypeT.Panorama)
				{
					m_writer.WriteLine("\t\t\t<panorama_type type=\"string\"> equirectangular </panorama_type>");
					m_writer.WriteLine("\t\t\t<panorama_latitude_min>" + RenderConfig.PanoLatMin.ToString(CultureInfo.InvariantCulture) +
									   "</panorama_latitude_min>");
					m_writer.WriteLine("\t\t\t<panorama_latitude_max>" + RenderConfig.PanoLatMax.ToString(CultureInfo.InvariantCulture) +
									   "</panorama_latitude_max>");
					m_writer.WriteLine("\t\t\t<panorama_longitude_min>" + RenderConfig.PanoLongMin.ToString(CultureInfo.InvariantCulture) +
									   "</panorama_longitude_min>");
					m_writer.WriteLine("\t\t\t<panorama_longitude_max>" + RenderConfig.PanoLongMax.ToString(CultureInfo.InvariantCulture) +
									   "</panorama_longitude_max>");
				}

				if (RenderConfig.IsUsingDOF)
				{
					m_writer.WriteLine("\t\t\t<dof_aperture_fstop>" + RenderConfig.DOF_Fstop.ToString(CultureInfo.InvariantCulture) + "</dof_aperture_fstop>");
					m_writer.WriteLine("\t\t\t<dof_aperture_radius>" + RenderConfig.DOF_Radius.ToString(CultureInfo.InvariantCulture) + "</dof_aperture_radius>");
					m_writer.WriteLine("\t\t\t<dof_distance>" + RenderConfig.DOF_Distance.ToString(CultureInfo.InvariantCulture) + "</dof_distance>");
					m_writer.WriteLine("\t\t\t<dof_aperture_blades>" + RenderConfig.DOF_Blades.ToString() + "</dof_aperture_blades>");
					m_writer.WriteLine("\t\t\t<dof_aperture_rotation>" + RenderConfig.DOF_Rotation.ToString(CultureInfo.InvariantCulture) + "</dof_aperture_rotation>");
					m_writer.WriteLine("\t\t\t<dof_aperture_ratio>" + RenderConfig.DOF_Ratio.ToString(CultureInfo.InvariantCulture) + "</dof_aperture_ratio>");
				}
			}
			
			m_writer.WriteLine("\t\t</technique></extra>");
			m_writer.WriteLine("\t</camera>");
			m_writer.WriteLine("</library_cameras>");
		}

		/// <summary>
		/// Writes two fixed white lights, light_id_0 (directional) and light_id_1 (ambient), each
		/// with its own size and intensity. CreateCamerasAndLights places both at the camera
		/// matrix.
		/// </summary>
		private void CreateLightLibrary()
		{
			m_writer.WriteLine("<library_lights>");
			m_writer.WriteLine("\t<light id=\"light_id_0\">");
			m_writer.WriteLine("\t\t<technique_common>");
			m_writer.WriteLine("\t\t\t<directional><color> 1 1 1 </color></directional>");
			m_writer.WriteLine("\t\t</technique_common>");
			m_writer.WriteLine("\t\t<extra><technique profile=\"eyesight\">");
			m_writer.WriteLine("\t\t\t<size> 0.8 </size>");
			m_writer.WriteLine("\t\t\t<intensity> 2 </intensity>");
			m_writer.WriteLine("\t\t</technique></extra>");
			m_writer.WriteLine("\t</light>");
			m_writer.WriteLine("\t<light id=\"light_id_1\">");
			m_writer.WriteLine("\t\t<technique_common>");
			m_writer.WriteLine("\t\t\t<ambient><color> 1 1 1 </color></ambient>");
			m_writer.WriteLine("\t\t</technique_common>");
			m_writer.WriteLine("\t\t<extra><technique profile=\"eyesight\">");
			m_writer.WriteLine("\t\t\t<size> 1 </size>");
			m_writer.WriteLine("\t\t\t<intensity> 0.2 </intensity>");
			m_writer.WriteLine("\t\t</technique></extra>");
			m_writer.WriteLine("\t</light>");
			m_writer.WriteLine("</library_lights>");
		}

		/// <summary>
		/// Walks the tree breadth-first. Models rendered as submodels are queued and walked; other
		/// visible parts are handled once per dictionary key. Each such part whose model has an
		/// atlas texture gets a PNG written next to the output file and an image element. The
		/// awaits let the main loop run while the model library finishes loading parts.
		/// </summary>
		private async UniTask CreateImageLibraryAsync()
		{
			m_writer.WriteLine("<library_images>");
			var visitedModelName = new HashSet<string>();
			var waitingModelList = new List<LDrawModel>();
			waitingModelList.Add(LdrawFile.ActiveModel);
			while (waitingModelList.Count != 0)
			{
				// Taking from index 0 and appending at the end makes the list a FIFO queue, which
				// gives breadth-first order.
				LDrawModel model = waitingModelList[0];
				waitingModelList.RemoveAt(0);

				foreach (LDrawStep step in model.Steps)
				{
					foreach (LDrawPrimitive primitive in step.SubPrimitives)
					{
						if (primitive is LDrawPart)
						{
							LDrawPart part = primitive as LDrawPart;

							if (!part.IsHided)
							{
								var key = ColladaExportJobUtility.PartNameForDictionary(part);
								if (!visitedModelName.Contains(key))
								{
									visitedModelName.Add(key);
									// Polls once per Update until the library reports the part's
									// model loaded. The flattening and atlas checks below need the
									// loaded model.
									await UniTask.WaitWhile(() => !ModelLibrary.Instance.IsModelLoaded(part.PartName), PlayerLoopTiming.Update);

									// Flattens the model first, so its atlas and submodel state
									// are ready before they are read.
									if (!part.Model.IsFlattened)
									{
										_flattener!.FlattenModel(part.Model);
									}

									//	Dealing with Sub-Model
									if (part.Model.IsRenderedAsSubModel)
									{
										waitingModelList.Add(part.Model);
									}
									else
									{
										//	Write the Material about Image
										if (part.Model.Atlas?.AtlasTexture == null)
											continue;

										// Models without an atlas texture were skipped by the
										// continue above. That continue also skips the yield for
										// that part.
										byte[] imageBytes = part.Model.Atlas.AtlasTexture.EncodeToPNG();
										var imageId = GetIdForImage(part.Model);
										// Dictionary.Add throws if the same model file name
										// arrives a second time under a different part key.
										m_modelNameToTextureImageId.Add(part.Model.FileName, imageId);

										//	Write Image file to disk
										var pictureDiskPath = Path.GetDirectoryName(this._fileName);
										var imgPrefix = ColladaExportJobUtility.GetFileNamePrefixForImage(this._fileName);
										var imgFileName = imgPrefix + ".png";
										var filePath = Path.Combine(pictureDiskPath!, imgFileName);
										// Picks a free name instead of overwriting. With prefix
										// "car" and car.png already present, the tries are
										// car_2.png, then car_3.png, and so on.
										var count = 2;
										while (File.Exists(filePath))
										{
											imgFileName = imgPrefix + "_" + count++ + ".png";
											filePath = Path.Combine(pictureDiskPath!, imgFileName);
										}
										// FileMode.Create would truncate an existing file, but the
										// loop above has already found a name that does not exist.
										Stream stream = new FileStream(filePath, FileMode.Create);
										stream.Write(imageBytes, 0, imageBytes.Length);
										stream.Close();

										//	Write Image XML
										m_writer.WriteLine($"\t<image id=\"{imageId}\" name=\"{imageId}\">");
										// init_from holds only the bare file name, so the PNG must
										// stay in the same folder as the COLLADA file for the
										// reference to resolve.
										m_writer.WriteLine($"\t\t<init_from>{imgFileName}</init_from>");
										m_writer.WriteLine("\t</image>");
									}

									await UniTask.Yield();
								}
							}
						}
					}
				}
			}
			m_writer.WriteLine("</library_images>");
		}

		/// <summary>
		/// The first pass walks the tree breadth-first, carrying the color each model inherits. It
		/// writes each effect once, using the written set, and collects materials in
		/// writtenMaterial. The second pass writes one material for each collected (key, type)
		/// pair, plus a "-logo" twin for every non-slope pair. The dictionary value is the color
		/// code string that GetNameForMaterial turns into the readable material name.
		/// </summary>
		private void CreateMaterialLibrary()
		{
			m_writer.WriteLine("<library_effects>");

			HashSet<string> written = new HashSet<string>(); //	effects
			// Keys are (material key, material type) pairs. The type "" stands for Base.
			Dictionary<KeyValuePair<string, string>, string> writtenMaterial = new Dictionary<KeyValuePair<string, string>, string>();

			var waitingModelList = new List<KeyValuePair<LDrawModel, StudioColor>>();
			// The root model starts with no inherited color (null), so its color-16 parts fall
			// back to their own or the default color.
			waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(LdrawFile.ActiveModel, null));
			while (waitingModelList.Count != 0)
			{
				KeyValuePair<LDrawModel, StudioColor> modelAndColor = waitingModelList[0];
				LDrawModel model = modelAndColor.Key;
				StudioColor parentColor = modelAndColor.Value;
				waitingModelList.RemoveAt(0);

				foreach (LDrawStep step in model.Steps)
				{
					foreach (LDrawPrimitive primitive in step.SubPrimitives)
					{
						if (primitive is LDrawPart)
						{
							LDrawPart part = primitive as LDrawPart;
							if (!part.IsHided)
							{
								//	Dealing with the sub model
								if (part.Model.IsUserLevelSubModel)
								{
									// A user-level submodel keeps the parent's color unless that
									// color is missing or is code 16; then it takes its own part
									// color. Example: a parent color of 4 passes 4 down; a parent
									// of null or 16 passes the part's color.
									waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(part.Model, parentColor == null || parentColor.LDrawColorCode == 16 ? part.LDrawColor : parentColor));
								}
								else
								{
									if (part.Model.IsRenderedAsSubModel)
									{
										// Other submodels rendered as submodels always pass their
										// own part color to their children.
										waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(part.Model, part.LDrawColor));
									}

									//	Dealing with TrackGroup
									if (part.Model.subPartsForDividingVertex != null)
									{
										// Dividing subparts that have an atlas get an effect
										// textured with the parent model's image id. The effect is
										// keyed by GetKeyForMaterialInfo, which is the same key
										// WriteInnerNode binds for them.
										foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
										{
											if (subPart.Model.Atlas != null)
											{
												var distinctKey = ColladaExportJobUtility.GetIdForImage(GetIdForModel(part.Model));
												var materialKey = GetKeyForMaterialInfo(subPart.Model, subPart.LDrawColor.ColorCode);
												var studioColor = subPart.LDrawColor;
												if (written.Add(materialKey))
												{
													WriteEffect(ColladaExportJobUtility.GetIdForEffect(materialKey),
														studioColor.RGBValue[0], studioColor.RGBValue[1], studioColor.RGBValue[2],
														studioColor.Alpha, distinctKey);
												}

												var materialKeyAndType = new KeyValuePair<string, string>(materialKey, "");
												// TryAdd keeps the first value when a key repeats,
												// so the material is listed once.
												writtenMaterial.TryAdd(materialKeyAndType,
													studioColor.ColorCode.ToString());
											}
										}

									}

									//	Generating the msz attribute
									var colorCodeList = new List<StudioColor>();

									//	LEGO color code == 16, the color code of model appear base color
									if (part.ColorCode == 16)
									{
										// Code 16 takes the inherited color when there is one and
										// it is not 16 itself. Otherwise it takes the default
										// color from GetDefaultPartColor. WriteInnerNode resolves
										// the color the same way, so the material it binds exists.
										colorCodeList.Add(parentColor != null && parentColor.LDrawColorCode != 16 ? parentColor : GetDefaultPartColor());
									}
									else
									{
										colorCodeList.Add(part.LDrawColor);
									}

									if (part.Model.subPartsForDividingVertex != null)
									{
										// Subpart colors follow the part color. Code-16 subparts
										// are skipped because the resolved part color at index 0
										// already covers them.
										foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
										{
											//	LEGO color code == 16, the color code of model appear base color
											if (subPart.LDrawColor.ColorCode == 16)
												continue;

											colorCodeList.Add(subPart.LDrawColor);
										}
									}

									//	Excel many color part
									for (int index = 0; index < colorCodeList.Count; index++)
									{
										var colorCode = colorCodeList[index];
										var colorCodeStr = colorCode.ColorCode.ToString();
										var materialKey = colorCodeStr;
										string imageKey = null;
										// Only the first color is paired with the atlas. Its
										// material key becomes "<code>_<modelId>", for example
										// "4_3001", with a textured effect. The plain "<code>"
										// effect and material are written as well, for untextured
										// use of the same color.
										if (index == 0 && part.Model.Atlas != null)
										{
											// Material ID
											var modelKey = GetIdForModel(part.Model);
											imageKey = ColladaExportJobUtility.GetIdForImage(modelKey);
											materialKey = materialKey + "_" + modelKey;

											// Effect ID
											if (!written.Contains(colorCodeStr))
											{
												written.Add(colorCodeStr);
												WriteEffect(ColladaExportJobUtility.GetIdForEffect(colorCodeStr),
													colorCode.RGBValue[0], colorCode.RGBValue[1], colorCode.RGBValue[2],
													colorCode.Alpha, null);
											}

											// Material Header
											var materialKeyAndType = new KeyValuePair<string, string>(colorCodeStr, "");
											if (!writtenMaterial.ContainsKey(materialKeyAndType))
											{
												writtenMaterial.Add(materialKeyAndType, colorCodeStr);
											}
										}

										// Effect
										if (!written.Contains(materialKey))
										{
											written.Add(materialKey);
											WriteEffect(ColladaExportJobUtility.GetIdForEffect(materialKey),
												colorCode.RGBValue[0], colorCode.RGBValue[1], colorCode.RGBValue[2],
												colorCode.Alpha, imageKey);
										}

										// Material Header
										var materialAndTypeKey = new KeyValuePair<string, string>(materialKey, "");
										if (!writtenMaterial.ContainsKey(materialAndTypeKey))
										{
											writtenMaterial.Add(materialAndTypeKey, colorCodeStr);
										}
									}

									//	Dealing with the remaining
									var colladaMeshInfo = GetColladaMeshInfo(ColladaExportJobUtility.PartNameForDictionary(part));
									if (colladaMeshInfo == null)
									{
										var waitingModels = new List<LDrawModel>();
										waitingModels.Add(part.Model);
										if (part.Model.subPartsForDividingVertex != null)
										{
											foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
											{
												waitingModels.Add(subPart.Model);
											}
										}

										var coloredFaceColorsList = new List<Color[]>();
										foreach (var waitingModel in waitingModels)
										{
											var meshSet = _meshService!.GetMeshSetForModel(waitingModel);
											if (meshSet.ColoredFaceMesh)
												coloredFaceColorsList.Add(meshSet.ColoredFaceMesh.colors);
										}

										for (int listIndex = 0; listIndex < coloredFaceColorsList.Count; listIndex++)
										{
											var coloredFaceColors = coloredFaceColorsList[listIndex];
											foreach (var faceColor in coloredFaceColors)
											{
												var ldrawCode = _colorLibrary!.GetLDrawCodeForColor(faceColor);
												// A color the library maps to an LDraw code uses
												// that code's studio color code as its key. An
												// unknown color (code < 0) uses a string form of the
												// color itself, so two unknown colors only share a
												// material if they are equal.
												var materialKey = ldrawCode < 0
													? ColladaExportJobUtility.GetStringForColor(faceColor)
													: _colorLibrary.GetStudioColorForLDrawCode(ldrawCode).ColorCode.ToString();

												//	Effect
												if (!written.Contains(materialKey))
												{
													written.Add(materialKey);
													if (ldrawCode < 0)	//	Can't find the colorCode from LDraw color table
													{
														WriteEffect(ColladaExportJobUtility.GetIdForEffect(faceColor),
															faceColor.r, faceColor.g, faceColor.b, faceColor.a);
													}
													else
													{
														WriteEffect(ColladaExportJobUtility.GetIdForEffect(materialKey),
															faceColor.r, faceColor.g, faceColor.b, faceColor.a);
													}
												}

												//	Material Header
												var materialKeyColor = new KeyValuePair<string, string>(materialKey, "");
												if (!writtenMaterial.ContainsKey(materialKeyColor))
												{
													writtenMaterial.Add(materialKeyColor, materialKey);
												}
											}
										}
									}
									else
									{
										// With mesh info, every color of every entry becomes a
										// (color, type) material. A Base type is turned into "",
										// so its id has no suffix.
										foreach (var pair in colladaMeshInfo.Properties())
										{
											JToken matInfo = pair.Value;
											string materialType = matInfo["MaterialType"].ToString();
											if (materialType.Equals(k_MaterialTypeBase))
												materialType = "";
											JArray colornode = (JArray)matInfo["Colors"];

											for (int i = 0; i < colornode.Count; i++)
											{
												var colorKey = colornode[i].ToString();
												var colorNumber = int.Parse(colorKey);
												// -1 stands for the part's own resolved color, which
												// is colorCodeList[0].
												if (colorNumber == -1)
												{
													colorNumber = colorCodeList[0].ColorCode;
													colorKey = colorNumber.ToString();
												}

												var studioColor = _colorLibrary.GetStudioColor(colorNumber);
												// The effect uses the RGBA that the library gives
												// for the studio color's LDraw code, not the studio
												// color's own RGB values.
												Color color = _colorLibrary.GetColorForLDrawCode(studioColor.LDrawColorCode);

												// Effect ID
												if (!written.Contains(colorKey))
												{
													written.Add(colorKey);
													WriteEffect(ColladaExportJobUtility.GetIdForEffect(colorKey), color.r, color.g, color.b, color.a);
												}

												// Material Header
												var materialKeyWithType = new KeyValuePair<string, string>(colorKey, materialType);
												if (!writtenMaterial.ContainsKey(materialKeyWithType))
												{
													writtenMaterial.Add(materialKeyWithType, colorKey);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			m_writer.WriteLine("</library_effects>");

			//	Write Material
			m_writer.WriteLine("<library_materials>");
			// Writes the materials in the order the dictionary enumerates them.
			foreach (var t in writtenMaterial)
			{
				var materialKeyWithType = t.Key;
				var materialKey = materialKeyWithType.Key;
				var materialType = materialKeyWithType.Value;
				var colorCodeStr = t.Value;
				// Typed ids get "-<type>" appended. For example, key "4" with type "Slope" gives
				// GetIdForMaterial("4") + "-Slope", the same form WriteInnerNode targets for mesh
				// info parts.
				var materialId = ColladaExportJobUtility.GetIdForMaterial(materialKey);
				if (!string.IsNullOrEmpty(materialType))
				{
					materialId = materialId + "-" + materialType;
				}

				// Numeric keys become readable names such as SOLID-... or TRANS-...; color-string
				// keys pass through unchanged.
				var materialName = GetNameForMaterial(colorCodeStr);
				m_writer.WriteLine($"\t<material id=\"{materialId}\" name=\"{materialName}\">");
				m_writer.WriteLine($"\t\t<instance_effect url=\"#{ColladaExportJobUtility.GetIdForEffect(materialKey)}\" />");
				m_writer.WriteLine("\t\t<extra>");
				m_writer.WriteLine("\t\t\t<technique profile=\"eyesight\">");
				// Only Slope materials get the rough surface scale: 200 outside IsForEyeSight,
				// RenderConfig.SlopeBump inside it.
				bool isSlope = materialType.Equals(k_MaterialTypeSlope);
				if (isSlope)
				{
					if (!IsForEyeSight)
						m_writer.WriteLine("\t\t\t\t<RoughSurface:Scale> 200 </RoughSurface:Scale>");
					else
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<RoughSurface:Scale>{RenderConfig.SlopeBump}</RoughSurface:Scale>"));
				}

				// Every remaining setting is written only for IsForEyeSight and comes from
				// RenderConfig. FormattableString.Invariant keeps decimal points the same under
				// any culture.
				if (IsForEyeSight)
				{
					if (RenderConfig.IsEnableRoundingEdge)
					{
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<RoundingEdgeNormal:Size>{RenderConfig.RoundingEdge}</RoundingEdgeNormal:Size>"));
					}

					if (RenderConfig.IsEnableUVDegradation)
					{
						m_writer.WriteLine("\t\t\t\t<UVDegradation:enable> true </UVDegradation:enable>");
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradation:MinColorRatio>{RenderConfig.UV_MinColorRatio} </UVDegradation:MinColorRatio>"));
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradation:MaxColorRatio>{RenderConfig.UV_MaxColorRatio} </UVDegradation:MaxColorRatio>"));
						// The roughness range depends on the name prefix produced by
						// GetNameForMaterial. Names with an unlisted prefix, such as MILKY- or
						// SATIN-, get only the shared ratio and noise settings.
						if( materialName.StartsWith("SOLID-") )
						{
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Solid_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Solid_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						}
						else if( materialName.StartsWith("TRANS-") )
						{
							m_writer.WriteLine("\t\t\t\t<UVDegradation:Strength> 0.1 </UVDegradation:Strength>");
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Trans_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Trans_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						} 
						else if( materialName.StartsWith("GLITTER-") )
						{
							m_writer.WriteLine("\t\t\t\t<UVDegradation:Strength> 0.1 </UVDegradation:Strength>");
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Glitter_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Glitter_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						}
						else if( materialName.StartsWith("CHROME-") )
						{
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Chrome_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Chrome_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						}
						else if( materialName.StartsWith("METAL-") )
						{
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Metal_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Metal_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						}
						else if( materialName.StartsWith("PEARL-") )
						{
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Pearl_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Pearl_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						}
						else if( materialName.StartsWith("SPECKLE-") )
						{
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Speckle_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Speckle_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						}
						else if( materialName.StartsWith("RUBBER-") )
						{
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMinRoughness:value>{RenderConfig.UV_Rubber_Min_Roughness} </UVDegradationMinRoughness:value>"));
							m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationMaxRoughness:value>{RenderConfig.UV_Rubber_Max_Roughness} </UVDegradationMaxRoughness:value>"));
						}
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationNoiseStrength:value>{RenderConfig.NoiseStrength} </UVDegradationNoiseStrength:value>"));
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationNoise:Scale>{RenderConfig.NoiseSize_Sacle} </UVDegradationNoise:Scale>"));
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<UVDegradationNoise:Detail>{RenderConfig.NoiseSize_Detail} </UVDegradationNoise:Detail>"));
					}

					if (RenderConfig.IsEnableScratch)
					{
						m_writer.WriteLine("\t\t\t\t<ScratchBump:enable> true </ScratchBump:enable>");
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<MinScratchStrength:value> {RenderConfig.MinScratch} </MinScratchStrength:value>"));
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<MaxScratchStrength:value> {RenderConfig.MaxScratch} </MaxScratchStrength:value>"));
					}

					if (RenderConfig.IsEnableBigScratch)
					{
						m_writer.WriteLine("\t\t\t\t<BigScratch:enable> true </BigScratch:enable>");
					}

					if (RenderConfig.IsEnableSmallScratch)
					{
						m_writer.WriteLine("\t\t\t\t<SmallScratch:enable> true </SmallScratch:enable>");
					}

					if (RenderConfig.IsEnableScratchWithDirt)
					{
						m_writer.WriteLine("\t\t\t\t<ScratchWithDirt:enable> true </ScratchWithDirt:enable>");
					}

					// The speckle noise scale is written for SPECKLE- names even when UV
					// degradation is off.
					if (materialName.StartsWith("SPECKLE-"))
					{
						m_writer.WriteLine(FormattableString.Invariant($"\t\t\t\t<SpeckleNoise:Scale> {RenderConfig.SpeckleNoiseSize} </SpeckleNoise:Scale>"));
					}
				}
				m_writer.WriteLine("\t\t\t</technique>");
				m_writer.WriteLine("\t\t</extra>");
				m_writer.WriteLine("\t</material>");
				
				// Each non-slope material gets a twin "<id>-logo" that has edge rounding switched
				// off. WriteStudLogoNodes binds these twins for stud logos. Slope entries get no
				// twin.
				if (!isSlope)
				{
					m_writer.WriteLine($"\t<material id=\"{materialId}-logo\" name=\"{materialName}\">");
					m_writer.WriteLine($"\t\t<instance_effect url=\"#{ColladaExportJobUtility.GetIdForEffect(materialKey)}\" />");
					m_writer.WriteLine("\t\t<extra>");
					m_writer.WriteLine("\t\t\t<technique profile=\"eyesight\">");
					m_writer.WriteLine("\t\t\t\t<RoundingEdgeNormal:enable> false </RoundingEdgeNormal:enable>");

					// MILKY- and PEARL- logo twins get subsurface 0.25. MILKY-WHITE addresses the
					// node name with a trailing "1" instead of the plain one.
					if( materialName.StartsWith("MILKY-") )
					{
						var typeName = "PrincipledBSDF";
						if( materialName.Equals("MILKY-WHITE") )
							typeName += "1";
						m_writer.WriteLine($"\t\t\t\t<{typeName}:Subsurface> 0.25 </{typeName}:Subsurface>");
					} 
					else if( materialName.StartsWith("PEARL-") )
					{
						var typeName = "PearlGroupPrincipledBSDF";
						m_writer.WriteLine($"\t\t\t\t<{typeName}:Subsurface> 0.25 </{typeName}:Subsurface>");
					}
					m_writer.WriteLine("\t\t\t</technique>");
					m_writer.WriteLine("\t\t</extra>");
					m_writer.WriteLine("\t</material>");
				}
			}
			m_writer.WriteLine("</library_materials>");
		}

		/// <summary>
		/// Return "Black" color
		/// </summary>
		private StudioColor GetDefaultPartColor() 
		{
			// Looks up LDraw code 0 in the color library. Used wherever code 16 has no usable
			// inherited color, in both the material and the node stage.
			return _colorLibrary.GetStudioColorForLDrawCode(0);
		}
		
		// Makes effect for the component
		private void WriteEffect(string id, float r, float g, float b, float a, string imageId = null) 
		{
			// The WriteLine(format, arg) overload fills {0} with the id. Diffuse takes the given
			// RGB and transparency takes the alpha; every other phong term is fixed.
			m_writer.WriteLine("\t<effect id =\"{0}\">", id);
			m_writer.WriteLine("\t<profile_COMMON>");
			m_writer.WriteLine("\t\t<technique sid=\"common\">");
			m_writer.WriteLine("\t\t\t<phong>");
			m_writer.WriteLine("\t\t\t\t<emission><color sid=\"emission\"> 0 0 0 1</color></emission>");
			m_writer.WriteLine("\t\t\t\t<ambient><color sid=\"ambient\"> 0 0 0 1</color></ambient>");
			m_writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "\t\t\t\t<diffuse><color sid=\"diffuse\"> {0} {1} {2} 1 </color></diffuse>", r, g, b));
			m_writer.WriteLine("\t\t\t\t<specular><color sid=\"specular\"> 0.5 0.5 0.5 1 </color></specular>");
			m_writer.WriteLine("\t\t\t\t<shininess><float sid=\"shininess\"> 16 </float></shininess>");
			m_writer.WriteLine("\t\t\t\t<reflective><color sid=\"reflective\"> 0 0 0 1</color></reflective>");
			m_writer.WriteLine("\t\t\t\t<transparent><color sid=\"transparent\"> 0 0 0 1</color></transparent>");
			m_writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "\t\t\t\t<transparency><float sid=\"transparency\"> {0} </float></transparency>", a));
			m_writer.WriteLine("\t\t\t\t<index_of_refraction><float sid=\"index_of_refraction\"> 0 </float></index_of_refraction>");
			m_writer.WriteLine("\t\t\t</phong>");
			m_writer.WriteLine("\t\t</technique>");
			m_writer.WriteLine("\t</profile_COMMON>");

			// With an image id, a second profile_COMMON samples that image as "StickerTexture"
			// into the emission slot, using texcoord "UVMap". WriteInnerNode binds "UVMap" to the
			// TEXCOORD input of the geometry.
			if (!string.IsNullOrEmpty(imageId))
			{
				var surfaceId = id + "-surface";
				m_writer.WriteLine("\t<profile_COMMON id=\"eyesight\">");
				m_writer.WriteLine("\t\t<newparam sid=\"" + surfaceId + "\">");
				m_writer.WriteLine("\t\t\t<surface type=\"2D\">");
				m_writer.WriteLine("\t\t\t\t<init_from>" + imageId + "</init_from>");
				m_writer.WriteLine("\t\t\t</surface>");
				m_writer.WriteLine("\t\t</newparam>");
				m_writer.WriteLine("\t\t<newparam sid=\"StickerTexture\">");
				m_writer.WriteLine("\t\t\t<sampler2D>");
				m_writer.WriteLine("\t\t\t\t<source>" + surfaceId + "</source>");
				m_writer.WriteLine("\t\t\t\t<minfilter>LINEAR_MIPMAP_LINEAR</minfilter>");
				m_writer.WriteLine("\t\t\t\t<magfilter>LINEAR</magfilter>");
				m_writer.WriteLine("\t\t\t\t<mipfilter>LINEAR_MIPMAP_LINEAR</mipfilter>");
				m_writer.WriteLine("\t\t\t\t<wrap_s>NONE</wrap_s>");
				m_writer.WriteLine("\t\t\t\t<wrap_t>NONE</wrap_t>");
				m_writer.WriteLine("\t\t\t</sampler2D>");
				m_writer.WriteLine("\t\t</newparam>");
				m_writer.WriteLine("\t\t<technique sid=\"common\">");
				m_writer.WriteLine("\t\t\t<phong>");
				m_writer.WriteLine("\t\t\t\t<emission>");
				m_writer.WriteLine("\t\t\t\t\t<texture texture=\"StickerTexture\" texcoord=\"UVMap\"/>");
				m_writer.WriteLine("\t\t\t\t</emission>");
				m_writer.WriteLine("\t\t\t</phong>");
				m_writer.WriteLine("\t\t\t</technique>");
				m_writer.WriteLine("\t\t</profile_COMMON>");
			}

			m_writer.WriteLine("\t</effect>");
		}

		/// <summary>
		/// Waits until PovHelper reports that render models have loaded, then writes the stud logo
		/// geometry (if enabled and found) and one geometry per distinct part key, walking
		/// breadth-first like the image stage. Progress rises once for each part that is not
		/// rendered as a submodel, including hidden and repeated ones, which matches the count of
		/// flattened parts taken in the constructor.
		/// </summary>
		private async UniTask CreateGeometryLibraryAsync()
		{
			while (PovHelper.IsModelLoadingForRender())
			{
				await UniTask.Yield();
			}
			
			m_writer.WriteLine("<library_geometries>");
			
			var visitedModelName = new HashSet<string>();
			var waitingModelList = new List<LDrawModel>();
			waitingModelList.Add(LdrawFile.ActiveModel);
			// The logo geometry is written once, ahead of all parts. Logo nodes reference it
			// through StudLogoName.
			if( IsShowLogoOnStud() && GetColladaMesh(StudLogoName, out var value) )
			{
				// Mesh files are stored right-handed. For left-handed output, Y and Z are swapped
				// in every float_array before writing.
				if( !_isRightHanded )
				{
					value = ConvertIntoLeftHandedCoordinate(value);
				}
				
				m_writer.WriteLine(value);
			}
			
			while (waitingModelList.Count != 0)
			{
				LDrawModel model = waitingModelList[0];
				waitingModelList.RemoveAt(0);
				
				foreach (LDrawStep step in model.Steps)
				{
					foreach (LDrawPrimitive primitive in step.SubPrimitives)
					{
						if (primitive is LDrawPart)
						{
							LDrawPart part = primitive as LDrawPart;
							
							if (part.Model == null || !part.Model.IsRenderedAsSubModel)
								_updateProgress?.Report(new BasicProgressData(ProgressTotal, Progress++, ""));

							if (!part.IsHided)
							{
								var key = ColladaExportJobUtility.PartNameForDictionary(part);
								if (!visitedModelName.Contains(key))
								{
									visitedModelName.Add(key);
									
									if (part.Model.IsRenderedAsSubModel)
									{
										waitingModelList.Add(part.Model);
									}
									else
									{
										// Each part key is written at most once: m_partsDict
										// records every part whose geometry has been attempted.
										if (m_partsDict.ContainsKey(key))
											continue;
										//	Write the colladaMeshInfo that loaded from assets folder
										m_partsDict[key] = part.Model;

										// Parts listed in the mesh info get a geometry merged from
										// their mesh files; all others are built from mesh service
										// data by WriteGeometry. In both cases an empty result
										// records the key, so no node instances a missing
										// geometry.
										var colladaMeshInfo = GetColladaMeshInfo(key);
										if (colladaMeshInfo == null)
										{
											if (!WriteGeometry(part.Model))
												m_emptyPartsModelName.Add(key);
										} 
										else 
										{
											var mergedXml = MergeColladaMeshXmls(GetIdForModel(part.Model), colladaMeshInfo);
											// A null merge result is turned into an empty string
											// and then treated as empty.
											var xmlString = mergedXml != null ? mergedXml.OuterXml : "";
											if (!string.IsNullOrEmpty(xmlString))
											{
												m_writer.WriteLine(xmlString);
											}
											else
											{
												m_emptyPartsModelName.Add(key);
											}
										}
									}
									await UniTask.Yield();
								}
							}
						}
					}
				}
			}
			
			m_writer.WriteLine("</library_geometries>");
		}

		/// <summary>
		/// Combines several mesh XML files into one geometry. The first file that has triangles
		/// becomes the result document, renamed to the part's geometry id. Position and normal
		/// text, shifted vertex indices and triangle lists from every file are appended into it,
		/// and the triangles are regrouped so each material name ends up in a single triangles
		/// element.
		/// </summary>
		private XmlDocument MergeColladaMeshXmls(string modelName, JObject colladaMeshInfo)
		{
			//	Setting up the resultant document
			XmlDocument resultDoc = null;
			XmlNode resultMesh = null;
			
			XmlElement resultPositionNode = null;
			XmlElement resultPositionAccessor = null;

			XmlElement resultNormalNode = null;
			XmlElement resultNormalAccessor = null;

			//	Initial geometry id
			var resultGeometryId = "";
			var resultNormalsId = "";

			var resultPositions = "";
			var resultNormals = "";
			
			Dictionary<string, string> materialNameToTrianglesMap = new Dictionary<string, string>();
			Dictionary<string, int> materialNameToTrianglesCount = new Dictionary<string, int>();
			
			// Running count of position floats appended so far. Divided by three, it gives the
			// vertex index offset for the next chunk.
			int accumPositions = 0;
			//	Processing each CMT subcomponent
			foreach (var pair in colladaMeshInfo.Properties())
			{
				// Missing or blank mesh files are skipped; GetColladaMesh has already logged the
				// warning for a missing one.
				GetColladaMesh(pair.Name, out var meshXml);
				if( string.IsNullOrEmpty(meshXml?.Trim()) )
				{
					continue;
				}

				XmlDocument tempMeshDocument = new XmlDocument();
				tempMeshDocument.XmlResolver = null;
				tempMeshDocument.LoadXml(meshXml);

				XmlElement geometryElement = tempMeshDocument.SelectSingleNode("geometry") as XmlElement;

				// Source ids inside each file are derived from that file's own geometry id, so the
				// lookups below use it.
				var loadedGeometryId = geometryElement!.GetAttribute("id");

				
				var meshNode = geometryElement.SelectSingleNode("mesh");
				var sourcePosNode = meshNode!.SelectSingleNode($"source[@id = \"{ColladaExportJobUtility.GetIdForPositions(loadedGeometryId)}\"]");
				var postxtNode = sourcePosNode!.SelectSingleNode("float_array") as XmlElement;
				if( !_isRightHanded )
				{
					ConvertVectorsToLeftHanded(postxtNode!);
				}
				var posAccNode = sourcePosNode!.SelectSingleNode("technique_common")!.SelectSingleNode("accessor") as XmlElement;
				
				var sourceNormNode = meshNode.SelectSingleNode($"source[@id = \"{ColladaExportJobUtility.GetIdForNormals(loadedGeometryId)}\"]");
				var normtxtNode = sourceNormNode!.SelectSingleNode("float_array") as XmlElement;
				if( !_isRightHanded )
				{
					ConvertVectorsToLeftHanded(normtxtNode!);
				}
				var normAccNode = sourceNormNode!.SelectSingleNode("technique_common")!.SelectSingleNode("accessor") as XmlElement;

				var materialType = pair.Value["MaterialType"].ToString();
				
				foreach (XmlNode t in meshNode.SelectNodes("triangles")!)
				{
					var triangleNode = (XmlElement)t;
					
					var materialName = triangleNode.GetAttribute("material");

					// Materials named "sym_..." keep their name, with "_<type>" added for non-Base
					// types. Any other material is renamed to the type itself, which is the symbol
					// WriteInnerNode binds for color -1. Example: "sym_x" in a Slope entry becomes
					// "sym_x_Slope".
					if( materialName.StartsWith("sym_") )
					{
						if( !materialType.Equals(k_MaterialTypeBase) )
							materialName += "_" + materialType;
					} 
					else	//	CMT for mix color
					{
						materialName = materialType;
					}
					
					// The first triangles element found fixes the result document, its mesh, its
					// sources and the ids that the rebuilt inputs point at.
					if( resultDoc == null )
					{
						resultDoc = tempMeshDocument;
						resultMesh = meshNode;
						
						resultPositionNode = postxtNode;
						resultPositionAccessor = posAccNode;

						resultNormalNode = normtxtNode;
						resultNormalAccessor = normAccNode;
						
						resultGeometryId = ColladaExportJobUtility.GetIdForVertices(loadedGeometryId);

						resultNormalsId = ColladaExportJobUtility.GetIdForNormals(loadedGeometryId);
						
						var id = ColladaExportJobUtility.GetIdForGeometry(modelName);

						geometryElement.SetAttribute("id", id);
						geometryElement.SetAttribute("name", id);
					}
					// Each triangles element appends its file's whole position and normal text and
					// moves accumPositions forward by that file's float count.
					resultPositions += "\t" + postxtNode!.InnerText;
					resultNormals += "\t" + normtxtNode!.InnerText;

					var oldAccum = accumPositions;
					// The count attribute of a float_array is the number of floats, three per
					// vertex.
					accumPositions += int.Parse(postxtNode.GetAttribute("count"));

					var trianglesText = triangleNode.SelectSingleNode("p").InnerText.Trim();
					var positionGroups = trianglesText.Split(' ');

					var swapVertexOrder = false;
					// Outside IsForEyeSight with counter-clockwise output, the first and third
					// index of each triangle are swapped: "0 1 2" becomes "2 1 0".
					if( !IsForEyeSight && !_isClockwise )
					{
						swapVertexOrder = true;
						for (var pGIndex = 0; pGIndex < positionGroups.Length; pGIndex += 3)
						{
							(positionGroups[pGIndex], positionGroups[pGIndex + 2]) = (positionGroups[pGIndex + 2], positionGroups[pGIndex]);
						}
					}

					// Indices are rewritten when they need shifting or were swapped. With 30
					// floats already appended (oldAccum 30), index 2 becomes 30 / 3 + 2 = 12.
					// Tokens that fail to parse are dropped.
					if (oldAccum > 0 || swapVertexOrder)
					{
						var modifiedTrianglesText = new System.Text.StringBuilder();
						foreach (var position in positionGroups)
						{
							if(int.TryParse(position, out var parsedPosition))
								modifiedTrianglesText.Append((oldAccum / 3 + parsedPosition) + " ");
						}
						trianglesText = modifiedTrianglesText.ToString();
					}

					// Triangles with the same material name from different files are joined. The
					// count map keeps the index total, so the count attribute becomes the number
					// of triangles.
					if (!materialNameToTrianglesMap.ContainsKey(materialName))
					{
						materialNameToTrianglesMap[materialName] = trianglesText;
						materialNameToTrianglesCount[materialName] = positionGroups.Length;
					} 
					else 
					{
						materialNameToTrianglesMap[materialName] += " " + trianglesText;
						materialNameToTrianglesCount[materialName] += positionGroups.Length;
					}
				}
			}

			// If no listed mesh file held any triangles, resultPositionNode is still null here,
			// so no document is returned and the caller marks the part empty.
			if (resultDoc == null)
				return null;
			// Positions and normals get the total float count, and their accessors get the vertex
			// count, total / 3. The normals reuse the position count, so every file must hold as
			// many normals as positions.
			resultPositionNode!.SetAttribute("count", accumPositions.ToString());
			resultPositionNode.InnerText = resultPositions;

			resultPositionAccessor!.SetAttribute("count", (accumPositions / 3).ToString());

			resultNormalNode!.SetAttribute("count", accumPositions.ToString());
			resultNormalNode.InnerText = resultNormals;

			resultNormalAccessor!.SetAttribute("count", (accumPositions / 3).ToString());

			//	Remove old triangle elements
			foreach( XmlNode triangleNode in resultMesh!.SelectNodes("triangles")! )
			{
				resultMesh.RemoveChild(triangleNode);
			}
			//	Write down new triangle elements
			foreach (var pair in materialNameToTrianglesMap)
			{
				var materialName = pair.Key;

				var combinedTrianglesText = pair.Value;
				// Replaces the removed original triangles with one element per material. VERTEX
				// and NORMAL both use offset 0, so a single index picks a position and its normal.
				var materialTriangleElement = resultDoc!.CreateElement("triangles");
				materialTriangleElement.SetAttribute("material", materialName);
				materialTriangleElement.SetAttribute("count", (materialNameToTrianglesCount[materialName] / 3).ToString());

				var materialInputPos = resultDoc.CreateElement("input");
				materialInputPos.SetAttribute("semantic", "VERTEX");
				materialInputPos.SetAttribute("source", "#" + resultGeometryId);
				materialInputPos.SetAttribute("offset", "0");
				materialTriangleElement.AppendChild(materialInputPos);

				var materialInputNorm = resultDoc.CreateElement("input");
				materialInputNorm.SetAttribute("semantic", "NORMAL");
				materialInputNorm.SetAttribute("source", "#" + resultNormalsId);
				materialInputNorm.SetAttribute("offset", "0");
				materialTriangleElement.AppendChild(materialInputNorm);

				var trianglePElement = resultDoc.CreateElement("p");
				trianglePElement.InnerText = combinedTrianglesText;
				materialTriangleElement.AppendChild(trianglePElement);

				resultMesh.AppendChild(materialTriangleElement);
			}
			
			return resultDoc;
		}
		
		/// <summary>
		/// Applies the same Y/Z swap as ConvertIntoLeftHandedCoordinate to a single element, but
		/// keeps the original number text: "1 2 3" becomes "1 3 2 ". Trimming first keeps empty
		/// tokens out of the split.
		/// </summary>
		private void ConvertVectorsToLeftHanded(XmlElement xmlElement)
		{
			var textNumbers = xmlElement.InnerText.Trim().Split(' ');
			var convertedTextNumbers = "";
			for (var i = 0; i < textNumbers.Length; i += 3)
			{
				convertedTextNumbers += $"{textNumbers[i]} {textNumbers[i + 2]} {textNumbers[i + 1]} ";
			}
			xmlElement.InnerText = convertedTextNumbers;
		}

		/// <summary>
		/// Builds a geometry from mesh service data. CollectVectorsAndWriteTriangles gathers all
		/// positions, normals and per-material triangle chunks; then the sources, any UVs, the
		/// vertices element and the triangle chunks are written. If no vertices are found it
		/// returns false and writes nothing, and the caller marks the part empty.
		/// </summary>
		private bool WriteGeometry(LDrawModel model)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			
			var partOutModelName = GetIdForGeometry(model);
			
			var collectedTrianglesList = new List<CollectedTriangles>();
			
			// Passes code 16, so the part's own face mesh gets the Base symbol, and the identity
			// matrix, so its vertices are copied unchanged. The returned model may be a cached
			// render model rather than the one passed in.
			model = CollectVectorsAndWriteTriangles(model, 
				ref vertices, ref normals, Matrix4x4.identity, partOutModelName, 16, ref collectedTrianglesList);
			if (vertices.Count == 0)
			{
				return false;
			}
			
			// Recomputed from the returned model. Ids are keyed by file name, so the geometry id
			// matches what WriteInnerNode computes for part.Model.
			partOutModelName = GetIdForGeometry(model);

			m_writer.WriteLine($"\t<geometry id=\"{partOutModelName}\" name=\"{partOutModelName}\">");
			m_writer.WriteLine("\t\t<mesh>");

			_WriteGeometrySource(GetIdForPositions(model), ref vertices);

			_WriteGeometrySource(GetIdForNormals(model), ref normals);

			#region Writing UV into the XML File
			var theMeshSet = _meshService!.GetMeshSetForModel(model);
			string idForUVMap = null;
			var uvMapList = new List<Vector2>();
			// The UVs are the uv2 channels of the face meshes, first for the model and then for
			// each dividing subpart, and only where that model has an atlas.
			if ( model.Atlas != null && theMeshSet.FaceMesh != null && theMeshSet.FaceMesh.uv2 != null )
			{
				uvMapList.AddRange(theMeshSet.FaceMesh.uv2);
			}

			if (model.subPartsForDividingVertex != null)
			{
				foreach (LDrawPart subPart in model.subPartsForDividingVertex)
				{
					var subModelMeshSet = _meshService!.GetMeshSetForModel(subPart.Model);
					if (subPart.Model.Atlas != null && subModelMeshSet.FaceMesh && subModelMeshSet.FaceMesh.uv2 != null)
					{
						uvMapList.AddRange(subModelMeshSet.FaceMesh.uv2);
					}
				}
			}
			
			if (uvMapList.Count > 0)
			{
				// The UV source is written only when some UVs exist. Otherwise idForUVMap stays
				// null and no triangles element gets a TEXCOORD input.
				idForUVMap = GetIdForUVMap(model);
				_WriteGeometrySourceForUV(idForUVMap, ref uvMapList);
			}
			#endregion
			
			// The vertices element wraps the position source. Triangles point at it, not at the
			// positions directly.
			_WriteGeometryVertices(GetIdForVertices(model), GetIdForPositions(model));

			foreach (var collectedTriangles in collectedTrianglesList)
			{
				_WriteGeometryTriangles(
					collectedTriangles.offset, 
					collectedTriangles.triangles, 
					collectedTriangles.materialSymbol, 
					collectedTriangles.sourceNameForVertices, 
					collectedTriangles.sourceNameForNormals,
					idForUVMap);
			}
			
			m_writer.WriteLine("\t\t</mesh>");
			m_writer.WriteLine("\t</geometry>");

			return true;
		}

		/// <summary>
		/// Writes vectors as a float_array with three numbers each, and an accessor that counts
		/// vectors. Left-handed output writes x z y, so (1, 2, 3) becomes "1 3 2".
		/// </summary>
		private void _WriteGeometrySource(string id, ref List<Vector3> vectors)
		{
			m_writer.WriteLine($"\t\t\t<source id=\"{id}\" name=\"{id}\">");
			var arrayId = id + "-array";
			m_writer.WriteLine($"\t\t\t\t<float_array id=\"{arrayId}\" count=\"{vectors.Count * 3}\">");
			m_writer.Write("\t\t\t\t\t");
			if( _isRightHanded )
			{
				for (var index = 0; index < vectors.Count; index++)
				{
					var v = vectors[index];
					m_writer.Write(FormattableString.Invariant($"{v.x} {v.y} {v.z} "));
				}
			} 
			else
			{
				for (var index = 0; index < vectors.Count; index++)
				{
					var v = vectors[index];
					m_writer.Write(FormattableString.Invariant($"{v.x} {v.z} {v.y} "));
				}
			}
			m_writer.WriteLine("\n\t\t\t\t</float_array>");
			m_writer.WriteLine("\t\t\t\t<technique_common>");
			m_writer.WriteLine($"\t\t\t\t\t<accessor count=\"{vectors.Count}\" source=\"#{arrayId}\" stride=\"3\">");
			m_writer.WriteLine("\t\t\t\t\t\t<param name=\"X\" type=\"float\" /><param name=\"Y\" type=\"float\" /><param name=\"Z\" type=\"float\" />");
			m_writer.WriteLine("\t\t\t\t\t</accessor>");
			m_writer.WriteLine("\t\t\t\t</technique_common>");
			m_writer.WriteLine("\t\t\t</source>");
		}

		/// <summary>
		/// Writes UV pairs. Left-handed output negates the second coordinate: (0.25, 0.5) becomes
		/// "0.25 -0.5".
		/// </summary>
		private void _WriteGeometrySourceForUV(string id, ref List<Vector2> vectors)
		{
			m_writer.WriteLine($"\t\t\t<source id=\"{id}\" name=\"{id}\">");
			var invert = _isRightHanded ? 1 : -1;
			var arrayId = id + "-array";
			m_writer.WriteLine($"\t\t\t\t<float_array id=\"{arrayId}\" count=\"{vectors.Count * 2}\">");
			m_writer.Write("\t\t\t\t\t");
			for (var index = 0; index < vectors.Count; index++)
			{
				var v = vectors[index];
				m_writer.Write(FormattableString.Invariant($"{v.x} {invert * vectors[index].y} "));
			}
			m_writer.WriteLine("\n\t\t\t\t</float_array>");
			m_writer.WriteLine("\t\t\t\t<technique_common>");
			m_writer.WriteLine($"\t\t\t\t\t<accessor count=\"{vectors.Count}\" source=\"#{arrayId}\" stride=\"2\">");
			m_writer.WriteLine("\t\t\t\t\t\t<param name=\"S\" type=\"float\" /><param name=\"T\" type=\"float\" />");
			m_writer.WriteLine("\t\t\t\t\t</accessor>");
			m_writer.WriteLine("\t\t\t\t</technique_common>");
			m_writer.WriteLine("\t\t\t</source>");
		}

		private void _WriteGeometryVertices(string id, string sourceId)
		{
			m_writer.WriteLine($"\t\t\t<vertices id=\"{id}\">");
			m_writer.WriteLine($"\t\t\t\t<input semantic=\"POSITION\" source=\"#{sourceId}\" />");
			m_writer.WriteLine("\t\t\t</vertices>");
		}

		/// <summary>
		/// Writes one triangles element. Indices are local to their chunk and are shifted by
		/// offset. IsForEyeSight or clockwise output reverses each triangle: [4, 5, 6] with offset
		/// 10 is written "16 15 14", otherwise "14 15 16". Every input uses offset 0, so one index
		/// addresses a position, a normal and a UV together.
		/// </summary>
		private void _WriteGeometryTriangles(int offset,
			List<int> triangles, string materialSymbol,
			string sourceVertices, string sourceNormals,
			string sourceUVMap = null
			)
		{
			m_writer.WriteLine($"\t\t\t<triangles count=\"{(triangles.Count / 3).ToString()}\" material=\"{materialSymbol}\">");
			m_writer.WriteLine($"\t\t\t\t<input semantic=\"VERTEX\" source=\"#{sourceVertices}\" offset=\"0\" />");
			m_writer.WriteLine($"\t\t\t\t<input semantic=\"NORMAL\" source=\"#{sourceNormals}\" offset=\"0\" />");
			if( !string.IsNullOrEmpty(sourceUVMap) )
			{
				m_writer.WriteLine($"\t\t\t\t<input semantic=\"TEXCOORD\" source=\"#{sourceUVMap}\" offset=\"0\" />");
			}
			m_writer.WriteLine("\t\t\t\t<p>");
			m_writer.Write("\t\t\t\t\t");
			var count = triangles.Count / 3;
			for (var i = 0; i < count; i++)
			{
				if ( IsForEyeSight || (!IsForEyeSight && _isClockwise) ) 
				{
					m_writer.Write((triangles[i * 3 + 2] + offset) + " ");
					m_writer.Write((triangles[i * 3 + 1] + offset) + " ");
					m_writer.Write((triangles[i * 3 + 0] + offset) + " ");
				} 
				else
				{
					m_writer.Write((triangles[i * 3 + 0] + offset) + " ");
					m_writer.Write((triangles[i * 3 + 1] + offset) + " ");
					m_writer.Write((triangles[i * 3 + 2] + offset) + " ");
				}
			}

			m_writer.WriteLine("\n\t\t\t\t</p>");
			m_writer.WriteLine("\t\t\t</triangles>");
		}

		/// <summary>
		/// One chunk of triangles for a single material symbol. offset is where the chunk's
		/// vertices start in the shared vertex list, and the triangle indices count from there.
		/// </summary>
		private struct CollectedTriangles
		{
			public int offset;
			public List<int> triangles;
			public string materialSymbol;
			public string sourceNameForVertices;
			public string sourceNameForNormals;
			public CollectedTriangles(int offset, List<int> triangles, string materialSymbol, 
				string sourceNameForVertices, string sourceNameForNormals)
			{
				this.offset = offset;
				this.triangles = triangles;
				this.materialSymbol = materialSymbol;
				this.sourceNameForVertices = sourceNameForVertices;
				this.sourceNameForNormals = sourceNameForNormals;
			}
		}

		// 這個函數負責把LDrawModel => 遞迴、收集其結構並改變成正規化
		private LDrawModel CollectVectorsAndWriteTriangles(
			LDrawModel			model,
            ref List<Vector3>	vertices, ref List<Vector3> normals,
			Matrix4x4			matrix,
			string				sourceIdPrefix,
			int					colorCode,
			ref List<CollectedTriangles> collectedTrianglesList)
        {
	        // The model is replaced by its render model first. The caller stores the returned
	        // model, so later id and mesh lookups use the same one.
	        model = GetPartModelForRender(model);

			// Normals use the matrix with its translation cleared, so only rotation and scale
			// affect them.
			Matrix4x4 normalMatrix = matrix;
			normalMatrix[0, 3] = 0f;
			normalMatrix[1, 3] = 0f;
			normalMatrix[2, 3] = 0f;
			// offset is taken before anything is appended, so this chunk's local indices land on
			// its own vertices in the shared list.
			int offset = vertices.Count;
			int[] triangles = null;
			Vector3[] vertexes = null;
			Vector3[] normals2 = null;
			var meshSet = _meshService!.GetMeshSetForModel(model);
            if (meshSet.FaceMesh)
            {
	            vertexes = meshSet.FaceMesh.vertices;
	            normals2 = meshSet.FaceMesh.normals;
	            triangles = meshSet.FaceMesh.triangles;
            }

            if (vertexes != null)
            {
				// With the identity matrix the arrays are copied directly. Otherwise each point is
				// transformed with w = 1; normals also get w = 1, but the cleared translation
				// column keeps them from being shifted.
				if ( matrix.Equals(Matrix4x4.identity) )
				{
					vertices.AddRange(vertexes);
					normals.AddRange(normals2);
				}
				else
				{
					for (int k = 0; k < vertexes.Length; k++)
					{
						Vector4 vertexToAdd = vertexes[k];
						vertexToAdd.w = 1;
						Vector4 normalToAdd = normals2[k];
						normalToAdd.w = 1;

						vertices.Add(matrix * vertexToAdd);
						normals.Add(normalMatrix * normalToAdd);
					}
				}
				
				// Code-16 chunks get the symbol Base, which WriteInnerNode binds to the part's
				// resolved color. Other codes get the symbol of their studio color.
				var materialSymbol = k_MaterialTypeBase;
				if( colorCode != 16 )
				{
					materialSymbol = ColladaExportJobUtility.GetSymbol(_colorLibrary.GetStudioColorForLDrawCode(colorCode).ColorCode.ToString());
				}
				collectedTrianglesList.Add(new CollectedTriangles(offset, triangles.ToList(), materialSymbol, ColladaExportJobUtility.GetIdForVertices(sourceIdPrefix), ColladaExportJobUtility.GetIdForNormals(sourceIdPrefix)));
			}

			triangles = null;
			normals2 = null;
			vertexes = null;
			Color[] colors4DividingVertex = null;
			if( (bool)meshSet.ColoredFaceMesh )
			{
				vertexes = meshSet.ColoredFaceMesh.vertices;
				normals2 = meshSet.ColoredFaceMesh.normals;
				triangles = meshSet.ColoredFaceMesh.triangles;
				colors4DividingVertex = meshSet.ColoredFaceMesh.colors;
			}

            if ( vertexes != null )
			{
				var colors = colors4DividingVertex;
				var ver = vertexes;
				var normalVertices = normals2;
				var trias = triangles;
				
				// Colored-face triangles are grouped by the color of each triangle's first vertex.
				// Each group gets its own compact copy of the vertices it uses, renumbered from
				// zero. Example: triangles [0,1,2, 2,1,3], where vertex 0 is red and vertex 2 is
				// blue, give a red group using vertices 0,1,2 as 0,1,2 and a blue group using
				// vertices 2,1,3 as 0,1,2.
				var triasDictionary = new Dictionary<Color, List<int>>();
				for (var tn = 0; tn < trias.Length / 3; tn++)
				{
					var c0 = trias[tn * 3];
					var c1 = trias[tn * 3 + 1];
					var c2 = trias[tn * 3 + 2];
					var color = colors[c0];
					if (!triasDictionary.TryGetValue(color, out var tList))
					{
						tList = new List<int>();
						triasDictionary[color] = tList;
					}
					
					tList.Add(c0);
					tList.Add(c1);
					tList.Add(c2);
				}
				
				foreach (var pair in triasDictionary)
				{
					var color = pair.Key;
					var trianglesForGroupColor = pair.Value;

					var indexDictionary = new Dictionary<int, int>();
					var count = 0;
					var onlyVertices = new List<Vector3>();
					var onlyNormals = new List<Vector3>();
					var newTriangles = new List<int>();

					// Each color group starts its chunk at the current end of the shared vertex
					// list.
					offset = vertices.Count;
					foreach (var triangle in trianglesForGroupColor)
					{
						// indexDictionary maps an old index to its new one, so a vertex shared by
						// triangles of one group is copied only once.
						if (!indexDictionary.TryGetValue(triangle, out var newTriangle))
						{
							newTriangle = count;
							indexDictionary[triangle] = count++;

							if (matrix.Equals(Matrix4x4.identity))
							{
								onlyVertices.Add(ver[triangle]);
								onlyNormals.Add(normalVertices[triangle]);
							}
							else
							{
								Vector4 vertexToAdd = ver[triangle];
								vertexToAdd.w = 1;
								Vector4 normalToAdd = normalVertices[triangle];
								normalToAdd.w = 1;
								onlyVertices.Add(matrix * vertexToAdd);
								onlyNormals.Add(normalMatrix * normalToAdd);
							}
						}

						newTriangles.Add(newTriangle);
					}

					vertices.AddRange(onlyVertices);
					normals.AddRange(onlyNormals);

					var materialSymbol = "";
					// The symbol follows the same rule as the colored-face keys in
					// CreateMaterialLibrary: known colors by studio code, unknown colors by the
					// color value.
					var ldrawCode = _colorLibrary!.GetLDrawCodeForColor(color);
					if (ldrawCode < 0)   //  Can't find the colorCode from LDraw color table
					{
						materialSymbol = ColladaExportJobUtility.GetSymbol(color);
					}
					else
					{
						materialSymbol = ColladaExportJobUtility.GetSymbol(_colorLibrary.GetStudioColorForLDrawCode(ldrawCode).ColorCode.ToString());
					}
					
					collectedTrianglesList.Add(new CollectedTriangles(offset, newTriangles, materialSymbol,
						ColladaExportJobUtility.GetIdForVertices(sourceIdPrefix), ColladaExportJobUtility.GetIdForNormals(sourceIdPrefix)));
				}
			}

			// Dividing subparts are collected recursively into the same lists, each with its own
			// TransformMatrix and color code. The render model returned for each one is stored
			// back into the subpart.
			if (model.subPartsForDividingVertex != null)
			{
				foreach (var subpart in model.subPartsForDividingVertex)
				{
					subpart.Model = CollectVectorsAndWriteTriangles(
						subpart.Model, 
						ref vertices, ref normals, 
						subpart.TransformMatrix, 
						sourceIdPrefix, 
						subpart.ColorCode,
						ref collectedTrianglesList);
				}
			}
			
			return model;
        }

		/// <summary>
		/// Lower-cases the file name, turns backslashes into forward slashes and trims it before
		/// LDrawPathUtility.ExtractFileNameFromPath, so differences in case or slash style do not
		/// split the cache key.
		/// </summary>
		private string GetDictKey(LDrawModel model)
		{
			return LDrawPathUtility.ExtractFileNameFromPath(model.FileName.ToLower().Replace("\\", "/").Trim());
		}

		/// <summary>
		/// At library mode k_Primitive or above, the model is used as it is. Below that, one render
		/// model per key is created on first request and reused from m_modelForRender afterwards.
		/// </summary>
		private LDrawModel GetPartModelForRender(LDrawModel orig)
		{
			if ( _ldrawPathLibrary!.LibraryMode >= LDrawPathLibrary.TLibraryMode.k_Primitive )
			{
				return orig;
			}
			var key = GetDictKey(orig);
			if( m_modelForRender.TryGetValue(key, out var model) )
			{
				return model;
			}
			
			model = CreatePartModelForRender(orig);
			m_modelForRender[key] = model;
			
			return model;
		}

		/// <summary>
		/// Models whose file name ends with "_divided", and custom models, are used as they are.
		/// Every other model is reloaded from ModelLibrary; its parts are swapped for PovHelper's
		/// replacement models, its optimization state is reset, and it is flattened again.
		/// </summary>
		private LDrawModel CreatePartModelForRender(LDrawModel original)
		{
			LDrawModel model;
			if ( original.FileName.EndsWith("_divided") || original.IsCustomModelInIO )
			{
				model = original;
			} 
			else
			{
				model = ModelLibrary.Instance.GetModelForFileNameReload(original.FileName, false);
				if (model.CustomMeshForFace)
				{
					// Generated models get a cloned face mesh, so the reloaded model holds its own
					// mesh instance after SetCustomMeshes.
					if( original.IsModelForGeneratedMesh || original.IsModelForGeneratedString )
					{
						Mesh toFace = UnityEngine.Object.Instantiate(model.CustomMeshForFace);
						model.SetCustomMeshes(toFace, model.CustomMeshForEdge, model.CustomMeshForCollider);
					}
				}

				ReplacePartModelForRender(model);
				ResetOptimize(model);
				_flattener!.FlattenModel(model);
			}
			return model;
		}
		
		/// <summary>
		/// Recursively sets each visible part's model to the replacement PovHelper returns for its
		/// part name, then descends into that replacement.
		/// </summary>
		private void ReplacePartModelForRender(LDrawModel model)
		{
			foreach (LDrawStep step in model.Steps)
			{
				foreach (LDrawPrimitive primitive in step.SubPrimitives)
				{
					if (!primitive.IsHided && primitive is LDrawPart)
					{
						LDrawPart part = primitive as LDrawPart;
						var part2 = PovHelper.getModelToDraw_ForReplace(part!.PartName);
						part.Model = part2;
						ReplacePartModelForRender(part2);
					}
				}
			}
		}

		/// <summary>
		/// Marks the model and every visible descendant as not flattened, with forced smoothing. A
		/// model already in that state returns at once, which also stops repeated walks into models
		/// reached again.
		/// </summary>
		private void ResetOptimize(LDrawModel model)
		{
			if (model.IsFlattened == false && model.forcedMeshSmooth == true)
				return;

			model.IsFlattened = false;
			model.forcedMeshSmooth = true;

			foreach (LDrawStep step in model!.Steps)
			{
				foreach (LDrawPrimitive primitive in step.SubPrimitives)
				{
					if ( !primitive.IsHided && primitive is LDrawPart newVar )
					{
						ResetOptimize(newVar.Model);
					}
				}
			}
		}

		/// <summary>
		/// The first pass walks breadth-first and records each distinct (model, color) that needs a
		/// node. The second pass writes them in reverse, so nodes discovered later, deeper in the
		/// tree, come first in library_nodes. Each node holds one inner node per visible part,
		/// optionally wrapped in per-step nodes and, for the root, a rotation pivot for the
		/// animations.
		/// </summary>
		private void CreateNodeLibrary(CameraInformation cameraInformation)
		{
			m_writer.WriteLine("<library_nodes>");
			HashSet<KeyValuePair<LDrawModel, int>> writtenNodes = new HashSet<KeyValuePair<LDrawModel, int>>();

			var waitingModelList = new List<KeyValuePair<LDrawModel, StudioColor>>();
			waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(LdrawFile.ActiveModel, null));
			List<KeyValuePair<LDrawModel, StudioColor>> nodeCreatingInfo = new List<KeyValuePair<LDrawModel, StudioColor>>();
			while (waitingModelList.Count != 0)
			{
				KeyValuePair<LDrawModel, StudioColor> modelAndColor = waitingModelList[0];
				LDrawModel model = modelAndColor.Key;
				waitingModelList.RemoveAt(0);
				nodeCreatingInfo.Add(modelAndColor);

				foreach (LDrawStep step in model.Steps)
				{
					foreach (LDrawPrimitive primitive in step.SubPrimitives)
					{
						if (primitive is LDrawPart)
						{
							LDrawPart part = primitive as LDrawPart;
							if (!part.IsHided)
							{
								// Dedup key: user-level submodels share one node whatever their
								// color (16 is used for them), while other parts are keyed by
								// their part color.
								var nodeKey = new KeyValuePair<LDrawModel, int>(part.Model, part.Model.IsUserLevelSubModel ? 16 : part.ColorCode);
								if (part.Model.IsRenderedAsSubModel)
								{
									var studioColor = part.LDrawColor;
									// A color-16 non-user-level submodel inside a model with
									// submodel children takes that model's own color, so each
									// inherited color gets a separate node.
									if ( model.HasSubModelChild && part.ColorCode == 16 && !part.Model.IsUserLevelSubModel)
									{
										studioColor = modelAndColor.Value;
										nodeKey = new KeyValuePair<LDrawModel, int>(part.Model, studioColor.ColorCode);
									}

									if (!writtenNodes.Contains(nodeKey))
									{
										waitingModelList.Add(new KeyValuePair<LDrawModel, StudioColor>(part.Model, studioColor));
									}
								}
								// The key is added after the check, so a model that was queued
								// once is not queued again under the same key.
								writtenNodes.Add(nodeKey);
							}
						}
					}
				}
			}

			var showBuildingSeq = false;
			var showRotation = false;
			var useRotationAxis = false;
			var rotationAxis = Vector3.zero;
			
			// The animation switches are read only when RenderConfig exists and IsAnim is set.
			// Otherwise no step wrappers or pivot transforms are written.
			if( RenderConfig != null && RenderConfig.IsAnim )
			{
				showBuildingSeq = RenderConfig.Anim_IsShowBuildingSeq;
				showRotation = RenderConfig.Anim_IsShowRotation;
				useRotationAxis = RenderConfig.Anim_IsUseRotationAxis;
				rotationAxis = RenderConfig.Anim_RotationAxis;
			}

			foreach (var modelAndColor in nodeCreatingInfo.Reverse<KeyValuePair<LDrawModel, StudioColor>>())
			{
				LDrawModel model = modelAndColor.Key;
				StudioColor parentColor = modelAndColor.Value;
				var innerNodeIndex = 0;

				var nodeId = GetIdForNode(model, parentColor);
				m_writer.WriteLine($"\t<node id=\"{nodeId}\" name=\"{ColladaExportJobUtility.FormatName(model.FileName)}\">");

				var isRootNode = model == LdrawFile.ActiveModel;
				// The root gets translate, rotate, translate with the sids trans-revert, rotateY
				// and trans, so the rotation animation turns the model around a pivot. The pivot
				// is either the configured rotation axis or the point where the camera's forward
				// ray meets the plane through the model's bounds center that faces the camera. If
				// the ray misses that plane, the pivot stays at the origin.
				if ( isRootNode && showRotation )
				{
					Vector3 revertedRotatePos = Vector3.zero;
					if( useRotationAxis )
					{
						revertedRotatePos = rotationAxis;
					} 
					else
					{
						Vector3 normal = cameraInformation.rotation * Vector3.forward;
						Plane revertedPlane = new Plane(normal, model.Bounds.center);
						Ray revertedRay = new Ray(cameraInformation.position, normal);
						if (revertedPlane.Raycast(revertedRay, out var dist))
							revertedRotatePos = cameraInformation.position + normal * dist;
					}

					m_writer.WriteLine($"\t\t<translate sid=\"trans-revert\">{ColladaExportJobUtility.Vector3ToString(revertedRotatePos)}</translate>");
					m_writer.WriteLine("\t\t<rotate sid=\"rotateY\">0 1 0 0</rotate>");
					m_writer.WriteLine($"\t\t<translate sid=\"trans\">{ColladaExportJobUtility.Vector3ToString(-revertedRotatePos)}</translate>");
				}

				for (var s = 0; s < model.Steps.Count; s++)
				{
					var step = model.Steps[s];
					string prefix = "";
					// For the building sequence, each root step is wrapped in a node with a
					// "trans" translate and a "visible" value; the visibility and falling
					// animations target these.
					if ( isRootNode && showBuildingSeq)
					{
						m_writer.WriteLine($"\t\t<node id=\"{ColladaExportJobUtility.GetIdForStepNode(nodeId, s)}\" name=\"Step_{s}\">");
						m_writer.WriteLine($"\t\t\t<translate sid=\"trans\">{ColladaExportJobUtility.Vector3ToString(Vector3.zero)}</translate>");
						m_writer.WriteLine("\t\t\t<extra><technique profile=\"eyesight\">");
						m_writer.WriteLine("\t\t\t\t<visible sid=\"visible\" type=\"float\">1</visible>");
						m_writer.WriteLine("\t\t\t</technique></extra>");
						prefix = "\t";
					}

					foreach (LDrawPrimitive primitive in step.SubPrimitives)
					{
						if (primitive is LDrawPart)
						{
							LDrawPart part = primitive as LDrawPart;
							if (!part.IsHided)
							{
								// Parts placed directly in a model that is not a submodel, is a
								// flexible brick or is a single part count as in-part. All others
								// get the seam matrix applied in WriteInnerNode.
								var productInPart = !model.IsSubModel || model.IsFlexibleBrick || PovHelper.IsASinglePart(model);
								WriteInnerNode(nodeId, innerNodeIndex, part, parentColor, prefix, productInPart);
								innerNodeIndex++;
							}
						}
					}

					if ( isRootNode && showBuildingSeq)
					{
						m_writer.WriteLine("\t\t</node>");
					}
				}

				m_writer.WriteLine("\t</node>");
			}

			m_writer.WriteLine("</library_nodes>");
		}

		/// <summary>
		/// Writes one part instance. A part rendered as a submodel becomes an instance_node
		/// pointing at the node for its resolved color. Any other part becomes a node containing a
		/// transform node that binds the geometry's material symbols, followed by its stud logo
		/// nodes. Parts marked empty write nothing, although the caller still advances the index.
		/// </summary>
		private void WriteInnerNode(string nodeId, int innerNodeIndex, LDrawPart part, StudioColor parentColor, string prefix, bool inPart)
		{
			string innerNodeId = ColladaExportJobUtility.GetIdForInnerNode(nodeId, innerNodeIndex);
			m_partToInnerNodeId[part] = innerNodeId;

			StudioColor studioColor;
			// Resolves color 16 the same way as colorCodeList[0] in CreateMaterialLibrary, so the
			// material targeted below was written there.
			if (part.ColorCode == 16) // LEGO color code == 16, the color code of model appear base color
			{
				studioColor = parentColor != null && parentColor.LDrawColorCode != 16 ? parentColor : GetDefaultPartColor();
			}
			else
			{
				studioColor = part.LDrawColor;
			}
			int studioColorCode = studioColor.ColorCode;
			var finalMatrix = part.TransformMatrix;

			if (part.Model.IsRenderedAsSubModel)
			{
				m_writer.WriteLine(prefix + $"\t\t<node id=\"{innerNodeId}\" name=\"{ColladaExportJobUtility.FormatName(part.PartName)}\">");
				m_writer.WriteLine(prefix + $"\t\t\t<matrix>{ColladaExportJobUtility.MatrixToString(part.TransformMatrix, _isRightHanded)}</matrix>");
				var modelNodeId = GetIdForNode(part.Model, studioColor);
				m_writer.WriteLine(prefix + $"\t\t\t<instance_node url=\"#{modelNodeId}\"/>");
				m_writer.WriteLine(prefix + "\t\t</node>");
			} 
			else 
			{
				if ( m_emptyPartsModelName.Contains(ColladaExportJobUtility.PartNameForDictionary(part)) )
				{
					return;
				}

				if( !inPart )
				{
					// The seam matrix from ColladaExportJobUtility is multiplied in and the result
					// is rounded to 6 digits.
					finalMatrix = Matrix4x4Utility.MultiplyMatrixWithRound(part.TransformMatrix, ColladaExportJobUtility.GetSeamMatrix(part.Model), 6);
				}

				m_writer.WriteLine(prefix + $"\t\t<node id=\"{innerNodeId}\" name=\"{ColladaExportJobUtility.FormatName(part.PartName)}\">");
				m_writer.WriteLine(prefix + $"\t\t\t<node name=\"{innerNodeId}\">");
				m_writer.WriteLine(prefix + $"\t\t\t\t<matrix>{ColladaExportJobUtility.MatrixToString(finalMatrix, _isRightHanded)}</matrix>");
				var colladMeshInfo = GetColladaMeshInfo(ColladaExportJobUtility.PartNameForDictionary(part));

				// Without mesh info, the bindings follow the symbols that WriteGeometry produced:
				// Base, then subpart colors, then colored-face colors.
				if( colladMeshInfo == null )
				{
					m_writer.WriteLine(prefix + $"\t\t\t\t<instance_geometry url=\"#{GetIdForGeometry(part.Model)}\">");
					m_writer.WriteLine(prefix + "\t\t\t\t\t<bind_material>");
					m_writer.WriteLine(prefix + "\t\t\t\t\t\t<technique_common>");
					var written = new HashSet<string>();

					var coloredFaceExists = false;

					if (!part.Model.IsFlattened)
					{
						_flattener!.FlattenModel(part.Model);
					}
					var modelMeshSet = _meshService!.GetMeshSetForModel(part.Model);
					// A face mesh binds Base to the material of the part's color. If the model has
					// an atlas, it binds to the "<code>_<modelId>" material instead, with UVMap
					// bound to TEXCOORD set 0.
					if (part.Model.FaceVertices != null || modelMeshSet.FaceMesh != null)
					{
						if (part.Model.Atlas == null)
						{
							m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"Base\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(studioColorCode)}\"/>");
						}
						else
						{
							var materialId = GetKeyForMaterialInfo(part.Model, studioColorCode);
							m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"Base\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(materialId)}\">");
							m_writer.WriteLine(prefix + "\t\t\t\t\t\t\t\t<bind_vertex_input semantic=\"UVMap\" input_semantic=\"TEXCOORD\" input_set=\"0\"/>");
							m_writer.WriteLine(prefix + "\t\t\t\t\t\t\t</instance_material>");
						}
						coloredFaceExists = true;
					}

					if (part.Model.subPartsForDividingVertex != null)
					{
						foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
						{
							//	Deal with DoubleSidedMesh
							var subModelMeshSet = _meshService!.GetMeshSetForModel(subPart.Model);
							if (subPart.Model.FaceVertices != null || subModelMeshSet.FaceMesh != null)
							{
								// Color-16 subpart faces also use Base, and it is bound once, only
								// if the part itself bound none.
								if (subPart.ColorCode == 16)
								{
									if (!coloredFaceExists)
									{
										var materialId = GetKeyForMaterialInfo(subPart.Model, studioColorCode);
										m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"Base\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(materialId)}\"/>");
										coloredFaceExists = true;
									}
								}
								else
								{
									var materialId = GetKeyForMaterialInfo(subPart.Model, subPart.LDrawColor.ColorCode);
									// written makes sure each material is bound once per geometry
									// instance, even when several subparts or faces share it.
									if (!written.Contains(materialId))
									{
										written.Add(materialId);
										m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"{ColladaExportJobUtility.GetSymbol(subPart.LDrawColor.ColorCode.ToString())}\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(materialId)}\"/>");
									}
								}
							}
						}
					}

					//	ColoredFaceMesh has ColoredFaces
					var models = new List<LDrawModel>();
					models.Add(part.Model);
					if (part.Model.subPartsForDividingVertex != null)
					{
						foreach (LDrawPart subPart in part.Model.subPartsForDividingVertex)
						{
							models.Add(subPart.Model);
						}
					}

					List<Color[]> coloredFaceColorsList = new List<Color[]>();
					List<int[]> trianglesList = new List<int[]>();
					foreach (var model in models)
					{
						var meshSet = _meshService!.GetMeshSetForModel(model);
						if (meshSet.ColoredFaceMesh)
						{
							coloredFaceColorsList.Add(meshSet.ColoredFaceMesh.colors);
							trianglesList.Add(meshSet.ColoredFaceMesh.triangles);
						}
					}

					// Colored faces are keyed by the color of each triangle's first vertex, the
					// same rule that grouped the triangles into symbols.
					for (var index = 0; index < coloredFaceColorsList.Count; index++)
					{
						var colors = coloredFaceColorsList[index];
						var triangles = trianglesList[index];
						for (var tn = 0; tn < triangles.Length / 3; tn++)
						{
							var index1 = triangles[tn * 3];
							var faceColor = colors[index1];
							var ldrawCode = _colorLibrary!.GetLDrawCodeForColor(faceColor);
							var materialId = ldrawCode < 0
								? ColladaExportJobUtility.GetStringForColor(faceColor)
								: _colorLibrary.GetStudioColorForLDrawCode(ldrawCode).ColorCode.ToString();
							
							if (!written.Contains(materialId))
							{
								written.Add(materialId);
								if (ldrawCode < 0) //	Can't find the colorCode from LDraw color table
								{
									m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"{ColladaExportJobUtility.GetSymbol(faceColor)}\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(faceColor)}\"/>");
								}
								else
								{
									m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"{ColladaExportJobUtility.GetSymbol(materialId)}\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(materialId)}\"/>");
								}
							}
						}
					}

					m_writer.WriteLine(prefix + "\t\t\t\t\t\t</technique_common>");
					m_writer.WriteLine(prefix + "\t\t\t\t\t</bind_material>");
					m_writer.WriteLine(prefix + "\t\t\t\t</instance_geometry>");
				} 
				else 
				{
					// With mesh info, each color binds to a material id that has a "-<type>"
					// suffix for non-Base types. Example: part color 15 and a Slope entry with
					// colors [-1] give the symbol "Slope" and the target GetIdForMaterial("15") +
					// "-Slope".
					m_writer.WriteLine(prefix + $"\t\t\t\t<instance_geometry url=\"#{GetIdForGeometry(part.Model)}\">");
					m_writer.WriteLine(prefix + "\t\t\t\t\t<bind_material>");
					m_writer.WriteLine(prefix + "\t\t\t\t\t\t<technique_common>");

					foreach (var pair in colladMeshInfo.Properties())
					{
						JToken matInfo = pair.Value;
						string materialType = matInfo["MaterialType"].ToString();

						JArray colornode = (JArray)matInfo["Colors"];

						var materialTypeSelector = materialType.Equals(k_MaterialTypeBase) ? "" : "-" + materialType;

						for (var i = 0; i < colornode.Count; i++)
						{
							var materialId = colornode[i].ToString();
							string symbol;
							if (int.Parse(materialId) == -1)
							{
								materialId = studioColorCode.ToString();
								symbol = materialType;
							}
							else
							{
								symbol = ColladaExportJobUtility.GetSymbol(materialId);
								if (!materialType.Equals(k_MaterialTypeBase))
								{
									symbol = symbol + "_" + materialType;
								}
							}
							m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"{symbol}\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(materialId) + materialTypeSelector}\"/>");
						}
					}

					m_writer.WriteLine(prefix + "\t\t\t\t\t\t</technique_common>");
					m_writer.WriteLine(prefix + "\t\t\t\t\t</bind_material>");
					m_writer.WriteLine(prefix + "\t\t\t\t</instance_geometry>");
				}
				m_writer.WriteLine(prefix + "\t\t\t</node>");

				// Logo nodes are siblings of the geometry node inside the part node, and they use
				// the same finalMatrix.
				if (IsShowLogoOnStud())
				{
					WriteStudLogoNodes(part, studioColorCode, finalMatrix, 0f, prefix, innerNodeId);
				}

				m_writer.WriteLine(prefix + "\t\t</node>");
			}
		}

		/// <summary>
		/// Returns "&lt;code&gt;_&lt;modelId&gt;" for atlas models (4 and "3001" give "4_3001"),
		/// otherwise just the code. The material and node stages both call it, so their ids match.
		/// </summary>
		private string GetKeyForMaterialInfo(LDrawModel model, int colorCode)
		{
			if (model.Atlas != null)
				return colorCode + "_" + GetIdForModel(model);
			else
				return colorCode.ToString();
		}

		/// <summary>
		/// Recursively walks the part's visible subparts, carrying the accumulated matrix and
		/// color. Each subpart whose name is in the stud list gets a logo node; any other subpart
		/// is descended into. Color-16 subparts inherit the caller's color.
		/// </summary>
		private void WriteStudLogoNodes(LDrawPart part, int studioColorCode, Matrix4x4 matrix, float angle, string prefix, string parentNodeId = null)
		{
			string logoNodeName = "";
			float tempY = 0f;
			float trans_minus = -0.05f;
			float trans_plus = 0.05f;
			logoNodeName = StudLogoName;
			// Lift along local Y: -0.155 + 0.05 = -0.105 for TRANS- materials, and -0.155 - 0.05 =
			// -0.205 otherwise.
			tempY = -0.155f;
			var materialId = GetNameForMaterial(studioColorCode.ToString());
			if (materialId.StartsWith("TRANS-"))
				tempY += trans_plus;
			else
				tempY += trans_minus;
			// Parallel arrays: index i gives a stud name, whether that stud keeps its own
			// rotation, and an extra Y angle in degrees.
			string[] logoPartNames = { "stud.dat", "studa.dat", "stud10.dat", "stud13.dat", "stud15.dat", "studel.dat" };
			bool[] rotatedBy1Piece = { true, true, false, false, false, true };
			float[] angles = { 0f, 0f, 0f, 0f, 0f, 90f };

			// The part's LogoRotation is used only when no angle was passed in. The recursion
			// passes that angle down to nested subparts.
			if ( angle == 0f && part.Model.PartInfo != null && part.Model.PartInfo.LogoRotation != 0f)
			{
				angle = part.Model.PartInfo.LogoRotation;
			}

			foreach (LDrawStep step in part.Model.Steps)
			{
				foreach (LDrawPrimitive primitive in step.SubPrimitives)
				{
					if (primitive is LDrawPart && !primitive.IsHided)
					{
						LDrawPart subPart = primitive as LDrawPart;
						int studioSubColorCode = subPart.ColorCode == 16 ? studioColorCode : subPart.LDrawColor.ColorCode;
						int matched = -1;
						for (var i = 0; i < logoPartNames.Length; i++)
						{
							if (subPart.PartName.Equals(logoPartNames[i], StringComparison.OrdinalIgnoreCase))
							{
								matched = i;
								break;
							}
						}
						if (matched >= 0)
						{
							var trans = Matrix4x4.identity;
							trans.m13 = tempY;
							Vector3 scale = subPart.Scale;
							Vector3 translate = subPart.Position;
							// Studs not flagged in rotatedBy1Piece use the identity rotation,
							// turned only by the combined angle.
							Quaternion rot = rotatedBy1Piece[matched] ? subPart.Rotation : Quaternion.identity;

							var angle2 = angle + angles[matched];
							if (angle2 != 0f)
							{
								rot = Quaternion.Euler(new Vector3(0f, angle2, 0f)) * rot;
							}

							// The part matrix is applied first, then the stud's own placement,
							// then the local Y lift.
							var studSubmatrix = matrix * Matrix4x4.TRS(translate, rot, scale) * trans;
							m_writer.WriteLine(prefix + $"\t\t\t<node name=\"{parentNodeId}\">");
							m_writer.WriteLine(prefix + $"\t\t\t\t<matrix>{ColladaExportJobUtility.MatrixToString(studSubmatrix, _isRightHanded)}</matrix>");
							m_writer.WriteLine(prefix + $"\t\t\t\t<instance_geometry url=\"#{logoNodeName}\">");
							m_writer.WriteLine(prefix + "\t\t\t\t\t<bind_material>");
							m_writer.WriteLine(prefix + "\t\t\t\t\t\t<technique_common>");
							// Binds the "-logo" twin of the stud color's material, which
							// CreateMaterialLibrary writes for non-slope materials.
							m_writer.WriteLine(prefix + $"\t\t\t\t\t\t\t<instance_material symbol=\"Base\" target=\"#{ColladaExportJobUtility.GetIdForMaterial(studioSubColorCode)}-logo\"/>");
							m_writer.WriteLine(prefix + "\t\t\t\t\t\t</technique_common>");
							m_writer.WriteLine(prefix + "\t\t\t\t\t</bind_material>");
							m_writer.WriteLine(prefix + "\t\t\t\t</instance_geometry>");
							m_writer.WriteLine(prefix + "\t\t\t</node>");
						}
						else
						{
							// Non-stud subparts recurse with matrix * subPart.TransformMatrix and
							// the resolved subpart color.
							WriteStudLogoNodes(subPart, studioSubColorCode, matrix * subPart.TransformMatrix, angle, prefix, parentNodeId);
						}
					}
				}
			}

		}

		/// <summary>
		/// Sets the falling overlap, then writes the visibility, falling and rotation animations.
		/// Each of these returns early unless its own switch is on.
		/// </summary>
		private void CreateAnimations()
		{
			m_writer.WriteLine("<library_animations>");
			// Overlap is max(3, round(3 * log3(steps / 10))), with integer division. Example: 90
			// steps gives 9, log3 9 = 2, times 3 = 6. For 10 to 39 steps the term rounds to at
			// most 3, so 3 is used.
			int stepOverlapPower = Mathf.RoundToInt( Mathf.Log((float)(LdrawFile.ActiveModel.Steps.Count / 10), 3) * 3 );
			m_brickFallingStepOverlap = Mathf.Max(3, stepOverlapPower);
			_CreateAnimationVisiblity();
			_CreateAnimationBrickFalling();
			_CreateAnimationRotation();
			m_writer.WriteLine("</library_animations>");
		}

		/// <summary>
		/// Each root step node switches "visible" from 0 to 1 at its start time, using STEP
		/// interpolation. The start times split the building share of the duration evenly across
		/// the steps.
		/// </summary>
		private void _CreateAnimationVisiblity()
		{
			if (!RenderConfig.Anim_IsShowBuildingSeq)
				return;

			m_writer.WriteLine("\t<animation id=\"Anim-Visibility\">");
			m_writer.WriteLine($"\t\t<source id=\"Anim-Visibility-output\">\n\t\t\t<float_array id=\"Anim-Visibility-output-array\" count=\"2\">0 1</float_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Visibility-output-array\" count=\"2\" stride=\"1\">\n\t\t\t\t\t<param type=\"float\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>\n\t\t<source id=\"Anim-Visibility-interpolation\">\n\t\t\t<Name_array id=\"Anim-Visibility-interpolation-array\" count=\"2\">STEP STEP</Name_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Visibility-interpolation-array\" count=\"2\" stride=\"1\">\n\t\t\t\t\t<param name=\"INTERPOLATION\" type=\"name\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>");
			// Duration times the building ratio, truncated to two decimals: 10 s * 0.7567 = 7.567,
			// which becomes 7.56.
			var ratio = (int)(RenderConfig.Anim_Duration * RenderConfig.Anim_BuildingSeqRatio * 100) / 100f;
			float intervalPerStep;
			// With falling bricks the last steps' falls must also fit, so the share is divided by
			// steps + overlap - 1. For a 7.5 s share with 10 steps, overlap 3 gives 0.625 per
			// step; without falling it is 0.75.
			if( RenderConfig.Anim_BuildingSeqBrickFalling )
				intervalPerStep = ratio / (LdrawFile.ActiveModel.Steps.Count + m_brickFallingStepOverlap - 1);
			else
				intervalPerStep = ratio / (LdrawFile.ActiveModel.Steps.Count);
			for (var i = 0; i < LdrawFile.ActiveModel.Steps.Count; i++)
			{
				LDrawStep step = LdrawFile.ActiveModel.Steps[i];

				var nodeId = ColladaExportJobUtility.GetIdForStepNode(GetIdForNode(LdrawFile.ActiveModel), i);

				m_writer.WriteLine($"\t\t<source id=\"Anim-Visibility-input-{i}\">");
				m_writer.WriteLine(FormattableString.Invariant($"\t\t\t<float_array id=\"Anim-Visibility-input-array-{i}\" count=\"2\">0 {i * intervalPerStep}</float_array>"));
				m_writer.WriteLine("\t\t\t<technique_common>");
				m_writer.WriteLine($"\t\t\t\t<accessor source=\"#Anim-Visibility-input-array-{i}\" count=\"2\" stride=\"1\">");
				m_writer.WriteLine("\t\t\t\t\t<param name=\"TIME\" type=\"float\"/>");
				m_writer.WriteLine("\t\t\t\t</accessor>");
				m_writer.WriteLine("\t\t\t</technique_common>", i);
				m_writer.WriteLine("\t\t</source>");

				m_writer.WriteLine($"\t\t<sampler id=\"Anim-Visibility-sampler-{i}\">");
				m_writer.WriteLine($"\t\t\t<input semantic=\"INPUT\" source=\"#Anim-Visibility-input-{i}\"/>");
				m_writer.WriteLine("\t\t\t<input semantic=\"OUTPUT\" source=\"#Anim-Visibility-output\"/>");
				m_writer.WriteLine("\t\t\t<input semantic=\"INTERPOLATION\" source=\"#Anim-Visibility-interpolation\"/>");
				m_writer.WriteLine("\t\t</sampler>");

				// Targets the "visible" value of the matching step node written in
				// CreateNodeLibrary.
				m_writer.WriteLine($"\t\t<channel source=\"#Anim-Visibility-sampler-{i}\" target=\"{nodeId}/visible\"/>");
			}
			m_writer.WriteLine("\t</animation>");
		}

		/// <summary>
		/// Turns the root's rotateY linearly by duration / speed full turns over the whole
		/// duration, negated when IsRotateCW is set. Example: duration 10 and speed 5 give 720, or
		/// -720 degrees.
		/// </summary>
		private void _CreateAnimationRotation()
		{
			if (!RenderConfig.Anim_IsShowRotation)
				return;
			
			int rotateAngle = RenderConfig.Anim_IsRotateCW ? -1 : 1;
			m_writer.WriteLine("\t<animation id=\"Anim-RotationY\">");
			m_writer.WriteLine("\t\t<source id=\"Anim-RotationY-input\">");
			m_writer.WriteLine("\t\t\t<float_array id=\"Anim-RotationY-input-array\" count=\"2\">0 " + RenderConfig.Anim_Duration.ToString(CultureInfo.InvariantCulture) + "</float_array>");
			m_writer.WriteLine("\t\t\t<technique_common>");
			m_writer.WriteLine("\t\t\t\t<accessor source=\"#Anim-RotationY-input-array\" count=\"2\" stride=\"1\">");
			m_writer.WriteLine("\t\t\t\t\t<param name=\"TIME\" type=\"float\"/>");
			m_writer.WriteLine("\t\t\t\t</accessor>");
			m_writer.WriteLine("\t\t\t</technique_common>");
			m_writer.WriteLine("\t\t</source>");
			m_writer.WriteLine("\t\t<source id=\"Anim-RotationY-output\">");
			m_writer.WriteLine("\t\t\t<float_array id=\"Anim-RotationY-output-array\" count=\"2\">0 " + (rotateAngle * RenderConfig.Anim_Duration / RenderConfig.Anim_RotationSpeed * 360).ToString(CultureInfo.InvariantCulture) + "</float_array>");
			m_writer.WriteLine("\t\t\t<technique_common>");
			m_writer.WriteLine("\t\t\t\t<accessor source=\"#Anim-RotationY-output-array\" count=\"2\" stride=\"1\">");
			m_writer.WriteLine("\t\t\t\t\t<param name=\"ANGLE\" type=\"float\"/>");
			m_writer.WriteLine("\t\t\t\t</accessor>");
			m_writer.WriteLine("\t\t\t</technique_common>");
			m_writer.WriteLine("\t\t</source>");
			m_writer.WriteLine("\t\t<source id=\"Anim-RotationY-interpolation\">");
			m_writer.WriteLine("\t\t\t<Name_array id=\"Anim-RotationY-interpolation-array\" count=\"2\">LINEAR LINEAR</Name_array>");
			m_writer.WriteLine("\t\t\t<technique_common>");
			m_writer.WriteLine("\t\t\t\t<accessor source=\"#Anim-RotationY-interpolation-array\" count=\"2\" stride=\"1\">");
			m_writer.WriteLine("\t\t\t\t\t<param name=\"INTERPOLATION\" type=\"name\"/>");
			m_writer.WriteLine("\t\t\t\t</accessor>");
			m_writer.WriteLine("\t\t\t</technique_common>");
			m_writer.WriteLine("\t\t</source>");
			m_writer.WriteLine("\t\t<sampler id=\"Anim-RotationY-sampler\">");
			m_writer.WriteLine("\t\t\t<input semantic=\"INPUT\" source=\"#Anim-RotationY-input\"/>");
			m_writer.WriteLine("\t\t\t<input semantic=\"OUTPUT\" source=\"#Anim-RotationY-output\"/>");
			m_writer.WriteLine("\t\t\t<input semantic=\"INTERPOLATION\" source=\"#Anim-RotationY-interpolation\"/>");
			m_writer.WriteLine("\t\t</sampler>");
			m_writer.WriteLine($"\t\t<channel source=\"#Anim-RotationY-sampler\" target=\"{GetIdForNode(LdrawFile.ActiveModel)}/rotateY.ANGLE\"/>");
			m_writer.WriteLine("\t</animation>");
		}

		private void _CreateAnimationScale()
		{
			m_writer.WriteLine("\t<animation id=\"Anim-Scale\">");
			m_writer.WriteLine($"\t\t<source id=\"Anim-Scale-output\">\n\t\t\t<float_array id=\"Anim-Scale-output-array\" count=\"9\">0 0 0 1 1 1 1 1 1</float_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Scale-output-array\" count=\"3\" stride=\"3\">\n\t\t\t\t\t<param name= \"X\" type=\"float\"/><param name= \"Y\" type=\"float\"/><param name= \"Z\" type=\"float\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>\n\t\t<source id=\"Anim-Scale-interpolation\">\n\t\t\t<Name_array id=\"Anim-Scale-interpolation-array\" count=\"3\">LINEAR LINEAR LINEAR</Name_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-Scale-interpolation-array\" count=\"3\" stride=\"1\">\n\t\t\t\t\t<param name=\"INTERPOLATION\" type=\"name\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>");
			var intervalPerStep = (int)(RenderConfig.Anim_Duration * RenderConfig.Anim_BuildingSeqRatio * 100) / 100f / LdrawFile.ActiveModel.Steps.Count;
			for (var i = 0; i < LdrawFile.ActiveModel.Steps.Count; i++) 
			{
				LDrawStep step = LdrawFile.ActiveModel.Steps[i];

				var nodeId = ColladaExportJobUtility.GetIdForStepNode(GetIdForNode(LdrawFile.ActiveModel), i);

				m_writer.WriteLine($"\t\t<source id=\"Anim-Scale-input-{i}\">");
				m_writer.WriteLine(FormattableString.Invariant($"\t\t\t<float_array id=\"Anim-Scale-input-array-{i}\" count=\"3\">{(i == 0 ? 0 : i * intervalPerStep - Mathf.Min(intervalPerStep * 0.1f, 0.05f))} {i * intervalPerStep} {RenderConfig.Anim_Duration}</float_array>"));
				m_writer.WriteLine("\t\t\t<technique_common>");
				m_writer.WriteLine($"\t\t\t\t<accessor source=\"#Anim-Scale-input-array-{i}\" count=\"3\" stride=\"1\">");
				m_writer.WriteLine("\t\t\t\t\t<param name=\"TIME\" type=\"float\"/>");
				m_writer.WriteLine("\t\t\t\t</accessor>");
				m_writer.WriteLine("\t\t\t</technique_common>", i);
				m_writer.WriteLine("\t\t</source>");

				m_writer.WriteLine($"\t\t<sampler id=\"Anim-Scale-sampler-{i}\">");
				m_writer.WriteLine($"\t\t\t<input semantic=\"INPUT\" source=\"#Anim-Scale-input-{i}\"/>");
				m_writer.WriteLine("\t\t\t<input semantic=\"OUTPUT\" source=\"#Anim-Scale-output\"/>");
				m_writer.WriteLine("\t\t\t<input semantic=\"INTERPOLATION\" source=\"#Anim-Scale-interpolation\"/>");
				m_writer.WriteLine("\t\t</sampler>");

				m_writer.WriteLine($"\t\t<channel source=\"#Anim-Scale-sampler-{i}\" target=\"{nodeId}/scale\"/>");
			}
			m_writer.WriteLine("\t</animation>");
		}

		/// <summary>
		/// Each root step's trans.Y moves from -fallingDist to -fltStep at 80% of its window, then
		/// to 0 at the window's end. A window spans the overlap count of intervals, so several
		/// steps are falling at once.
		/// </summary>
		private void _CreateAnimationBrickFalling()
		{
			if ( !RenderConfig.Anim_IsShowBuildingSeq || !RenderConfig.Anim_BuildingSeqBrickFalling)
				return;

			var diagonalLength = LdrawFile.ActiveModel.Bounds.size.magnitude;
			// Uses the natural log. A diagonal of 2000 gives ln 10 * 200 ≈ 460.5, so fltStep is
			// about 11.5; any diagonal under about 544 falls the minimum of 200.
			var fallingDist = Mathf.Max(200f, Mathf.Log(diagonalLength / 200f) * 200f);
			var fltStep = Mathf.Max(5f, fallingDist / 40f);
			
			m_writer.WriteLine("\t<animation id=\"Anim-BrickFalling\">");
			m_writer.WriteLine("\t\t<source id=\"Anim-BrickFalling-output\">");
			m_writer.WriteLine(FormattableString.Invariant($"\t\t\t<float_array id=\"Anim-BrickFalling-output-array\" count=\"3\">{-fallingDist} {-fltStep} 0</float_array>"));
			m_writer.WriteLine($"\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-BrickFalling-output-array\" count=\"3\" stride=\"1\">\n\t\t\t\t\t<param name= \"Y\" type=\"float\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>\n\t\t<source id=\"Anim-BrickFalling-interpolation\">\n\t\t\t<Name_array id=\"Anim-BrickFalling-interpolation-array\" count=\"3\">LINEAR LINEAR LINEAR</Name_array>\n\t\t\t<technique_common>\n\t\t\t\t<accessor source=\"#Anim-BrickFalling-interpolation-array\" count=\"3\" stride=\"1\">\n\t\t\t\t\t<param name=\"INTERPOLATION\" type=\"name\"/>\n\t\t\t\t</accessor>\n\t\t\t</technique_common>\n\t\t</source>");
			var intervalPerStep = (int)(RenderConfig.Anim_Duration * RenderConfig.Anim_BuildingSeqRatio * 100) / 100f / (LdrawFile.ActiveModel.Steps.Count + m_brickFallingStepOverlap - 1);
			for (var i = 0; i < LdrawFile.ActiveModel.Steps.Count; i++) 
			{
				LDrawStep step = LdrawFile.ActiveModel.Steps[i];

				var nodeId = ColladaExportJobUtility.GetIdForStepNode(GetIdForNode(LdrawFile.ActiveModel), i);

				// Example: interval 0.625, overlap 3, i = 2 gives key times 1.25, 2.75 and 3.125.
				var firstStep = i * intervalPerStep;
				var lastStep = (i + m_brickFallingStepOverlap) * intervalPerStep;
				m_writer.WriteLine($"\t\t<source id=\"Anim-BrickFalling-input-{i}\">");
				m_writer.WriteLine(FormattableString.Invariant($"\t\t\t<float_array id=\"Anim-BrickFalling-input-array-{i}\" count=\"3\">{firstStep} {firstStep + (lastStep - firstStep) * 0.8f} {lastStep}</float_array>"));
				m_writer.WriteLine("\t\t\t<technique_common>");
				m_writer.WriteLine($"\t\t\t\t<accessor source=\"#Anim-BrickFalling-input-array-{i}\" count=\"3\" stride=\"1\">");
				m_writer.WriteLine("\t\t\t\t\t<param name=\"TIME\" type=\"float\"/>");
				m_writer.WriteLine("\t\t\t\t</accessor>");
				m_writer.WriteLine("\t\t\t</technique_common>", i);
				m_writer.WriteLine("\t\t</source>");

				m_writer.WriteLine($"\t\t<sampler id=\"Anim-BrickFalling-sampler-{i}\">");
				m_writer.WriteLine($"\t\t\t<input semantic=\"INPUT\" source=\"#Anim-BrickFalling-input-{i}\"/>");
				m_writer.WriteLine("\t\t\t<input semantic=\"OUTPUT\" source=\"#Anim-BrickFalling-output\"/>");
				m_writer.WriteLine("\t\t\t<input semantic=\"INTERPOLATION\" source=\"#Anim-BrickFalling-interpolation\"/>");
				m_writer.WriteLine("\t\t</sampler>");

				m_writer.WriteLine($"\t\t<channel source=\"#Anim-BrickFalling-sampler-{i}\" target=\"{nodeId}/trans.Y\"/>");
			}
			m_writer.WriteLine("\t</animation>");
		}

		/// <summary>
		/// Places the root node under a "Model" node whose matrix negates Y, adds the camera and
		/// lights, then selects this scene as the document's scene.
		/// </summary>
		private void CreateVisualSceneLibrary(CameraInformation cameraInformation)
		{
			const string visualSceneId = "VisualScene1";
			m_writer.WriteLine("<library_visual_scenes>");
			m_writer.WriteLine($"\t<visual_scene id=\"{visualSceneId}\">");

			var ystep = Matrix4x4.identity;
			ystep[1, 1] = -1f;
			
			m_writer.WriteLine("\t\t<node id=\"Model\" name=\"Model\">");
			m_writer.WriteLine($"\t\t\t<matrix>{ColladaExportJobUtility.MatrixToString(ystep, true)}</matrix>");
			var xmlnNodeId = GetIdForNode(LdrawFile.ActiveModel);
			m_writer.WriteLine($"\t\t\t<instance_node url=\"#{xmlnNodeId}\"/>");
			m_writer.WriteLine("\t\t</node>");

			CreateCamerasAndLights(cameraInformation);

			m_writer.WriteLine("\t</visual_scene>");
			m_writer.WriteLine("</library_visual_scenes>");
			m_writer.WriteLine("<scene>");
			m_writer.WriteLine($"\t<instance_visual_scene url=\"#{visualSceneId}\" />");
			m_writer.WriteLine("</scene>");
		}

		/// <summary>
		/// Builds the camera matrix in the same Y-flipped space: position Y is negated, the
		/// rotation is turned 180° about Y, and then the X and Y axis columns are negated. Both
		/// lights reuse the camera matrix, so they sit at the viewer.
		/// </summary>
		private void CreateCamerasAndLights(CameraInformation cameraInformation)
		{
			Matrix4x4 cameraMatrix;
			var tempPos = cameraInformation.position;
			tempPos.y *= -1;
			
			var tempRot = cameraInformation.rotation;
			tempRot = Quaternion.AngleAxis(180, Vector3.up) * tempRot;
			cameraMatrix = Matrix4x4.TRS(
				tempPos,
				tempRot,
				Vector3.one);
			
			cameraMatrix.SetColumn(0, -cameraMatrix.GetColumn(0));
			cameraMatrix.SetColumn(1, -cameraMatrix.GetColumn(1));

			m_writer.WriteLine("\t\t<node id=\"Camera_Node\" name=\"Camera_Node\" type=\"NODE\">");
			m_writer.WriteLine($"\t\t\t<matrix>{ColladaExportJobUtility.MatrixToString(cameraMatrix, true)}</matrix>");
			m_writer.WriteLine("\t\t\t<instance_camera url=\"#camera_id_main\"/>");
			m_writer.WriteLine("\t\t</node>");

			var lightMatrix = cameraMatrix;
			m_writer.WriteLine("\t\t<node id=\"Light_Node_1\" name=\"Light_Node_1\" type=\"NODE\">");
			m_writer.WriteLine($"\t\t\t<matrix>{ColladaExportJobUtility.MatrixToString(lightMatrix, true)}</matrix>");
			m_writer.WriteLine("\t\t\t<instance_light url=\"#light_id_0\"/>");
			m_writer.WriteLine("\t\t\t<extra>");
			m_writer.WriteLine("\t\t\t\t<technique profile=\"eyesight\">");
			m_writer.WriteLine("\t\t\t\t\t<cast_shadow sid=\"cast_shadow\" type=\"bool\">1</cast_shadow>");
			m_writer.WriteLine("\t\t\t\t\t<use_mis sid=\"use_mis\" type=\"bool\">1</use_mis>");
			m_writer.WriteLine("\t\t\t\t\t<max_bounces sid=\"max_bounces\" type=\"int\">1024</max_bounces>");
			m_writer.WriteLine("\t\t\t\t\t<samples sid=\"samples\" type=\"int\">1</samples>");
			m_writer.WriteLine("\t\t\t\t</technique>");
			m_writer.WriteLine("\t\t\t</extra>");
			m_writer.WriteLine("\t\t</node>");

			m_writer.WriteLine("\t\t<node id=\"Light_Node_2\" name=\"Light_Node_2\" type=\"NODE\">");
			m_writer.WriteLine($"\t\t\t<matrix>{ColladaExportJobUtility.MatrixToString(lightMatrix, true)}</matrix>");
			m_writer.WriteLine("\t\t\t<instance_light url=\"#light_id_1\"/>");
			m_writer.WriteLine("\t\t\t<extra>");
			m_writer.WriteLine("\t\t\t\t<technique profile=\"eyesight\">");
			m_writer.WriteLine("\t\t\t\t\t<cast_shadow sid=\"cast_shadow\" type=\"bool\">1</cast_shadow>");
			m_writer.WriteLine("\t\t\t\t\t<use_mis sid=\"use_mis\" type=\"bool\">1</use_mis>");
			m_writer.WriteLine("\t\t\t\t\t<max_bounces sid=\"max_bounces\" type=\"int\">1024</max_bounces>");
			m_writer.WriteLine("\t\t\t\t\t<samples sid=\"samples\" type=\"int\">1</samples>");
			m_writer.WriteLine("\t\t\t\t</technique>");
			m_writer.WriteLine("\t\t\t</extra>");
			m_writer.WriteLine("\t\t</node>");
		}
		
		/// <summary>
		/// Returns non-numeric keys unchanged. Numeric keys become "&lt;PREFIX&gt;-&lt;NAME&gt;":
		/// the color name is trimmed, dashes and spaces become underscores, it is upper-cased, and
		/// the category word is removed. Example: "Trans-Clear" in Transparent Colors gives
		/// TRANS-CLEAR. An unknown category logs an exception and returns only the name.
		/// </summary>
		private string GetNameForMaterial(string studioColorCodeStr)
		{
			var materialName = "";
			if (!int.TryParse(studioColorCodeStr, out var studioColorCode))
			{
				return studioColorCodeStr;
			}

			StudioColor studioColor = _colorLibrary!.GetStudioColor(studioColorCode);

			string colorName = studioColor.ColorName.Trim().Replace('-', '_').Replace(' ', '_').ToUpper();
			switch (studioColor.CategoryName)
			{
				case "Solid Colors":
					materialName = "SOLID-";
					break;
				case "Transparent Colors":
					materialName = "TRANS-";
					colorName = colorName.Replace("TRANS_", "");
					break;
				case "Chrome Colors":
					materialName = "CHROME-";
					colorName = colorName.Replace("CHROME_", "");
					break;
				case "Pearl Colors":
					materialName = "PEARL-";
					colorName = colorName.Replace("PEARL_", "");
					break;
				case "Metallic Colors":
					materialName = "METAL-";
					if (colorName.IndexOf('_') < 0)
						break;
					// Metallic names drop everything up to and including the first underscore:
					// "METALLIC_SILVER" becomes "SILVER", giving METAL-SILVER.
					colorName = colorName.Substring(colorName.IndexOf('_') + 1, colorName.Length - colorName.IndexOf('_') - 1);
					break;
				case "Milky Colors":
					materialName = "MILKY-";
					colorName = colorName.Replace("MILKY_", "");
					break;
				case "Glitter Colors":
					materialName = "GLITTER-";
					colorName = colorName.Replace("GLITTER_", "");
					break;
				case "Speckle Colors":
					materialName = "SPECKLE-";
					colorName = colorName.Replace("SPECKLE_", "");
					break;
				case "Rubber Colors":
					materialName = "RUBBER-";
					colorName = colorName.Replace("RUBBER_", "");
					break;
				case "Satin Colors":
					materialName = "SATIN-";
					colorName = colorName.Replace("SATIN_", "");
					break;
				default:
					Debug.LogException(new Exception("Stud.io Color Category not recognized for renaming in Collada Material XML serialization: " + studioColor.CategoryName));
					break;
			}

			materialName += colorName;
			if( materialName.Equals("TRANS-VERY_LT_BLUE") )
				materialName = "TRANS-VERY_LIGHT_BLUE";

			return materialName;
		}

		/// <summary>
		/// Ids are cached per file name and kept unique. The formatted name loses ".ldr", and on a
		/// collision a counter starting at 0 is appended: "car", then "car0", "car1".
		/// </summary>
		private string GetIdForModel(LDrawModel model)
		{
			var fileName = model.FileName;
			if (m_modelNameToId.TryGetValue(fileName, out var idString))
			{
				return idString;
			}

			var baseName = ColladaExportJobUtility.FormatName(fileName);
			if (baseName.EndsWith(".ldr"))
			{
				baseName = baseName.Replace(".ldr", "");
			}

			idString = baseName;
			var count = 0;
			while (m_modelNameToId.ContainsValue(idString))
			{
				idString = baseName + count++;
			}
			m_modelNameToId[fileName] = idString;

			return idString;
		}

		/// <summary>
		/// Submodels rendered as submodels get "Node-&lt;id&gt;" when no color is given or the
		/// model is user-level, otherwise "Node-&lt;code&gt;-&lt;id&gt;". Everything else gets
		/// "Assem-&lt;code&gt;-&lt;id&gt;", with -1 when no color is given.
		/// </summary>
		private string GetIdForNode(LDrawModel model, StudioColor studioColor = null)
		{
			var colorCode = studioColor != null ? studioColor.ColorCode : -1;
			if( model.IsRenderedAsSubModel )
			{
				if(colorCode < 0 || model.IsUserLevelSubModel )
					return "Node-" + GetIdForModel(model);
				else
					return "Node-" + colorCode + "-" + GetIdForModel(model);
			}
			
			return "Assem-" + colorCode + "-" + GetIdForModel(model);
		}

		/// <summary>
		/// The geometry, position, normal, vertices and UV ids all derive from
		/// "Part-&lt;modelId&gt;", so renaming one changes them all together.
		/// </summary>
		private string GetIdForGeometry(LDrawModel model)
		{
			return "Part-" + GetIdForModel(model);
		}

		private string GetIdForImage(LDrawModel model)
		{
			return "Image-" + GetIdForModel(model);
		}

		private string GetIdForPositions(LDrawModel model)
		{
			return ColladaExportJobUtility.GetIdForPositions(GetIdForGeometry(model));
		}

		private string GetIdForNormals(LDrawModel model)
		{
			return ColladaExportJobUtility.GetIdForNormals(GetIdForGeometry(model));
		}

		private string GetIdForVertices(LDrawModel model)
		{
			return ColladaExportJobUtility.GetIdForVertices(GetIdForGeometry(model));
		}

		private string GetIdForUVMap(LDrawModel model)
		{
			return ColladaExportJobUtility.GetIdForUVMap(GetIdForGeometry(model));
		}
	}
}
