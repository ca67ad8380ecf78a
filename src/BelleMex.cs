/*
 * Acts as the hub for the open brick model: it creates, opens and saves model files, runs Collada
 * and POV/image exports, and edits the parts and steps of the loaded LDraw file. Most editing
 * methods take an optional target file. Signals go out on the SignalBus only when that target is
 * the file the loaded-file service holds, so edits to other files stay silent. Saving renders a
 * thumbnail, builds a zip archive through GetZipFileForLDrawFile and swaps it in behind a
 * ".backup" copy. The object is built by the DI container, gets more dependencies through Init,
 * restores the palette colour in Initialize, and publishes itself through the static Instance
 * until LateDispose.
 */
using Studio.UI.Utility;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Script.LDrawFiles;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Info;
using Studio.Application.Services.Physics;
using Studio.Application.Services.Physics.Extensions;
using Studio.Application.Signals.FileState;
using Studio.Common.Observables;
using Studio.Connectivity;
using Studio.DataModel;
using Studio.DataModel.Camera;
using Studio.DataModel.Export;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using Studio.DataModel.Model;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

/// <summary>
/// Implements the loading, saving, building-palette and POV export interfaces in one object, so the
/// container can hand this same instance out under each of them.
/// </summary>
public class BelleMex : IInitializable, System.IDisposable, ILateDisposable, Script.Services.IFileLoadingService
	, Services.IFileSavingService
	, Studio.Application.Services.IBuildingPaletteService
	, Script.Services.IPovRayExportService
{
	private readonly Script.Services.ColladaExport.IColladaExportService _colladaExportService;
	private readonly Services.IBrickModelFileLoader.Factory _fileLoaderFactory;
	private readonly Script.Services.ILoadedFileService _loadedFileService;
	private readonly Script.Services.ILoadedFileServiceSetter _loadedFileServiceSetter;
	private readonly PhysicsWriterMap _physicsWriterMap;
	private readonly Script.Services.WantedLists.IPartOutService _partOutService;
	private readonly ViewportsManager _viewportsManager;
	private readonly ISystemInfoService _systemInfoService;
	private readonly InstructionMaker.IStepItemDataService _stepItemDataService;
	private readonly IPartInfoService _partInfoService;
	private readonly Services.LDraw.Writer.ILDrawMpdFileWriter _mpdFileWriter;
	private readonly Services.LDraw.ILDrawEmbeddingService _embeddingService;
	private readonly Services.LDraw.ILDrawCopier _ldrawCopier;
	private readonly SignalBus _signalBus;
	
	/// <summary>
	/// Exports still being tracked: ExportPovModel and ExportImage add to this list,
	/// FinalizePovExport removes from it, and HasPovExportJob reads its count.
	/// </summary>
	private readonly List<PovExporter> _povExporters = new List<PovExporter>();
	/// <summary>
	/// Maps each exporter to its running process; GetPovRayProcess reads it, KillPovExportProcess
	/// removes single entries and KillAllPovExportProcess kills every process and then clears the
	/// map.
	/// </summary>
	public Dictionary<PovExporter, Process> PovExportProcess { get; private set; } = new Dictionary<PovExporter, Process>();
	/// <summary>
	/// Output path recorded for each registered exporter; Dictionary.Add throws if the same
	/// exporter is registered twice before FinalizePovExport removes it.
	/// </summary>
	private readonly Dictionary<PovExporter, string> _povExportTargetFiles = new Dictionary<PovExporter, string>();
	/// <summary>
	/// Set only by exports started with isImmediate true; queued exports leave it unchanged.
	/// </summary>
	public PovExporter CurrentExport { get; set; }
	/// <summary>
	/// Its ValueChanging handler rejects null, and its ValueChanged handler stores the colour code
	/// in preferences and broadcasts the change.
	/// </summary>
	public IObservableValue<StudioColor> BuildingPaletteColor { get; } = new ObservableValue<StudioColor>();

	private Script.FlexibleElement.IAssemblyManager _assemblyManager;
	private IColliderDatabaseService _colliderDatabaseService;
	private IColorLibrary _colorLibrary;
	private IConnectivityDatabaseService _connectivityDatabaseService;
	/// <summary>
	/// Pending completion for the newest CreateEmptyModel call, resolved and cleared by
	/// OnFileFullyLoaded.
	/// </summary>
	private UniTaskCompletionSource _createNewEmptyModelTask;
	
	private List<SolsaRio.ILDrawConverter> _ldrawConverters;
	private Preferences _preferences;
	private TabbarManager _tabbarManager;
	private RenderManager _renderManager;
	private SelectionManager _selectionManager;
	private Script.PriviNex.Analytics.IStudioAnalyticsService _studioAnalyticsService;
	private IStudioFileInfoService _studioFileInfoService;
	private Script.Services.Mapping.IApplyPartRevisionService _partRevisionService;
	private StudioPathInfoManager _studioPathInfoManager;
	private IStudioVersionInfoService _studioVersionInfoService;
	private LDrawPathLibrary _ldrawPathLibrary;
	private Script.Supports.IModelLibrary _modelLibrary;
	private Services.ISubmodelEditingServiceWithLDraw _submodelEditingService;

	/// <summary>
	/// Environment variable through which the generated bash scripts receive the path of the POV
	/// shell script whose process they look for.
	/// </summary>
	private const string PovScriptPathVariable = "POV_SCRIPT_PATH";
	/// <summary>
	/// Lists processes as pid and command line and keeps the /bin/bash lines; the bracketed pattern
	/// stops grep matching its own command line. It then keeps the rows whose third column, the
	/// script argument given to bash, equals POV_SCRIPT_PATH, and prints their pid.
	/// </summary>
	private const string PovScriptPidCommand = "ps x -o pid,command | grep [/]bin/bash | awk '$3 == ENVIRON[\"POV_SCRIPT_PATH\"]' | awk '{print $1}'";

	/// <summary>
	/// Resolves the step that new parts go into: the step list's current step if it has one, else
	/// the last step of the part edited by the assembly manager, then of the part edited as a
	/// submodel, and finally of the active model.
	/// </summary>
	public LDrawStep CurrentStep
	{
		get
		{
			LDrawStep step = null;

			if (StepList.current != null)
			{
				step = StepList.current.CurrentStep;
			}

			if (step == null)
			{
				if (_assemblyManager.EditingPart != null)
				{
					step = _assemblyManager.EditingPart.Model.LastStep;
				}
				else if (_submodelEditingService.IsEditingPart)
				{
					step = _submodelEditingService.EditingPart.Model.LastStep;
				}
				else
				{
					step = LoadedFile.ActiveModel.LastStep;
				}
			}

			return step;
		}
	}

	/// <summary>
	/// Read from the service on every access, so it always reflects the file most recently
	/// installed through the setter.
	/// </summary>
	private LDrawFile LoadedFile => _loadedFileService.LoadedFile;

	/// <summary>
	/// Assigned in the constructor and cleared in LateDispose, so it is null before construction
	/// and after teardown.
	/// </summary>
	public static BelleMex Instance { get; private set; }

	public string TempRenderDataPath => _povRayApplicationPaths.TempRenderDataPath;

	/// <summary>
	/// Installs a fresh one-model, one-step file as the loaded file. It returns a task that
	/// completes only when a FileFullyLoadedSignal arrives, so if that signal is never fired the
	/// task never completes.
	/// </summary>
	public UniTask CreateEmptyModel()
	{
		// Same signal order as a real file open: prepare, drop any edited assembly part, then
		// announce loading.
		_signalBus.TryFire<PrepareFileLoadingSignal>();
		_assemblyManager.EditingPart = null;
		_signalBus.Fire<FileLoadingSignal>();
		
		// The single model is both the active model and the first entry of the submodel list,
		// which is the entry that GenerateFileInfoString and the translate methods read as
		// SubModels[0].
		var targetFile = new LDrawFile();
		var targetModel = new LDrawModel();
		targetModel.IsParsed = true;
		targetModel.IsSubModel = true;
		targetModel.ModelName = "UntitledModel";
		targetModel.FileName = "UntitledModel.io";
		targetFile.ActiveModel = targetModel;
		targetFile.AddSubModel(targetModel);// Add main model to submodel list.
		targetModel.addStep(new LDrawStep()); // Make sure that each model has at least 1 step.
		_loadedFileServiceSetter.SetLoadedFile(targetFile);
		// The new file's custom connectivity, collider and path-type tables replace the ones from
		// the previous file, so lookups never reach parts of the closed file.
		_connectivityDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomConnectivityDic);
		_colliderDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomColliderDic);
		_ldrawPathLibrary.customNameToPathTypeMap = LoadedFile.CustomNameToPathTypeMap;
		_loadedFileService.ActiveModelChanged?.Invoke();
		// A brand-new empty model starts clean, so closing it does not count as discarding unsaved
		// work.
		_loadedFileServiceSetter.SetLoadedFileDirty(false);
		
		// A second call before the signal arrives overwrites the field, and only the newest source
		// is resolved.
		var task = new UniTaskCompletionSource();
		_createNewEmptyModelTask = task;
		_signalBus.Subscribe<FileFullyLoadedSignal>(OnFileFullyLoaded);
		
		return task.Task;
	}

	/// <summary>
	/// One-shot handler: it completes the pending task and then unsubscribes itself. Dispose also
	/// unsubscribes in case the signal never came.
	/// </summary>
	private void OnFileFullyLoaded()
	{
		_createNewEmptyModelTask?.TrySetResult();
		_createNewEmptyModelTask = null;
		_signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnFileFullyLoaded);
	}

	/// <summary>
	/// Stops the loader created by the most recent OpenModelByPath call; does nothing if no file
	/// was ever opened by path.
	/// </summary>
	void Script.Services.IFileLoadingService.CancelFileLoading()
	{
		_fileLoader?.Terminate();
	}

	/// <summary>
	/// Keeps the most recent loader so CancelFileLoading can terminate it; it is replaced on each
	/// open and never cleared.
	/// </summary>
	private Services.IBrickModelFileLoader _fileLoader;

	/// <summary>
	/// Loading runs on a separate thread. The callback only installs the file when it parsed to a
	/// non-null file with an active model. Otherwise the previously loaded file stays in place, the
	/// load's progress box is closed, its render-queue pause lifted and the user told.
	/// </summary>
	public void OpenModelByPath(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true)
	{
		_signalBus.TryFire<PrepareFileLoadingSignal>();
		_assemblyManager.EditingPart = null;
		// The directory is recorded before the access check, so it changes even when the file then
		// cannot be opened.
		_ldrawPathLibrary.CurrentOpenDirectoryPath = Path.GetDirectoryName(path);
		// FileAccessCheck has already shown a message or logged the error; the empty model is
		// started without waiting for its task, so the editor is never left with no model.
		if (!FileAccessCheck(path))
		{
			CreateEmptyModel();
			return;
		}

		// The pause is only requested when not already in effect; the failure branch of the
		// callback lifts it again.
		if (!_renderManager.IsQueuePausedByFileLoad)
		{
			_renderManager.PauseQueueByFileLoad();
		}
		
		_signalBus.TryFire<FileLoadingSignal>();
		
		// Added to the recent list before parsing, so a file that later fails to parse still
		// appears there.
		if (addToRecentlyOpenedModels)
		{
			_preferences.RecentlyOpenedModels.AddModel(path, false);
		}
		
		// The loader reports back through this callback, with null or a file without an active
		// model meaning failure.
		_fileLoader = _fileLoaderFactory.Create(new Services.IBrickModelFileLoader.InitializationData
		{
			Path = path,
			Callback = ldrawFile =>
			{
				if (ldrawFile != null && ldrawFile.ActiveModel != null)
				{
					_loadedFileServiceSetter.SetLoadedFile(ldrawFile);
					if (!string.IsNullOrEmpty(defaultFilePath))
					{
						// A default path replaces the path the file was read from, so a later save
						// without an explicit path writes to the default path.
						LoadedFile.FilePath = defaultFilePath;
					}

					// Marks the file dirty when setToModified is true, so content that was not
					// read from its final location can be flagged as unsaved.
					_loadedFileServiceSetter.SetLoadedFileDirty(setToModified);
					_partRevisionService.ApplyPartRevisionHistory(LoadedFile.StudioFileInfo, LoadedFile.SubModels);
				}
				else
				{
					ProgressBox.current?.Complete();
					_renderManager.IsQueuePausedByFileLoad = false;
					_renderManager.CheckAndResume_PauseQueueBy();
					OkayWindow.Instantiate($"Can not open file \"{path}\". The file could not be read.", "Open File");
				}
			}
		});
		// DoWork runs on a new thread, so OpenModelByPath returns before parsing finishes; results
		// arrive only through the callback.
		Thread t = new Thread(_fileLoader.DoWork);
		t.Start();
	}

	/// <summary>
	/// Probes readability by opening the file for reading and closing it at once. A missing file
	/// shows a dialog and returns false. A missing directory raises DirectoryNotFoundException, an
	/// IOException, so it is only logged, as are access denials. Other exceptions, such as
	/// ArgumentException for an empty path, propagate to the caller.
	/// </summary>
	public static bool FileAccessCheck(string path)
	{
		try
		{
			using Stream stream = File.Open(path, FileMode.Open, FileAccess.Read);
			return true;
		}
		catch (FileNotFoundException)
		{
			OkayWindow.Instantiate($"Can not open file \"{path}\". The filepath does not exist.", "Open File");
		}
		catch (System.Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException)
		{
			Debug.LogException(ex);
		}

		return false;
	}

	/// <summary>
	/// Same preparation as opening by path, but an in-memory file is installed synchronously. The
	/// dirty flag is left as it is and no part revision history is applied.
	/// </summary>
	public void OpenModelByLDrawFile(LDrawFile ldrawFile)
	{
		_signalBus.TryFire<PrepareFileLoadingSignal>();
		_assemblyManager.EditingPart = null;
		if (!_renderManager.IsQueuePausedByFileLoad)
		{
			_renderManager.PauseQueueByFileLoad();
		}
		_signalBus.TryFire<FileLoadingSignal>();
		_loadedFileServiceSetter.SetLoadedFile(ldrawFile);
		_connectivityDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomConnectivityDic);
		_colliderDatabaseService.UpdateLoadedFileCustomPhysics(LoadedFile.CustomColliderDic);
		_ldrawPathLibrary.customNameToPathTypeMap = LoadedFile.CustomNameToPathTypeMap;
	}

	/// <summary>
	/// Writes a file, by default the loaded one, as a zip archive at a resolved path. It keeps the
	/// previous file as "&lt;path&gt;.backup" until the new archive has been written.
	/// </summary>
	public void SaveModelToLocalFileSystem(LDrawFile targetFile = null, string newFilePath = null)
	{
		if (targetFile == null)
		{
			targetFile = LoadedFile;
		}

		if (targetFile == null)
		{
			return;
		}
		
		// Unreferenced submodels are pruned only from the loaded file; other files are saved as
		// given.
		if (targetFile == LoadedFile && targetFile.SubModels.Count > 0)
		{
			Script.LDrawFiles.LDrawFileUtility.RemoveUnreferencedSubmodels(targetFile);
		}

		// Path precedence: the explicit newFilePath, then the file's own FilePath, then a
		// generated "Untitled" name in the default home directory.
		string path = newFilePath;
		if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(targetFile.FilePath))
		{
			path = targetFile.FilePath;
		}

		if (string.IsNullOrEmpty(path))
		{
			path = _studioPathInfoManager.DefaultUserHomeDirectory + @"Untitled" + ".io";
			// Finds the first free name: if Untitled.io and Untitled_1.io both exist, the loop
			// stops at Untitled_2.io. The directory string is prefixed directly, with no separator
			// added.
			int sameNameCount = 0;
			while(File.Exists(path))
			{
				sameNameCount += 1;
				path = _studioPathInfoManager.DefaultUserHomeDirectory + @"Untitled_" + sameNameCount.ToString() + ".io";
			}
		}

		// Make sure that the file name ends with ".io", so the file will be recognized by studio.
		if (!path.EndsWith(".io", System.StringComparison.OrdinalIgnoreCase) && !path.EndsWith(".mo", System.StringComparison.OrdinalIgnoreCase))
		{
			// For example "model" becomes "model.io", while "a.MO" and "b.IO" are kept because the
			// check ignores case.
			path += ".io";
		}

		// FilePath is updated before writing, so it keeps the new path even if the write below
		// fails.
		targetFile.FilePath = path;

		// This will require to render, do not call / reference from game thread.
		if (GameWorld.Current != null && targetFile == LoadedFile)
		{
			// The thumbnail is rendered only for the loaded file and only while a GameWorld
			// exists; otherwise ThumbnailBytes keeps its earlier value. The bounding-box overlay
			// is switched off for the render and back on afterwards, so it does not appear in the
			// thumbnail.
			Camera raycastCamera = null;
			if (_viewportsManager.CurrentViewport != null)
			{
				raycastCamera = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera;
				_viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = false;
			}
			
			// Temporary screen-sized target, released right after encoding.
			RenderTexture myTempRenderTextue = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24, FilterMode.Trilinear);


			// The active model is flagged as a submodel before rendering and the flag is never
			// reset.
			targetFile.ActiveModel.IsSubModel = true;
			CameraControlInfo cameraControlInfo = null;
			if (_viewportsManager.CurrentViewport != null)
			{
				// The orbit state of the current viewport is copied, so the thumbnail shows the
				// same view as the screen; it stays null when there is no viewport.
				cameraControlInfo = new CameraControlInfo();
				_viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraControlInfo);
			}
			

			var textureBytes = RenderTextureWorld.Current.RenderToTextureAndEncodeToPng(targetFile.ActiveModel, myTempRenderTextue, false, cameraControlInfo, raycastCamera);
			targetFile.ThumbnailBytes = textureBytes;
			myTempRenderTextue.Release();
			
			if (_viewportsManager.CurrentViewport != null)
			{
				_viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = true;
			}
		}

		// For "m.io" the backup is "m.io.backup", which ConvertBackupFileToRecoveredVersion turns
		// back into the original path.
		string backupFilePath = path + ".backup";
		
		// Create a zip file that holds the ldraw file and preview picture example
		try
		{
			// A stale backup is removed first because File.Move fails when the destination exists;
			// the current file then becomes the backup, so its content survives a failed write.
			if (File.Exists(backupFilePath))
			{
				File.Delete(backupFilePath);
			}

			if (File.Exists(path))
			{ 
				File.Move(path, backupFilePath);
			}

			// Entries added as write delegates run only during Save, so writer errors surface here
			// inside the try block.
			using var output = GetZipFileForLDrawFile(targetFile);
			output.Save(path);
		
			// The recent list gets the file only after the archive has been written.
			_preferences.RecentlyOpenedModels.AddModel(targetFile.FilePath, true);
			// The flag goes to true and then to false, so whatever the setter does on each change
			// runs, and the file ends up marked as saved.
			targetFile.IsModified = true;
			targetFile.IsModified = false;
			

			// The backup is dropped only once every step above has succeeded.
			if (File.Exists(backupFilePath))
			{
				File.Delete(backupFilePath);
			}
		}
		catch (System.UnauthorizedAccessException ex)
		{
			// Access denial only logs and informs the user; the ".backup" file is left in place.
			HandleUnauthorizedException(ex);
		}
		catch (System.Exception ex)
		{
			// Any other failure is logged wrapped in UnhandledSaveException, and the backup is
			// renamed back to the original path.
			Debug.LogException(new UnhandledSaveException(ex));
			HandleUnknownSaveError(backupFilePath);
		}
	}
	
	/// <summary>
	/// Logs the exception and shows the permission message in a modal dialog.
	/// </summary>
	private void HandleUnauthorizedException(System.UnauthorizedAccessException ex)
	{
		Debug.LogError(ex);
		OkayWindow.Instantiate("Fail to save this model. \nYou need administrator permission to save model to this folder.", "Save");
	}

	private void HandleUnknownSaveException(System.Exception ex)
	{
		Debug.LogException(ex);
		OkayWindow.Instantiate("Fail to save this model due to unknown error. \nPlease report a bug if the problem persists.", "Save");
	}

	/// <summary>
	/// Runs before BuildingPaletteColor changes; throwing here rejects a null colour and keeps the
	/// previous value.
	/// </summary>
	private void HandleBuildingPaletteColorChanging(StudioColor oldValue, ref StudioColor newValue)
	{
		if (newValue == null)
		{
			throw new ObservableValueException("Building palette color cannot be null.");
		}
	}

	/// <summary>
	/// Persists only the LDraw colour code in preferences; Initialize turns it back into a colour
	/// through the colour library.
	/// </summary>
	private void HandleBuildingPaletteColorChanged(StudioColor oldValue, StudioColor newValue)
	{
		_preferences.BelleMexConfig.PaletteColorCode = newValue.LDrawColorCode;
		_signalBus.Fire(new Studio.Application.Signals.BuildingPaletteColorChangedSignal(newValue));
	}

	/// <summary>
	/// Wraps the real save error as its inner exception, so the log shows a fixed message with the
	/// original stack attached.
	/// </summary>
	private class UnhandledSaveException : System.Exception
	{
		private const string k_Message = "Unhandled save exception occurred.";
		
		public UnhandledSaveException(System.Exception exception) : base(k_Message, exception) 
		{
		}
	}

	/// <summary>
	/// Restores the previous file from the backup when one exists, then tells the user that the
	/// save failed.
	/// </summary>
	private void HandleUnknownSaveError(string backupFilePath)
	{
		if (File.Exists(backupFilePath))
		{
			ConvertBackupFileToRecoveredVersion(backupFilePath);
		}
		
		OkayWindow.Instantiate("An unexpected error occurred while saving.", "Save");
	}
	
	private static void ConvertBackupFileToRecoveredVersion(string backupFilePath)
	{
		// Every ".backup" in the string is removed, so "m.io.backup" becomes "m.io", the path
		// being saved.
		var recoveredPath = backupFilePath.Replace(".backup", "");
		File.Move(backupFilePath, recoveredPath);
	}

	/// <summary>
	/// Serialises version information and a part count into the text stored as the archive's
	/// ".info" entry.
	/// </summary>
	public string GenerateFileInfoString(LDrawFile ldrawFile)
	{
		// For the loaded file the count is the first submodel's live TotalBricks, or 0 if that
		// entry is null; any other file reuses the PartCount already stored in its own file info.
		StudioFileInfo fileInfo = new StudioFileInfo
		{
			Version = _studioVersionInfoService.ClientVersionInfo,
			PartsDBVersion = _studioVersionInfoService.PartsDBVersion,
			PartCount = _loadedFileService.LoadedFile == ldrawFile ? ldrawFile.SubModels[0]?.TotalBricks ?? 0 : ldrawFile.StudioFileInfo.PartCount
		};

		return _studioFileInfoService.WriteFileInfoToString(fileInfo);
	}

	/// <summary>
	/// Produces the same archive as a disk save, with a freshly rendered thumbnail, in a
	/// MemoryStream rewound to position 0. Unlike the disk save it renders for any file and does
	/// not prune unreferenced submodels. The caller owns and must dispose the stream.
	/// </summary>
	public System.IO.Stream SaveModelInMemory(LDrawFile file)
	{
		try
		{
			// This needs to be rendered, can't be done from game thread beside coroutine.
			MemoryStream ms = new MemoryStream();
			
			// Thumbnail steps match the disk save: overlay off, render from the viewport camera
			// state, release the target, overlay on again.
			Camera raycastCamera = null;
			if (_viewportsManager.CurrentViewport != null)
			{
				raycastCamera = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera;
				_viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = false;
			}
			
			RenderTexture myTempRenderTextue = RenderTextureGenerator.generateRenderTexture(Screen.width, Screen.height, 8, 24, FilterMode.Trilinear);
			
			CameraControlInfo cameraControlInfo = null;
			if (_viewportsManager.CurrentViewport != null)
			{
				cameraControlInfo = new CameraControlInfo();
				_viewportsManager.CurrentViewport.ViewportCameraRig.OrbitControl.exportTo(cameraControlInfo);
			}
			
			var textureBytes = RenderTextureWorld.Current.RenderToTextureAndEncodeToPng(file.ActiveModel, myTempRenderTextue, false, cameraControlInfo, raycastCamera);
			file.ThumbnailBytes = textureBytes;
			myTempRenderTextue.Release();
			
			if (_viewportsManager.CurrentViewport != null)
			{
				_viewportsManager.CurrentViewport.ViewportCameraRig.BoundingBoxDrawer.enabled = true;
			}

			using var output = GetZipFileForLDrawFile(file);
			output.Save(ms);
			// Rewound so the caller can read the archive from its start without seeking.
			ms.Position = 0;

			return ms;
		}
		catch (System.Exception ex)
		{
			// Any failure, from rendering, zipping or writing, reaches the caller as an
			// ApplicationException with the original error as inner exception.
			throw new System.ApplicationException(LDrawFileToStreamErrorMessage, ex);
		}
	}

	private const string LDrawFileToStreamErrorMessage = "Failed to convert LDrawFile into a stream";

	/// <summary>
	/// Builds the full archive for a file: several model text variants, optional instruction data
	/// and images, reference images, custom part definitions with their physics data, the
	/// thumbnail, a list of null-model parts and the info entry. Text entries are added as
	/// delegates, so the model writers run only when the caller saves the zip.
	/// </summary>
	private Ionic.Zip.ZipFile GetZipFileForLDrawFile(LDrawFile targetFile)
	{
		var zip = new Ionic.Zip.ZipFile();
		// Plain model text, written without the extra part data.
		zip.AddEntry("model.ldr", (string s, Stream stream) =>
		{
			using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
			{
				_mpdFileWriter.Write(targetFile, writer, new Services.LDraw.Writer.LDrawFileWriteOptions
				{
					IncludeStudioPartData = false,
					WriteWithPriviNexIds = false
				});
			}
		});
		// Uses the first converter reporting LXFML V7; First throws if the injected list contains
		// none.
		zip.AddEntry("model.lxfml", (string s, Stream stream) =>
		{
			var converter = _ldrawConverters.First(c => c.LXFMLVersion == LXFMLVersion.V7);
			var document = converter.ConvertLDrawToLXFML(targetFile, targetFile.ActiveModel.ModelName);
			document.Save(stream);
		});
		// Same writer as model.ldr, but with IncludeStudioPartData on.
		zip.AddEntry("modelv2.ldr", (string _, Stream stream) =>
		{
			using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
			{
				_mpdFileWriter.Write(targetFile, writer, new Services.LDraw.Writer.LDrawFileWriteOptions
				{
					IncludeStudioPartData = true,
					WriteWithPriviNexIds = false
				});
			}
		});
		// The embedded copy and its name map are built now, while the archive is assembled, even
		// though the text itself is written later during Save.
		var embeddedFile = _embeddingService.CreateLDrawFileWithEmbeddedParts(targetFile, out var nameMapping);
		// Writes the embedded copy with WriteWithPriviNexIds on, renaming files through the map
		// from the embedding step.
		zip.AddEntry("model2.ldr", (string _, Stream stream) =>
		{
			using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
			{
				_mpdFileWriter.Write(embeddedFile, writer, new Services.LDraw.Writer.LDrawFileWriteOptions
				{
					IncludeStudioPartData = false,
					WriteWithPriviNexIds = true,
					FileNameConversionMap = nameMapping
				});
			}
		});

		// Instruction data is refreshed before writing. For a file other than the loaded one the
		// step item data is first rebuilt for that file and afterwards rebuilt with no argument.
		if (targetFile.TryGetInsData(out var insData))
		{
			if (targetFile != LoadedFile)
			{
				_stepItemDataService.RebuildOnModelOpen(targetFile);
			}
			insData.UpdateFromLDrawStep(targetFile);
			if (targetFile != LoadedFile)
			{
				_stepItemDataService.RebuildOnModelOpen();
			}
			insData.ReBuildImageResources();
			
			//Add images to the zip file
			foreach (var kv in insData.ImageResourceCollection.ImageIdToDataDic)
			{
				// A failing image entry, for example a duplicate name, is skipped after logging
				// its key and data, so one bad image does not stop the save.
				try
				{
					if (kv.Value != null)
					{
						zip.AddEntry(kv.Key, kv.Value);
					}
				}
				catch
				{
					Debug.Log(kv.Key);
					Debug.Log(kv.Value);
				}
			}

			// The instruction file is written after the images have been rebuilt and added.
			zip.AddEntry("model.ins", insData.write());
		}
		
		//Add reference images to the zip file.
		if (targetFile.ReferenceImages.Count > 0 )
		{
			// Image files are stored once per name, while the JSON keeps one record per reference
			// image. Two references to "a.png" give one zip entry and two JSON records.
			var referenceImagesJsonArray = new JArray();
			var mentionedImages = new HashSet<string>();
			foreach(var refImage in targetFile.ReferenceImages)
			{
				if (mentionedImages.Add(refImage.ImageName))
				{
					zip.AddEntry("ReferenceImages/" + refImage.ImageName, refImage.TextureData);
				}
				var jToken = JToken.FromObject(refImage);
				referenceImagesJsonArray.Add(jToken);
			}
			zip.AddEntry("referenceImages.json", referenceImagesJsonArray.ToString());
		}

		// Find out which custom parts have been used and save them too
		List<LDrawPart> flattenAllParts = new List<LDrawPart>();
		// Lists every part reachable from the first submodel; this list feeds both the custom-part
		// search and the null-model report.
		_partOutService.FlattenModel(targetFile.SubModels[0], flattenAllParts);

		// Find any submodels with custom parts inside
		Queue<LDrawModel> localModels = new Queue<LDrawModel>();
		// Start set: models that are not saved as submodels and have no mapping entry in the part
		// database, each queued once.
		foreach (LDrawPart part in flattenAllParts)
		{
			if (part.Model.IsSavedAsSubModel == false
				&& _partInfoService.GetMappingInfoFromLDraw(part.PartName) == null
				&& localModels.Contains(part.Model) == false)
			{
				localModels.Enqueue(part.Model);
			}
		}

		if (localModels.Count != 0)
		{
			// We found some local files, we need to add their parts as well
			HashSet<LDrawModel> handledModels = new HashSet<LDrawModel>();
			while(localModels.Count != 0)
			{
				LDrawModel localModel = localModels.Dequeue();

				// When the model library has loaded a model of the same file name, that library
				// instance is packed instead of the part's own copy.
				if (_modelLibrary.IsModelLoaded(localModel.FileName, false, true))
				{
					localModel = _modelLibrary.GetModelForFileName(localModel.FileName);
				}

				if (handledModels.Contains(localModel) == false)
				{
					handledModels.Add(localModel);
				}

				// Unlike the start set, this pass applies no mapping-info test, so every
				// non-submodel part reached inside a custom model is queued and packed as well.
				foreach (LDrawStep step in localModel.Steps)
				{
					foreach (var subPrimitive in step.SubPrimitives)
					{
						if (subPrimitive is LDrawPart)
						{
							LDrawPart subPart = subPrimitive as LDrawPart;
							if (subPart.Model.IsSavedAsSubModel == false
								&& localModels.Contains(subPart.Model) == false
							    && handledModels.Contains(subPart.Model) == false)
							{
								localModels.Enqueue(subPart.Model);
							}
						}
					}
				}
			}

			// Each model goes into a folder chosen by where its path type says it came from;
			// unknown types share the folder used for local files.
			foreach (LDrawModel usedModel in handledModels)
			{
				string filePath;

				switch (usedModel.ModelType)
				{
					case LDrawPathType.localFile:
						filePath = "CustomParts/" + usedModel.FileName;
						break;

					case LDrawPathType.customPartsPath:
						filePath = "CustomParts/p/" + usedModel.FileName;
						break;

					case LDrawPathType.customSubModelPath:
						filePath = "CustomParts/s/" + usedModel.FileName;
						break;

					default:
						filePath = "CustomParts/" + usedModel.FileName;
						break;
				}

				// When two handled models map to the same entry name, the first wins, and the
				// later one's connectivity and collider entries are skipped too.
				if (zip.ContainsEntry(filePath))
				{
					continue;
				}

				// Captured by the write delegate, which builds a one-model file and writes it with
				// default options when the zip is saved.
				var model = usedModel;
				zip.AddEntry(filePath, (string _, Stream stream) =>
				{
					using StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
					var ldrawFile = new LDrawFile { SubModels = { model } };
					_mpdFileWriter.Write(ldrawFile, writer);
				});

				//Save Connectivity 
				MemoryStream connectivityStream = null;
				BinaryWriter connectivityWriter = null;
				List<Studio.Connectivity.IConnectivity> connectivityList = model.ConnectivityList;
				// Connectivity is stored in binary form, for example "3001x.dat" becomes
				// "CustomParts/connectivity/3001x.conn"; a name without ".dat" keeps its own name.
				if(connectivityList != null)
				{
					ConnectivityFile connFile = new ConnectivityFile();
					connFile.ConnectivityList = connectivityList;
					connectivityStream = new MemoryStream();
					connectivityWriter = new BinaryWriter(connectivityStream);
					// The writer is taken from the physics writer map by file type; the binary
					// writer is flushed before ToArray, so the entry holds every written byte.
					_physicsWriterMap.TryGetWriter(typeof(ConnectivityFile), out IPhysicsWriter writer);
					writer.WriteToBinary(connFile, connectivityWriter);
					connectivityWriter.Flush();
					zip.AddEntry("CustomParts/connectivity/" + model.FileName.Replace(".dat", ".conn"), connectivityStream.ToArray());

					connectivityWriter.Close();
					connectivityStream.Close();
				}

				// Colliders are written as text and stored as UTF-8 bytes under the same naming
				// rule with a ".col" extension.
				List<Studio.Connectivity.ICollider> colliderList = model.ColliderList;
				if (colliderList != null)
				{
					ColliderFile colliderFile = new ColliderFile();
					colliderFile.ColliderList = colliderList;
					StringBuilder sb = new StringBuilder();
					_physicsWriterMap.TryGetWriter(typeof(ColliderFile), out IPhysicsWriter writer);
					writer.WriteToString(colliderFile, sb);
					zip.AddEntry("CustomParts/collider/" + model.FileName.Replace(".dat", ".col"), Encoding.UTF8.GetBytes(sb.ToString()));
				}
			}
		}

		// Without thumbnail bytes the archive has no thumbnail entry.
		if (targetFile.ThumbnailBytes != null)
		{
			zip.AddEntry("thumbnail.png", targetFile.ThumbnailBytes);
		}

		
		// A list of unique (model name) - multiple part entry for the same model could exists (ex: 54200.dat x 20)
		var nullParts = new Dictionary<string, int>();

		// Find potential error models and log its name and error code to be double checked before exporting to Privinex Store. (loaded from an old version ?)
		foreach (var part in flattenAllParts)
		{
			// Only parts whose model is a null model are reported; twenty copies of one such part
			// give a single entry.
			if (part.Model.isNullModel == false)
				continue;

			// Each name gets error code -1.
			if (nullParts.ContainsKey(part.PartName) == false)
			{
				nullParts.Add(part.PartName, -1);
			}
		}

		// Add additional info for next open, such as errored part.
		var errorDataList = new List<ErrorDataDT>();
		// Turns each reported name into a record holding the part number and the error code.
		foreach (var pn in nullParts.Keys)
		{
			var item = new ErrorDataDT();
			item.blItemNo = pn;
			item.errorCode = nullParts[pn];
			errorDataList.Add(item);
		}
			
		// The error list is always written, as an empty JSON array when no part is missing.
		zip.AddEntry("errorPartList.err", JsonConvert.SerializeObject(errorDataList));
		// Written last, so its part count reflects the file as it stands after the steps above.
		zip.AddEntry(".info", GenerateFileInfoString(targetFile));
		
		return zip;
	}

	/// <summary>
	/// Exports the loaded file to a Collada file. A missing file is only logged, and the target
	/// path gets a default name and the ".dae" extension as needed before the export service runs.
	/// </summary>
	public async UniTask ExportModelToLocalFileSystemAsCollada(Script.UI_Script.Exporter.ColladaExportConfig config)
	{
		if (LoadedFile == null)
		{
			Debug.LogException(new System.Exception("File was not loaded when trying to Export to Collada file."));
			return;
		}
		
		// Unreferenced submodels are pruned from the loaded file before export, the same as on
		// save.
		if (LoadedFile.SubModels.Count > 0)
		{
			Script.LDrawFiles.LDrawFileUtility.RemoveUnreferencedSubmodels(LoadedFile);
		}

		// Only a null path gets the default name; an empty string skips this and becomes ".dae"
		// below.
		if (config.filePath == null)
		{
			config.filePath = _studioPathInfoManager.DefaultUserHomeDirectory + @"Untitled" + ".dae";
		}

		// The check ignores case: "Model.DAE" is kept, while "model" becomes "model.dae".
		if (!config.filePath.ToLower().EndsWith(".dae"))
		{
			config.filePath += ".dae";
		}

		// The camera comes from the current viewport, which therefore must exist at this point.
		var cameraInformation = new CameraInformation(_viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera);
		await _colladaExportService.ExportColladaAsync(config.filePath, LoadedFile, cameraInformation, config.CW, config.rightHanded, config.includeStudLogo);
	}

	public async UniTask ExportModelAsColladaForEyesightAsync(string daeFilePath, LDrawFile ldrawFile, TELBEVEXRendererConfig telbevexConfig, CameraInformation cameraInformation, bool reportProgress = true)
	{
		// Without a renderer config the shared config from preferences is used, after the current
		// render preferences have been flushed into it; this writes to that shared object.
		if (telbevexConfig == null)
		{
			telbevexConfig = _preferences.TELBEVEXRendererConfig;
			_preferences.RenderPref.FlushToTELBEVEXConfig(telbevexConfig);
		}
		await _colladaExportService.ExportColladaForRenderAsync(
			daeFilePath, 
			ldrawFile, 
			cameraInformation, 
			telbevexConfig,
			reportProgress);
	}

	// Export Whole Pov Model
	public System.Collections.IEnumerator ExportPovModel(PovConfig povConf)
	{
		// Exports the loaded file immediately, with a new exporter built from the given config.
		var povExporter = _povExporterFactory.Create(povConf);
		yield return ExportPovModel(povExporter, _loadedFileService.LoadedFile, true);
	}

	/// <summary>
	/// Registers the exporter for status polling, makes sure the POV path ends in ".pov", and then
	/// drives the exporter's own coroutine. A null file registers nothing and ends at once.
	/// </summary>
	public System.Collections.IEnumerator ExportPovModel(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate)
	{
		// Marks the job as a scene export, which CheckPovExport later uses to decide whether to
		// report analytics.
		povExporter.povStat.isPov = true;
		var povConf = povExporter.conf;
		if (ldrawFile != null)
		{
			var ext = ".pov";
			if (ldrawFile.SubModels.Count > 0)
			{
				Script.LDrawFiles.LDrawFileUtility.RemoveUnreferencedSubmodels(ldrawFile);
			}

			// Only immediate exports become CurrentExport; queued jobs leave it pointing at the
			// last immediate one.
			if (isImmediate)
			{
				CurrentExport = povExporter;
			}
			// Registered before any export work runs, so HasPovExportJob is true as soon as the
			// first value is yielded.
			_povExporters.Add(povExporter);
			_povExportTargetFiles.Add(povExporter, povConf.filePath);
			PovExporter.log(PovExporter.LogType.Test, "new pov exporter added = " + _povExporters.Count.ToString());
			// Appends ".pov" unless it is already there, ignoring case: "scene" becomes
			// "scene.pov".
			if (!povConf.povPath.EndsWith(ext, System.StringComparison.OrdinalIgnoreCase))
			{
				povConf.povPath += ext;
			}

			// The inner enumerator is advanced by hand and each value it yields is passed straight
			// up to the caller's coroutine runner.
			var subCoroutine = povExporter.doPovExport(ldrawFile);
			while (subCoroutine.MoveNext())
			{
				yield return subCoroutine.Current;
			}
		}
	}

	/// <summary>
	/// Renders the loaded file to an image. In immediate mode the scene is exported to a temporary
	/// ".pov" file and then rendered, in that order; otherwise the exporter is handed to the render
	/// queue and nothing is exported yet.
	/// </summary>
	public System.Collections.IEnumerator RenderModelByPov(PovConfig povConf, bool isImmediate)
	{
		// A leftover file at the temporary path is deleted so the new export starts from an empty
		// file.
		var tempPovFile = StudioPathInfoManager.GetTempFilePath(TempRenderDataPath, ".pov");
		if (File.Exists(tempPovFile))
		{
			File.Delete(tempPovFile);
		}

		povConf.povPath = tempPovFile;
		var povExporter = _povExporterFactory.Create(povConf);
		if (isImmediate)
		{
			var loadedFile = _loadedFileService.LoadedFile;
			yield return ExportPovModel(povExporter, loadedFile, isImmediate);
			yield return ExportImage(povExporter, loadedFile, isImmediate);
		}
		else
		{
			// Queued work keeps the exporter together with its config, including the temporary
			// povPath set above.
			var qitem = new RenderQueueItem(povExporter);
			_renderManager.AddQueueItem(qitem);
		} 
	}

	/// <summary>
	/// Registers an image export and drives its coroutine. The output path gets the configured
	/// image format appended when it does not already end with it, and a null file registers
	/// nothing.
	/// </summary>
	public System.Collections.IEnumerator ExportImage(PovExporter povExporter, LDrawFile ldrawFile, bool isImmediate)
	{
		// Image jobs are the ones CheckPovExport reports to analytics when they finish.
		povExporter.povStat.isPov = false;
		var povConf = povExporter.conf;
		if (ldrawFile != null)
		{
			var ext = povConf.ImageFormat;
			if (ldrawFile.SubModels.Count > 0)
			{
				Script.LDrawFiles.LDrawFileUtility.RemoveUnreferencedSubmodels(ldrawFile);
			}

			if (isImmediate)
			{
				CurrentExport = povExporter;
			}

			_povExporters.Add(povExporter);
			_povExportTargetFiles.Add(povExporter, povConf.filePath);
			PovExporter.log(PovExporter.LogType.Test, "new pov exporter added = " + _povExporters.Count.ToString());
			if (!povConf.filePath.EndsWith(ext, System.StringComparison.OrdinalIgnoreCase))
			{
				povConf.filePath += ext;
			}

			// The exporter's image coroutine is driven the same way as the scene export: every
			// yielded value is passed through.
			var subCoroutine = povExporter.doImageExport(ldrawFile);
			while (subCoroutine.MoveNext())
			{
				yield return subCoroutine.Current;
			}
		}
	}

	/// <summary>
	/// Gives one part its own copy of its model, added to the file as a new submodel. Other parts
	/// that shared the old model keep using it.
	/// </summary>
	public LDrawModel unlinkFromSubModel(LDrawFile targetFile, LDrawPart part)
	{
		LDrawModel subModel = _ldrawCopier.CopyLDrawModel(part.Model, targetFile);
		linkAPartToSubModel(part, subModel);
		targetFile.AddSubModel(subModel);
		
		subModel.notifyModified();
		
		return subModel;
	}

	/// <summary>
	/// Relinks every listed part whose model differs from mainModel to mainModel, keeping each part
	/// where it appears in the world. For each one it looks for a transform that maps its model's
	/// parts onto mainModel's parts, and falls back to a single-part match when none is verified.
	/// Unlike linkSubModels it never refuses to link.
	/// </summary>
	public void forceLinkSubModels(LDrawFile targetFile, LDrawModel mainModel, List<LDrawPart> partList)
	{
		Dictionary<LDrawPart, Matrix4x4> matrixList = new Dictionary<LDrawPart, Matrix4x4>();
		Dictionary<string, List<LDrawPart>> subPartsHashMap = new Dictionary<string, List<LDrawPart>>();
		Dictionary<string, List<LDrawPart>> mainPartsHashMap = new Dictionary<string, List<LDrawPart>>();
		List<LDrawPart> sortedParts = new List<LDrawPart>();
		List<LDrawPart> sortedMainParts = new List<LDrawPart>();
		List<LDrawPart> hashMapLDrawPartList;
		// Groups mainModel's parts by generateKey; pivot candidates are looked up by key in these
		// groups.
		foreach(LDrawPart mainPart in mainModel.SubLDrawPartsList)
		{
			string key = mainPart.generateKey();
			if (!mainPartsHashMap.TryGetValue(key, out hashMapLDrawPartList))
			{
				hashMapLDrawPartList = new List<LDrawPart>();
				mainPartsHashMap.Add(key, hashMapLDrawPartList);
			}
			hashMapLDrawPartList.Add(mainPart);
		}
		// The comparison order sorts by x, then y, then z, each with a 0.01 tolerance, then by
		// part name; two models with the same parts in the same places give lists that line up
		// index by index.
		sortedMainParts.AddRange(mainModel.SubLDrawPartsList);
		sortedMainParts.Sort((LDrawPart x, LDrawPart y) => 
		{
			int ret;
			ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
			if (ret != 0)
				return ret;
			ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
			if (ret != 0)
				return ret;
			ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
			if (ret != 0)
				return ret;
			return x.PartName.CompareTo(y.PartName);
		});

		foreach (LDrawPart part in partList)
		{
			// Parts already using mainModel need no transform and are not relinked.
			if(part.Model != mainModel)
			{
				subPartsHashMap.Clear();
				foreach (LDrawPart subPart in part.Model.SubLDrawPartsList)
				{
					string key = subPart.generateKey();
					if (!subPartsHashMap.TryGetValue(key, out hashMapLDrawPartList))
					{
						hashMapLDrawPartList = new List<LDrawPart>();
						subPartsHashMap.Add(key, hashMapLDrawPartList);
					}
					hashMapLDrawPartList.Add(subPart);
				}
				string key1 = null;
				string key2 = null;
				// key1 ends as a key with the fewest parts; with >= the last of equal-size groups
				// wins. key2 keeps the key1 candidate that was replaced before it, or null.
				int minCount = int.MaxValue;

				//find to the smallest part list to iterate
				foreach (KeyValuePair<string, List<LDrawPart>> subHashMap in subPartsHashMap)
				{
					if (minCount >= subHashMap.Value.Count)
					{
						key2 = key1;
						minCount = subHashMap.Value.Count;
						key1 = subHashMap.Key;
					}
				}
				// The first main part of the rarest key anchors the fit, and pivotPart should be a
				// second anchor more than 1 unit away.
				LDrawPart pivotMainPart = mainPartsHashMap[key1][0];
				LDrawPart pivotPart = null;

				//find to the smallest part list to iterate
				hashMapLDrawPartList = mainPartsHashMap[key1];
				for (int i = 1; i < hashMapLDrawPartList.Count; ++i)
				{
					float distance = (hashMapLDrawPartList[i].Position - pivotMainPart.Position).magnitude;
					if (distance > 1)
					{
						pivotPart = hashMapLDrawPartList[i];
						key2 = key1;
						break;
					}
				}
				// Otherwise the second anchor is searched in key2's group of the main model, if
				// there is a key2.
				if (pivotPart == null)
				{
					if (key2 != null)
					{
						hashMapLDrawPartList = mainPartsHashMap[key2];
						for (int i = 0; i < hashMapLDrawPartList.Count; ++i)
						{
							float distance = (hashMapLDrawPartList[i].Position - pivotMainPart.Position).magnitude;
							if (distance > 1)
							{
								pivotPart = hashMapLDrawPartList[i];
								break;
							}
						}
					}
				}
				// When no second anchor exists the pair search is skipped and the simple
				// single-part match below is used.
				bool identical = true;
				Matrix4x4 transform = Matrix4x4.identity;

				//find the correct point
				if (pivotPart != null)
				{
					//check if the current part position
					foreach (LDrawPart subPart1 in subPartsHashMap[key1])
					{
						// Tries pairs of sub parts, one from each group, that are distinct and
						// more than 1 unit apart; the pair plays the role of the two anchors in
						// the main model.
						foreach (LDrawPart subPart2 in subPartsHashMap[key2])
						{
							if(subPart1 == subPart2)
							{
								continue;
							}
							if((subPart2.Position - subPart1.Position).magnitude <= 1)
							{
								continue;
							}

							sortedParts.Clear();

							identical = true;
							// First guess: the transform that puts subPart1 exactly onto
							// pivotMainPart.
							transform = pivotMainPart.TransformMatrix * subPart1.TransformMatrix.inverse;

							//Try Fix the transform matrix so that the part position match
							Vector3 mainVector = pivotMainPart.Position - pivotPart.Position;
							// Compares the anchor-to-anchor direction with the transformed pair
							// direction in the horizontal plane only, so the correction below is a
							// turn about the vertical axis.
							mainVector.y = 0;
							Vector3 rotatedVector = transform.MultiplyVector(subPart1.Position - subPart2.Position);
							rotatedVector.y = 0;
							// Prepends the horizontal turn that takes the pair's direction onto
							// the anchors' direction, keeping the translation column for now.
							transform = Matrix4x4.TRS(transform.GetColumn(3), Quaternion.FromToRotation(rotatedVector, mainVector) * transform.rotation, Vector3.one);

							// Shifts the translation so that subPart1, after the corrected
							// rotation, lands again on pivotMainPart.
							transform = Matrix4x4.TRS((Vector3)transform.GetColumn(3) + (pivotMainPart.Position - transform.MultiplyPoint3x4(subPart1.Position)), transform.rotation, Vector3.one);

							foreach (LDrawPart subPart3 in part.Model.SubLDrawPartsList)
							{
								// The copies are only used for the comparison and are never added
								// to the file.
								LDrawPart newSubPart = _ldrawCopier.CopyLDrawPart(subPart3, targetFile);
								newSubPart.TransformMatrix = transform * newSubPart.TransformMatrix;
								sortedParts.Add(newSubPart);
							}
							sortedParts.Sort((LDrawPart x, LDrawPart y) =>
							{
								int ret;
								ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
								if (ret != 0)
									return ret;
								ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
								if (ret != 0)
									return ret;
								ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
								if (ret != 0)
									return ret;
								return x.PartName.CompareTo(y.PartName);
							});

							// The candidate holds when every transformed part, taken in sorted
							// order, lies within 1 unit of the main part at the same index; part
							// keys are not compared here.
							for (int i = 0; i < sortedParts.Count; ++i)
							{
								string key4 = sortedParts[i].generateKey();
								string key3 = sortedMainParts[i].generateKey();
								if ((sortedParts[i].Position - sortedMainParts[i].Position).magnitude > 1)
								{
									UnityEngine.Debug.Log("Position is different: " + sortedParts[i].Position.ToString() + ", " + sortedMainParts[i].Position.ToString());
									identical = false;
									break;
								}
							}
							// The first verified pair fixes the transform for this part and ends
							// both loops.
							if (identical)
							{
								matrixList.Add(part, transform);
								break;
							}
						}
						if (identical)
						{
							break;
						}
					}
				}
				// Fallback with no verification: the transform that puts the first part of the
				// rarest group onto the main anchor.
				if(!matrixList.ContainsKey(part))
				{
					//simple matching
					transform = pivotMainPart.TransformMatrix * subPartsHashMap[key1][0].TransformMatrix.inverse;
					matrixList.Add(part, transform);
				}
			}
		}

		// With T mapping this part's model onto mainModel, a local point p now becomes T⁻¹·p, so
		// multiplying the part's matrix by T⁻¹ on the right keeps every brick where it was. If T
		// moves by +20 in x, the part's frame shifts by −20 along its own x.
		foreach(KeyValuePair<LDrawPart, Matrix4x4> data in matrixList)
		{
			linkAPartToSubModel(data.Key, mainModel);
			//treat each part as if the main model it the submodel
			data.Key.TransformMatrix = data.Key.TransformMatrix * data.Value.inverse;
		}
		// Marked dirty even when no part needed relinking.
		_loadedFileServiceSetter.SetLoadedFileDirty(true);
	}

	/// <summary>
	/// Side to align to in alignBricks: Left, Top and Far use the smallest x, y and z bound, while
	/// Right, Bottom and Near use the largest.
	/// </summary>
	public enum AlignDirectionT
	{
		Left,
		Right,
		Top,
		Bottom,
		Near,
		Far
	}

	/// <summary>
	/// Links parts to one shared model when all their models have matching contents. Returns −1 for
	/// fewer than two parts, −2 when all already share one model, −3 when the part sets differ, 0
	/// when no placement matches, and 1 after linking. Linking is all or nothing: on 0 or −3
	/// nothing is changed.
	/// </summary>
	public int linkSubModels(LDrawFile targetFile, List<LDrawPart> partList)
	{
		//First we try to find the pair with the highest number of sub part models
		//find if all models are different

		//-1 parts count less than 2
		if (partList.Count < 2)
		{
			// Fewer than two parts leaves nothing to link.
			return -1;
		}

		//-2 submodels are the same
		LDrawPart pivotPart = partList[0];
		// The loop does not stop at the first differing model, because it also picks the pivot.
		bool allTheSame = true;
		for (int i = 1; i < partList.Count; ++i)
		{
			if (pivotPart.Model != partList[i].Model)
			{
				allTheSame = false;
			}
			// The pivot is the part whose model has the most subscribed parts; the first such part
			// wins on ties, because the test is a strict less-than.
			if (pivotPart.Model.SubscribedPartsSetForSubModel.Count < partList[i].Model.SubscribedPartsSetForSubModel.Count)
			{
				pivotPart = partList[i];
			}
		}

		// Every part already shares one model, so there is nothing to link.
		if (allTheSame)
		{
			return -2;
		}

		// Transforms found for the parts to relink; they are applied only after every part has
		// matched.
		Dictionary<LDrawPart, Matrix4x4> matrixList = new Dictionary<LDrawPart, Matrix4x4>();
		Dictionary<string, List<LDrawPart>> subPartsHashMap = new Dictionary<string, List<LDrawPart>>();
		Dictionary<string, List<LDrawPart>> pivotPartsHashMap = new Dictionary<string, List<LDrawPart>>();
		List<LDrawPart> sortedParts = new List<LDrawPart>();
		List<LDrawPart> sortedPivotParts = new List<LDrawPart>();
		List<LDrawPart> hashMapLDrawPartList;

		//Store the pivot parts

		foreach (LDrawPart pivotSubPart in pivotPart.Model.SubLDrawPartsList)
		{
			// Groups the pivot model's parts by key, to compare key counts and group sizes with
			// each candidate model.
			string key = pivotSubPart.generateKey();
			if (!pivotPartsHashMap.TryGetValue(key, out hashMapLDrawPartList))
			{
				hashMapLDrawPartList = new List<LDrawPart>();
				pivotPartsHashMap.Add(key, hashMapLDrawPartList);
			}
			hashMapLDrawPartList.Add(pivotSubPart);
		}
		// Sorted with the same position and name order as the candidates below, so matching parts
		// line up by index.
		sortedPivotParts.AddRange(pivotPart.Model.SubLDrawPartsList);
		sortedPivotParts.Sort((LDrawPart x, LDrawPart y) => 
		{
			int ret;
			ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
			if (ret != 0)
				return ret;
			ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
			if (ret != 0)
				return ret;
			ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
			if (ret != 0)
				return ret;
			return x.PartName.CompareTo(y.PartName);
		});
		bool allPartsIdentical = true;
		foreach (LDrawPart part in partList)
		{
			// Parts already on the pivot model are skipped and stay unchanged.
			if (part.Model != pivotPart.Model)
			{
				subPartsHashMap.Clear();
				foreach (LDrawPart subPart in part.Model.SubLDrawPartsList)
				{
					string key = subPart.generateKey();
					if (!subPartsHashMap.TryGetValue(key, out hashMapLDrawPartList))
					{
						hashMapLDrawPartList = new List<LDrawPart>();
						subPartsHashMap.Add(key, hashMapLDrawPartList);
					}
					hashMapLDrawPartList.Add(subPart);
				}

				//-3 parts are different
				if(subPartsHashMap.Count != pivotPartsHashMap.Count)
				{
					// A different number of distinct keys already proves the contents differ.
					return -3;
				}
				string smallestKey = null;
				int smallestCount = int.MaxValue;

				//find to the smallest part list to iterate
				foreach (KeyValuePair<string, List<LDrawPart>> subHashMap in subPartsHashMap)
				{
					// Every key must also exist in the pivot model with the same number of parts,
					// otherwise −3.
					if(!pivotPartsHashMap.TryGetValue(subHashMap.Key, out hashMapLDrawPartList))
					{
						//-3 parts are different
						return -3;
					}
					if(subHashMap.Value.Count != hashMapLDrawPartList.Count)
					{
						//-3 parts are different
						return -3;
					}
					// The smallest group gives the fewest placements to try when searching for a
					// matching transform.
					if(smallestCount > subHashMap.Value.Count)
					{
						smallestCount = subHashMap.Value.Count;
						smallestKey = subHashMap.Key;
					}
				}
				bool alsoIdentical = true;
				Matrix4x4 transform = Matrix4x4.identity;
				//use the smallest parts list to iterate
				//this is because we need to find a valid matrix
				LDrawPart tempLDrawPart = subPartsHashMap[smallestKey][0];
				

				//find the correct point
				foreach (LDrawPart pivotTestPart in pivotPartsHashMap[smallestKey])
				{
					sortedParts.Clear();

					alsoIdentical = true;
					// Each pivot part with that key is tried as the image of the candidate's first
					// part in the group.
					transform = pivotTestPart.TransformMatrix * tempLDrawPart.TransformMatrix.inverse;
					foreach (LDrawPart subPart3 in part.Model.SubLDrawPartsList)
					{
						LDrawPart newSubPart = _ldrawCopier.CopyLDrawPart(subPart3, targetFile);
						newSubPart.TransformMatrix = transform * newSubPart.TransformMatrix;
						sortedParts.Add(newSubPart);
					}
					sortedParts.Sort((LDrawPart x, LDrawPart y) =>
					{
						int ret;
						ret = Vertex.FastCompare(x.Position.x, y.Position.x, 0.01f);
						if (ret != 0)
							return ret;
						ret = Vertex.FastCompare(x.Position.y, y.Position.y, 0.01f);
						if (ret != 0)
							return ret;
						ret = Vertex.FastCompare(x.Position.z, y.Position.z, 0.01f);
						if (ret != 0)
							return ret;
						return x.PartName.CompareTo(y.PartName);
					});

					// A placement holds only if, index by index, keys and models are equal,
					// positions lie within 1 unit and the Euler angles differ by at most 0.1 in
					// total magnitude.
					for (int i = 0; i < sortedParts.Count; ++i)
					{
						string key1 = sortedParts[i].generateKey();
						string key2 = sortedPivotParts[i].generateKey();
						if (!key1.Equals(key2))
						{
							alsoIdentical = false;
							break;
						}
						if (sortedParts[i].Model != sortedPivotParts[i].Model)
						{
							alsoIdentical = false;
							break;
						}
						if ((sortedParts[i].Position - sortedPivotParts[i].Position).magnitude > 1)
						{
							alsoIdentical = false;
							break;
						}
						float angleDiff = (sortedParts[i].Rotation.eulerAngles - sortedPivotParts[i].Rotation.eulerAngles).magnitude;
						if (angleDiff > 0.1f)
						{
							alsoIdentical = false;
							break;
						}
					}
					// The first placement that holds is kept and the search for this part ends.
					if (alsoIdentical)
					{
						matrixList.Add(part, transform);
						break;
					}
				}
				// One unmatched part stops the whole operation with 0, before anything has been
				// relinked.
				if (alsoIdentical == false)
				{
					UnityEngine.Debug.Log("Selected submodels are not identical: " + part.PartName + "<>" + pivotPart.PartName);
					allPartsIdentical = false;
					break;
				}
			}
		}
		if (allPartsIdentical)
		{
			//If Everything Identical, link the parts.
			foreach (KeyValuePair<LDrawPart, Matrix4x4> data in matrixList)
			{
				// Same right-multiplication by the inverse as in forceLinkSubModels, so each
				// relinked part stays in place in the world.
				linkAPartToSubModel(data.Key, pivotPart.Model);
				//treat each part as if the main model it the submodel
				data.Key.TransformMatrix = data.Key.TransformMatrix * data.Value.inverse;
			}

			_loadedFileServiceSetter.SetLoadedFileDirty(true);
		}
		else
		{
			//0 is if all parts are not identical
			return 0;
		}
		//1 is if successful
		return 1;
	}

	/// <summary>
	/// Moves a part from its model's subscriber set to newSubModel, renames it to the model's file
	/// name and fires PartsModelChangedSignal for it.
	/// </summary>
	public void linkAPartToSubModel(LDrawPart part, LDrawModel newSubModel)
	{
		if (part.Model != null)
		{
			part.Model.UnsubscribeSubModel(part);
		}

		// The part name follows the model's file name, which is the name the file writers see for
		// this reference.
		part.PartName = newSubModel.FileName;
		part.Model = newSubModel;
		newSubModel.notifyModified();
		newSubModel.notifyRenamed();
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PartsModelChangedSignal(new[] { part }));
	}

	/// <summary>
	/// Groups the given parts of the loaded file into a new submodel placed in the earliest step
	/// among them, then selects the new submodel part. Steps left empty are returned for the caller
	/// to remove.
	/// </summary>
	public LDrawPart CreateSubmodel(System.Collections.Generic.List<LDrawPart> partList, out ICollection<LDrawStep> emptyStepList)
	{
		LDrawStep parentStep = null;
		int parentStepIndex = -1;

		foreach (LDrawPart part in partList)
		{
			// Keeps the step with the lowest index in its own model's step list; indices from
			// different models are compared as plain numbers.
			if (parentStepIndex == -1)
			{
				parentStep = part.ParentStep;
				parentStepIndex = parentStep.ParentModel.Steps.IndexOf(parentStep);
			}
			else
			{
				int tempIndex = part.ParentStep.ParentModel.Steps.IndexOf(part.ParentStep);
				if (tempIndex < parentStepIndex)
				{
					parentStep = part.ParentStep;
					parentStepIndex = tempIndex;
				}
			}
		}

		// A fresh submodel name comes from the loaded file; the part list must be non-empty,
		// because the loop above dereferences parentStep.
		LDrawPart result = CreateSubmodel(_loadedFileService.LoadedFile, parentStep, _loadedFileService.LoadedFile.NewSubModelName(), partList, out emptyStepList);

		_selectionManager.clearSelection();
		_selectionManager.addToSelection(result, false);

		return result;
	}

	/// <summary>
	/// Moves the parts into a new submodel whose origin sits under their centre, snapped to the
	/// grid and turned to match the first part. A new part referencing the submodel goes into
	/// parentStep, so every brick stays where it was in the world. Null file, no active model or an
	/// empty list return null with an empty step set.
	/// </summary>
	public LDrawPart CreateSubmodel(
		LDrawFile targetFile,
		LDrawStep parentStep, 
		string newSubModelName, 
		System.Collections.Generic.List<LDrawPart> partList, 
		out ICollection<LDrawStep> emptySteps)
    {
		// The out set exists even on early returns, so callers can iterate it without a null
		// check.
		emptySteps = new HashSet<LDrawStep>();

		if (targetFile == null)
		{
			return null;
		}

		if (targetFile.ActiveModel == null)
		{
			return null;
		}
		
		if (partList == null || partList.Count == 0)
		{
			return null;
		}

		// Hidden parts are made visible before they move into the new submodel.
		showBricks(partList);

		// Groups the parts by step in first-seen order, so the new submodel keeps one step per
		// original step.
		Dictionary<LDrawStep, List<LDrawPart>> associatedParts = new Dictionary<LDrawStep, List<LDrawPart>>();
		List<LDrawStep> stepList = new List<LDrawStep>();
		foreach (var part in partList)
		{
			if (!stepList.Contains(part.ParentStep))
			{
				stepList.Add(part.ParentStep);
				associatedParts.Add(part.ParentStep, new System.Collections.Generic.List<LDrawPart>());
			}
			associatedParts[part.ParentStep].Add(part);
		}

		// The new part's name and all name fields of the new model are the same string.
		LDrawPart submodelLDrawPart = new LDrawPart();
		submodelLDrawPart.PartName = newSubModelName;

		LDrawModel newSubModel = new LDrawModel();
		newSubModel.ModelName = newSubModelName;
		newSubModel.ldrawModelName = newSubModelName;
		newSubModel.Description = newSubModelName;
		newSubModel.FileName = newSubModelName;
		newSubModel.ModelNameWOExt = newSubModelName;
		newSubModel.IsSubModel = true;
		newSubModel.IsParsed = true;     //security measure

		Vector3 center = Vector3.zero;
		// Holds the largest y of the parts' right-bottom-far corners; it becomes the origin's
		// height.
		float lowestHeight = float.MinValue;

		foreach (LDrawPart part in partList)
		{
			if(part.getRightBottomFarCorner().y > lowestHeight)
			{
				lowestHeight = part.getRightBottomFarCorner().y;
			}
			center += part.Position;

		}

		Quaternion rotationForUprightBlock = Quaternion.identity;

		if (partList.Count > 0)
		{
            // Snaps the first part's up axis to the nearest world axis, the one with the largest
            // absolute dot product, keeping its sign. It then snaps the corrected right axis the
            // same way. A part turned 30° about y keeps up as up, its right axis is nearest world
            // right, and the result undoes the 30° turn.
            Quaternion rotation = partList[0].Rotation;

			Vector3 YAxis = rotation * Vector3.up;
			Vector3 temp = YAxis;
			float d = -1.0f;
			float dot = 0.0f;

			foreach (Vector3 axis in new Vector3[] { Vector3.up, Vector3.right, Vector3.forward })
			{
				dot = Vector3.Dot(YAxis, axis);

				if (Mathf.Abs(dot) > d)
				{
					d = Mathf.Abs(dot);

                    if (dot > 0)
						temp = axis;
					else
						temp = axis * -1;
				}
			}

            rotationForUprightBlock = Quaternion.FromToRotation(YAxis, temp);

            Vector3 XAxis = rotationForUprightBlock * rotation * Vector3.right;

			d = -1.0f;

			foreach (Vector3 axis in new Vector3[] { Vector3.up, Vector3.right, Vector3.forward })
			{
				dot = Vector3.Dot(XAxis, axis);

				if (Mathf.Abs(dot) > d)
				{
					d = Mathf.Abs(dot);

                    if (dot > 0)
						temp = axis;
					else
						temp = axis * -1;
				}
			}

			rotationForUprightBlock = Quaternion.FromToRotation(XAxis, temp) * rotationForUprightBlock;
		}

		// Average position of all parts, then lifted or lowered to the height found above.
		center /= (float)partList.Count;
		center.y = lowestHeight;

		Dictionary<int, int> xSizes = new Dictionary<int, int>();
		Dictionary<int, int> zSizes = new Dictionary<int, int>();
		// Grid unit for the residues below; a relative x of 30 with a unit of 20 falls into
		// residue bucket 10.
		int totalUnitValue = GridType._20L.UnitValueXZ();

		foreach (LDrawPart part in partList)
		{
            int length = 0;

            Vector3 relativePos = part.Position - center;
            // C# % keeps the sign, so −30 and 30 give residues −10 and 10, which count as
            // different buckets.
            int xKey = Mathf.RoundToInt(relativePos.x) % totalUnitValue;
            if (!xSizes.TryGetValue(xKey, out length))
            {
                length = 0;
            }
            xSizes[xKey] = (length + 1);

            int zKey = Mathf.RoundToInt(relativePos.z) % totalUnitValue;
            if (!zSizes.TryGetValue(zKey, out length))
            {
                length = 0;
            }
            zSizes[zKey] = (length + 1);
		}

        // The most common residue on each axis wins; on a tie the first bucket enumerated keeps
        // it. Subtracting it puts most parts on whole grid steps from the origin.
        int maxValue = 0;
        int xOffset = 0;
        int zOffset = 0;

        foreach(KeyValuePair<int, int> xSize in xSizes)
        {
            if (xSize.Value > maxValue)
            {
                maxValue = xSize.Value;
                xOffset = xSize.Key;
            }
        }

        maxValue = 0;

		foreach (KeyValuePair<int, int> zSize in zSizes)
		{
			if (zSize.Value > maxValue)
			{
				maxValue = zSize.Value;
				zOffset = zSize.Key;
			}
		}

		center = new Vector3(center.x - xOffset, center.y, center.z - zOffset);

		// The origin carries the inverse snapping rotation, so the first part appears axis-aligned
		// inside the submodel.
		Matrix4x4 submodelOriginTransform = Matrix4x4.TRS(center, Quaternion.Inverse(rotationForUprightBlock), Vector3.one);
        Matrix4x4 invSubmodelOriginTransform = submodelOriginTransform.inverse;

		// unlink is false, so submodel definitions used by the moved parts stay in the file.
		HashSet<LDrawStep> removedFromSteps = removeBricks(targetFile, partList, false);

		foreach(LDrawStep emptyStep in removedFromSteps)
        {
            emptySteps.Add(emptyStep);
        }

		// parentStep receives the new submodel part, so it is not reported as empty.
		if (emptySteps.Contains(parentStep))
		{
			emptySteps.Remove(parentStep);
		}

		foreach(LDrawStep curStep in stepList)
		{
			LDrawStep newStep = new LDrawStep();
			newStep.Desc = curStep.Desc;
			foreach (LDrawPart part in associatedParts[curStep])
			{
				newStep.addSubPrimitive(part, true);
				// Each part's matrix is re-expressed relative to the submodel origin. The origin
				// is placed back on the new part below, so the world matrix is origin·(origin⁻¹·P)
				// = P, as before.
				part.TransformMatrix = invSubmodelOriginTransform * part.TransformMatrix;
			}
			newSubModel.addStep(newStep);
		}

		submodelLDrawPart.Model = newSubModel;
		submodelLDrawPart.TransformMatrix = submodelOriginTransform;
		// Goes through addBrick, which registers the model if it is saved as a submodel and fires
		// the added signal for the loaded file.
		addBrick(targetFile, parentStep, submodelLDrawPart);
        targetFile.IsModified = true;
		return submodelLDrawPart;
	}

	/// <summary>
	/// Explodes a submodel part of the loaded file and selects the parts that come out of it,
	/// clearing the earlier selection unless told not to.
	/// </summary>
	public List<LDrawStep> partsOutSubmodel(LDrawPart originalPart, bool preserveSteps = true, bool clearSelection = true, bool recursivePartsout = false)
	{
		List<LDrawStep> result = partsOutSubmodel(_loadedFileService.LoadedFile, originalPart, preserveSteps, recursivePartsout);

		// Recursive expansion appends nested steps after their parents, so the list is reordered
		// by step Index.
		if (recursivePartsout)
		{
			result.Sort((LDrawStep x, LDrawStep y) => 
			{
				return x.Index - y.Index;
			});
		}

		if (clearSelection)
		{
			_selectionManager.clearSelection();
		}
		// The model's direct part count only sizes the list's initial capacity.
		List<LDrawPart> toBeSelected = new List<LDrawPart>(originalPart.Model.SubLDrawPartsList.Count);
		foreach (var step in result)
		{
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				if(primitive is LDrawPart)
				{
					toBeSelected.Add(primitive as LDrawPart);
				}
			}
		}
		_selectionManager.addToSelection(toBeSelected);
		return result;
	}

	/// <summary>
	/// Removes a submodel part and puts copies of its model's parts in its place, turned into the
	/// parent's frame. Copied parts with colour 16 take the removed part's colour, following
	/// LDraw's main-colour rule. With preserveSteps the copied steps are inserted right after the
	/// original step, otherwise all parts go into that step. Returns the copied steps.
	/// </summary>
	public List<LDrawStep> partsOutSubmodel(LDrawFile targetFile, LDrawPart originalPart, bool preserveSteps = true, bool recursivePartsout = false)
	{
		LDrawModel currentModel = originalPart.ParentStep.ParentModel;
		LDrawStep targetStep = originalPart.ParentStep;
		// Insertion point is the position just after the step that held the submodel part.
		int initStepLocation = currentModel.Steps.IndexOf(targetStep) + 1;

		// Removal uses unlink true, so the definition may leave the file's submodel list if no
		// other part uses it; its steps are still read below through originalPart.Model.
		removeBrick(targetFile, originalPart, true);
		List<LDrawStep> modifiedSteps = new List<LDrawStep>(currentModel.Steps.Count);
		
		if (preserveSteps)
		{
			foreach (LDrawStep curStep in originalPart.Model.Steps)
			{
			    // Copies are made, so the submodel's own steps and parts are never moved or
			    // changed.
			    LDrawStep modifiedStep = _ldrawCopier.CopyLDrawStep(curStep, _loadedFileService.LoadedFile);
				modifiedSteps.Add(modifiedStep);
				
			    foreach (LDrawPrimitive primitive in modifiedStep.SubPrimitives)
			    {
				    if (primitive is LDrawPart)
				    {
					    (primitive as LDrawPart).TransformMatrix = originalPart.TransformMatrix * (primitive as LDrawPart).TransformMatrix;
					    (primitive as LDrawPart).IsRemoved = false;
					    if (primitive.ColorCode == 16)
					    {
							primitive.ColorCode = originalPart.ColorCode;
					    }
				    }
			    }
			}

			// Steps go in at consecutive positions starting after the original step, in the
			// submodel's own order.
			insertStep(targetFile, currentModel, initStepLocation, modifiedSteps);
		}
		else
		{
			foreach (LDrawStep curStep in originalPart.Model.Steps)
			{
			    LDrawStep modifiedStep = _ldrawCopier.CopyLDrawStep(curStep, _loadedFileService.LoadedFile);
				modifiedSteps.Add(modifiedStep);
				
			    foreach (LDrawPrimitive primitive in modifiedStep.SubPrimitives)
			    {
				    if (primitive is LDrawPart)
				    {
					    (primitive as LDrawPart).TransformMatrix = originalPart.TransformMatrix * (primitive as LDrawPart).TransformMatrix;
					    (primitive as LDrawPart).IsRemoved = false;
					    if (primitive.ColorCode == 16)
					    {
						    primitive.ColorCode = originalPart.ColorCode;
					    }
						// Without step preservation every copied part goes into the original step;
						// the copied step objects are only returned, never inserted.
						addBrick(targetStep, primitive as LDrawPart);
					}
			    }
			}
		}

		// Copied parts that are user-level submodels are exploded again, and their steps are added
		// to the result.
		if (recursivePartsout)
		{
			List<LDrawPart> subModelPartsList = new List<LDrawPart>(originalPart.Model.SubLDrawPartsList.Count);
			foreach (var step in modifiedSteps)
			{
				foreach (LDrawPrimitive primitive in step.SubPrimitives)
				{
					if (primitive is LDrawPart)
					{
						subModelPartsList.Add(primitive as LDrawPart);
					}
				}
			}

			foreach(var primitive in subModelPartsList)
			{
				if (primitive.Model.IsUserLevelSubModel)
				{
					modifiedSteps.AddRange(partsOutSubmodel(targetFile, primitive, preserveSteps, recursivePartsout));
				}
			}
		}

		return modifiedSteps;
	}

	/// <summary>
	/// Adds a part to CurrentStep of the loaded file; does nothing when there is no loaded file or
	/// no active model.
	/// </summary>
	public void addBrick(LDrawPart part)
	{
		if (LoadedFile == null)
		{
			return;
		}

		if (LoadedFile.ActiveModel == null)
		{
			return;
		}

		LDrawStep step = CurrentStep;
		addBrick(step, part);
	}

	public void addBrick(LDrawStep step, LDrawPart part)
	{
		addBrick(LoadedFile, step, part);
	}

	/// <summary>
	/// Puts a part into a step: clears its removed flag and registers its model with the file when
	/// it is saved as a submodel. It marks the containing submodel and the file as modified and
	/// fires the added signal only for the loaded file. With a null step the part is only shown and
	/// un-removed.
	/// </summary>
	public void addBrick(LDrawFile targetFile, LDrawStep step, LDrawPart part)
	{
		// brick being added will not be hidden
		showBrick(part);
		part.IsRemoved = false;

		if (step != null)
		{
			// Registers the model before the part joins the step, so the file already lists the
			// definition when listeners react.
			if (part.Model != null && part.Model.IsSavedAsSubModel)
			{
				targetFile.AddPartModelAsSubModel(part);
			}

			step.addSubPrimitive(part, true);
			if (part.IsHided)
			{
				_tabbarManager.registerHiddePartOnCurrentLDrawFile(part);
			}

			// Notifying the parent model applies only when the step belongs to a model saved as a
			// submodel.
			if (step.ParentModel.IsSavedAsSubModel)
			{
				step.ParentModel.notifyModified();
			}

			if (targetFile == LoadedFile)
			{
				_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesAddedSignal(new[] { part }));
			}
			
			targetFile.IsModified = true;
		}
	}

	/// <summary>
	/// Adds each part to the same given step, in list order.
	/// </summary>
	public void addBricks(LDrawStep step, System.Collections.Generic.List<LDrawPart> partList)
	{
		foreach (var part in partList)
		{
			addBrick(step, part);
		}
	}

	/// <summary>
	/// Adds each part to whatever CurrentStep resolves to at that moment.
	/// </summary>
	public void addBricks(List<LDrawPart> partList)
	{
		foreach (var part in partList)
		{
			addBrick(part);
		}
	}

	public void insertBrick(LDrawStep step, LDrawPart part, int index, bool notifyModified = true)
	{
		insertBrick(LoadedFile, step, part, index, notifyModified);
	}

	/// <summary>
	/// Same as addBrick but at a given index and without making the part visible; notifyModified
	/// false lets a caller batch several inserts and notify the parent model once.
	/// </summary>
	public void insertBrick(LDrawFile targetFile, LDrawStep step, LDrawPart part, int index, bool notifyModified = true)
	{
		if (step != null)
		{
			part.IsRemoved = false;

			if (part.Model != null && part.Model.IsSavedAsSubModel)
			{
				targetFile.AddPartModelAsSubModel(part);
			}

			var oldStep = part.ParentStep;
			step.insertSubPrimitive(index, part);
			if (part.IsHided)
			{
				_tabbarManager.registerHiddePartOnCurrentLDrawFile(part);
			}

			if (targetFile == LoadedFile)
			{
				_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesAddedSignal(new[] { part }));
			}
			
			// Notification of the parent model happens after the signal, and only when requested
			// and the parent is saved as a submodel.
			if (notifyModified && step.ParentModel.IsSavedAsSubModel)
			{
				step.ParentModel.notifyModified();
			}

			targetFile.IsModified = true;
		}
	}

	public LDrawStep removeBrick(LDrawPart part)
	{
		return removeBrick(LoadedFile, part);
	}

    /// <summary>
    /// Removes one part: shows it, marks it removed and takes it out of its step, the hidden-part
    /// registry and, for the loaded file, the selection. With unlink, a submodel definition that no
    /// part in the world uses any more leaves the file. Returns the parent step when it became
    /// empty and is not CurrentStep, else null.
    /// </summary>
    public LDrawStep removeBrick(LDrawFile targetFile, LDrawPart part, bool unlink = true)
    {
	    // brick must be visible when deleted.
	    showBrick(part);
	    part.IsRemoved = true;

	    // A part not in any step is only flagged as removed.
	    if (part.ParentStep == null)
	    {
		    return null;
	    }
	    
	    var parentStep = part.ParentStep;
	    var parentModel = parentStep.ParentModel;
		if ( LoadedFile == targetFile )
		{
			_selectionManager.removeFromSelection( part );
		}
		parentStep.removeSubPrimitive(part, true);
	    // A user-level submodel also drops all of its sub bricks from the hidden registry, not
	    // only itself.
	    _tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part);

        if (part.Model.IsUserLevelSubModel)
        {
			_tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part.AllSubBricks);
		}

		if (targetFile == LoadedFile)
        {
	        _signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesRemovedSignal(parentStep, new[] { part }));
        }

		var model = part.Model;
		// IsHaveAssignedPartInWorld is read after the part left its step, so that step no longer
		// counts it.
		if (model != null && model.IsSavedAsSubModel 
		                  && !model.IsHaveAssignedPartInWorld && unlink)
		{
			targetFile.RemoveSubModel(part.Model);
		}
		parentModel?.notifyModified();
		targetFile.IsModified = true;

		// CurrentStep is never reported as empty, so the step being edited is not offered for
		// removal.
		if (parentStep.SubPrimitives.Count == 0 && parentStep != CurrentStep)
		{
			return parentStep;
		}

		return null;
    }

    public HashSet<LDrawStep> removeBricks(List<LDrawPart> partList)
    {
	    return removeBricks(LoadedFile, partList);
    }
	
	private static readonly ProfilerMarker s_RemoveBricksMarker = new ProfilerMarker("BelleMex.RemoveBricks");
	private static readonly ProfilerMarker s_TranslateBricksMarker = new ProfilerMarker("BelleMex.translateBricks");
	private static readonly ProfilerMarker s_ShowBricksMarker = new ProfilerMarker("BelleMex.ShowBricks");

	/// <summary>
	/// Batch form of removeBrick: the same per-part work, with one visibility pass and one
	/// deselection for the whole list, and each affected parent model notified once at the end.
	/// Returns every emptied step except CurrentStep.
	/// </summary>
	public HashSet<LDrawStep> removeBricks(LDrawFile targetFile, List<LDrawPart> partList, bool unlink = true)
	{
		// The profiler marker stays open until the method returns, through the using declaration.
		using var _ = s_RemoveBricksMarker.Auto();
		
		// Create a copy to be used by iteration, to avoid modifying the colelction being iterated.
		var curPartList = new List<LDrawPart>(partList);
		
		// Steps emptied by this call, each listed once even when several parts left it.
		var stepsToRemove = new HashSet<LDrawStep>();
		// Parent models collected so that each one is notified once after the loop instead of once
		// per part.
		var mayModifiedModels = new HashSet<LDrawModel>();
		
		showBricks(curPartList);
		
		if( LoadedFile == targetFile )
		{
			_selectionManager.RemoveFromSelection( curPartList );
		}

		foreach (var part in curPartList)
		{
			part.IsRemoved = true;
			// Parts that are not in any step are flagged as removed and otherwise skipped.
			if (part.ParentStep != null)
			{
				var parentStep = part.ParentStep;
				var parentModel = parentStep.ParentModel;
				parentStep.removeSubPrimitive(part, true);

				_tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part);

				if(part.Model.IsUserLevelSubModel)
				{
					_tabbarManager.unregisterHiddenPartOnCurrentLDrawFile( part.AllSubBricks );
				}

				if (targetFile == LoadedFile)
				{
					_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesRemovedSignal(parentStep, new[] { part }));
				}

				var model = part.Model;

				// Unlinking follows the same rule as removeBrick, applied one part at a time, so
				// the last part using a definition removes it.
				if (model != null && model.IsSavedAsSubModel 
				                  && unlink && !model.IsHaveAssignedPartInWorld)
				{
					targetFile.RemoveSubModel(part.Model);
				}

				if (parentModel != null)
				{
					mayModifiedModels.Add(parentModel);
				}

				// The empty test runs after each removal; a step is added once it loses its last
				// part.
				if (parentStep.SubPrimitives.Count == 0 && parentStep != CurrentStep)
				{
					stepsToRemove.Add(parentStep);
				}
			}
		}

		foreach (var model in mayModifiedModels)
		{
			model.notifyModified();
		}
		
		targetFile.IsModified = true;
		
		return stepsToRemove;
	}

	/// <summary>
	/// Appends an empty step to the model being edited as a submodel, else to the active model,
	/// marks the loaded file dirty and announces the step.
	/// </summary>
	public LDrawStep addEmptyStep()
	{
		LDrawStep step = new LDrawStep();
		if (_submodelEditingService.EditingPart != null)
		{
			_submodelEditingService.EditingPart.Model.addStep(step);
			_submodelEditingService.EditingPart.Model.notifyModified();
		}
		else
		{
			LoadedFile.ActiveModel.addStep(step);
			LoadedFile.ActiveModel.notifyModified();
		}
		_loadedFileServiceSetter.SetLoadedFileDirty(true);
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsAddedSignal(new[] { step }));
		return step;
	}

	public void addStep(LDrawStep step)
	{
		addStep(LoadedFile, step);
	}
	/// <summary>
	/// Appends a step to the submodel being edited or the active model of the loaded file. For any
	/// other target file the step is not attached anywhere; only IsModified is set.
	/// </summary>
	public void addStep(LDrawFile targetFile, LDrawStep step)
	{
		if (targetFile == LoadedFile)
		{
			if (_submodelEditingService.EditingPart != null)
			{
				_submodelEditingService.EditingPart.Model.addStep(step);
			}
			else
			{
				LoadedFile.ActiveModel.addStep(step);
			}
		}

		targetFile.IsModified = true;
		// A step that already holds parts also raises an added signal for those parts.
		if (targetFile == LoadedFile)
		{
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsAddedSignal(new[] { step }));
			if (step.SubPrimitives.Count > 0)
			{
				_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesAddedSignal(step.SubPrimitives));
			}
		}
	}

	public void insertStep(int index, LDrawStep step)
	{
		insertStep(LoadedFile, LoadedFile.ActiveModel, index, step);
	}

	/// <summary>
	/// Inserts a step at an index in the given model; signals and modified notification happen only
	/// when the target is the loaded file.
	/// </summary>
	public void insertStep(LDrawFile targetFile, LDrawModel model, int index, LDrawStep step)
	{
		model.insertStep(index, step);
		if (targetFile == LoadedFile)
		{
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsAddedSignal(new[] { step }));
			if (step.SubPrimitives.Count > 0)
			{
				_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesAddedSignal(step.SubPrimitives));
			}

			if (model.IsSavedAsSubModel)
			{
				model.notifyModified();
			}
		}
	}

	/// <summary>
	/// Inserts steps at consecutive positions: index 3 with two steps fills 3 and 4. The parent
	/// model is notified whenever it is saved as a submodel, whichever file is the target.
	/// </summary>
	public void insertStep(LDrawFile targetFile, LDrawModel model, int index, List<LDrawStep> steps)
	{
		int offset = 0;
		foreach (LDrawStep step in steps)
		{
			model.insertStep(index + offset, step);
			offset++;
		}
		if (targetFile == LoadedFile)
		{
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsAddedSignal(steps));
			foreach (LDrawStep step in steps)
			{
				if (step.SubPrimitives.Count > 0)
				{
					_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesAddedSignal(step.SubPrimitives));
				}
			}
		}
		if (model.IsSavedAsSubModel)
		{
			model.notifyModified();
		}
	}

	/// <summary>
	/// The index applies after removal: moving a from [a,b,c] to index 2 gives [b,c,a].
	/// </summary>
	public void changeBrickIndex(LDrawStep step, LDrawPrimitive primitive, int index)
	{
		step.removeSubPrimitive(primitive, true);
		step.insertSubPrimitive(index, primitive);

		LoadedFile.IsModified = true;
	}

	/// <summary>
	/// Moves one step within the edited submodel or the active model; as with bricks, the index
	/// applies after the step has been taken out.
	/// </summary>
	public void changeStepIndex(LDrawStep step, int index)
	{
		if (_submodelEditingService.EditingPart != null)
		{
			_submodelEditingService.EditingPart.Model.removeStep(step);
			_submodelEditingService.EditingPart.Model.insertStep(index, step);
		}
		else
		{
			LoadedFile.ActiveModel.removeStep(step);
			LoadedFile.ActiveModel.insertStep(index, step);
		}

		_loadedFileServiceSetter.SetLoadedFileDirty(true);
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsReorderedSignal(new[] { step }));
	}

	/// <summary>
	/// Moves a block of steps, sorted by ascending Index, from one model. All are removed and then
	/// re-inserted together. Moving down, the block lands after the step at index; moving up,
	/// before it.
	/// </summary>
	public void changeStepsIndex(List<LDrawStep> sortedStepList, int index)
	{
		if (sortedStepList.Count == 0)
		{
			return;
		}

		LDrawModel parentModel = sortedStepList[0].ParentModel;
		int insertIndex = -1;
		// Indices before the start or past the end pin the block to the first or last position.
		if (index <= 0)
		{
			insertIndex = 0;
		}
		else if (index >= parentModel.Steps.Count)
		{
			insertIndex = parentModel.Steps.Count;
		}
		else
		{
			LDrawStep targetStep = parentModel.Steps[index];
			if(index < sortedStepList[0].Index)
			{
				insertIndex = index;
			}
			else
			{
				// Moving down: start at index + 1 and subtract one for each moved step at or
				// before index. [s0..s5] with [s1,s2] to 4 gives 5 − 2 = 3, and after the moves
				// the order is s0,s3,s4,s1,s2,s5.
				insertIndex = index + 1; 
				for (int i = 0; i < sortedStepList.Count; ++i)
				{
					if (sortedStepList[i].Index > index)
					{
						break;
					}
					else
					{
						--insertIndex;
					}
				}
			}
		}

		// All steps are removed before any insert, because insertIndex was computed for the list
		// with the block already taken out.
		for(int i = 0; i < sortedStepList.Count; ++i)
		{
			parentModel.removeStep(sortedStepList[i]);
		}

		for (int i = 0; i < sortedStepList.Count; ++i)
		{
			parentModel.insertStep(insertIndex + i, sortedStepList[i]);
		}

		_loadedFileServiceSetter.SetLoadedFileDirty(true);
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsReorderedSignal(sortedStepList));
	}

	public void removeStep(LDrawStep step)
	{
		removeStep(LoadedFile, step);
	}

	/// <summary>
	/// Deletes a step and moves its primitives into a neighbour. Nothing happens when the step has
	/// no model, is its model's only step, or is not in the list.
	/// </summary>
	public void removeStep(LDrawFile targetFile, LDrawStep step)
	{
		if (step.ParentModel == null)
		{
			return;
		}

		List<LDrawStep> steps = step.ParentModel.Steps;
		if (steps.Count <= 1)
		{
			return;
		}
		int index = steps.IndexOf(step);
		if (index == -1)
		{
			return;
		}

		if (targetFile == LoadedFile)
		{
			_selectionManager.clearSelection();
		}

		// The first step hands its primitives to the next step, every other step to the previous
		// one.
		LDrawStep to;
		if (index == 0)
		{
			to = steps[index + 1];
		}
		else
		{
			to = steps[index - 1];
		}

		// Inserted at the front in the same order: removing step 0 holding [a,b] before a step
		// holding [c] leaves [a,b,c].
		if (index == 0)
		{
			for (int i = 0; i < step.SubPrimitives.Count; ++i)
			{
				LDrawPrimitive primitive = step.SubPrimitives[i];
				primitive.ParentStep = to;
				to.insertSubPrimitive(i, primitive);
			}
		}
		else
		{
			// Otherwise the primitives are appended after those already in the previous step.
			foreach (LDrawPrimitive primitive in step.SubPrimitives)
			{
				primitive.ParentStep = to;
				to.addSubPrimitive(primitive, true);
			}
		}

		// The removed step is emptied so it no longer lists the primitives that moved.
		step.clearSubPrimitives();

		step.ParentModel.removeStep(step);

		targetFile.IsModified = true;

		if (targetFile == LoadedFile)
		{
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsRemovedSignal(new[] { step }));
		}
	}

	public void removeSteps(ICollection<LDrawStep> stepList)
	{
		removeSteps(LoadedFile, stepList);
	}

	/// <summary>
	/// Each step is removed in turn, so once only one step is left in a model, the later requests
	/// for that model are skipped.
	/// </summary>
	public void removeSteps(LDrawFile targetFile, ICollection<LDrawStep> stepList)
	{
		foreach (var step in stepList)
		{
			removeStep(targetFile, step);
		}
	}

	public void mergeSteps( List<LDrawStep> stepList )
	{
		mergeSteps( LoadedFile, stepList );
	}

	/// <summary>
	/// Moves the primitives of every later step in the list into the first one and removes those
	/// steps. For the loaded file it announces the removed steps, then the merged step as removed
	/// and added again, so listeners rebuild it.
	/// </summary>
	public void mergeSteps( LDrawFile targetFile, List<LDrawStep> stepList )
    {
		if (stepList.Count == 0)
		{
			return;
		}

		if (targetFile == LoadedFile)
		{
			_selectionManager.clearSelection();
		}
		
		LDrawStep mergedStep = stepList[0];

		for(int i = 1; i < stepList.Count; ++i)
        {
			foreach (LDrawPrimitive primitive in stepList[i].SubPrimitives)
			{
				mergedStep.addSubPrimitive(primitive, true);
			}

			stepList[i].clearSubPrimitives();

			stepList[i].ParentModel.removeStep(stepList[i]);
		}
		if (targetFile == LoadedFile)
		{
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsRemovedSignal(stepList.GetRange(1, stepList.Count - 1)));
		}

		targetFile.IsModified = true;
		if (targetFile == LoadedFile)
		{
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsRemovedSignal(new[] { mergedStep }));
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.StepsAddedSignal(new[] { mergedStep }));
		}
	}

	public void flipSteps( List<LDrawStep> stepList )
    {
		if (stepList.Count == 0)
			return;
	}

	/// <summary>
	/// Replaces only the translation column (m03, m13, m23), keeping rotation and scale.
	/// </summary>
	public void translateABrick(LDrawPart part, Vector3 newPos)
	{
		var transform = part.TransformMatrix;
		transform.m03 = newPos.x;
		transform.m13 = newPos.y;
		transform.m23 = newPos.z;

		translateABrick(part, transform);
	}

	public void translateABrick(LDrawPart part, Matrix4x4 newTransform)
	{
		translateABrick(LoadedFile, part, newTransform);
	}

	/// <summary>
	/// An unchanged matrix returns early, with no signal and no modified flag.
	/// </summary>
	public void translateABrick(LDrawFile targetFile, LDrawPart part, Matrix4x4 newTransform)
	{
		if (part.TransformMatrix == newTransform)
		{
			return;
		}

		part.TransformMatrix = newTransform;
		targetFile.IsModified = true;

		if (targetFile == LoadedFile)
		{
			_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesTransformChangedSignal(new[] { part }));
		}

		// The containing model is notified only when it is not the loaded file's first submodel;
		// this test always reads the loaded file, whatever the target is.
		if (part.ParentStep != null && part.ParentStep.ParentModel != LoadedFile.SubModels[0])
		{
			part.ParentStep.ParentModel.notifyModified();
		}
	}

	/// <summary>
	/// Moves pointingPart to newPos and every other listed part by the same offset: pointing
	/// (0,0,0) → (20,0,0) takes a part at (5,0,5) to (25,0,5).
	/// </summary>
	public void translateBricks(List<LDrawPart> partsList, LDrawPart pointingPart, Vector3 newPos)
	{
		Vector3 oldPos = pointingPart.Position;
		pointingPart.Position = newPos;
		var diff = newPos - oldPos;

		foreach (var part in partsList)
		{
			if (part != pointingPart)
			{
				part.Position = part.Position + diff;
			}
		}

		// pointingPart is added to the signal's list through a copy, so the caller's list is never
		// changed.
		if (!partsList.Contains(pointingPart))
		{
			partsList = new List<LDrawPart>(partsList) { pointingPart };
		}

		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesTransformChangedSignal(partsList));
		if (pointingPart.ParentStep != null && pointingPart.ParentStep.ParentModel != LoadedFile.SubModels[0])
		{
			pointingPart.ParentStep.ParentModel.notifyModified();
		}
		_loadedFileServiceSetter.SetLoadedFileDirty(true);
	}

	/// <summary>
	/// Moves the group rigidly with pointingPart: diff = new · old⁻¹ maps the pointing part's old
	/// frame onto its new one and is applied on the left to the others. A turn of the pointing part
	/// about its origin turns the group about the same point.
	/// </summary>
	public void translateBricks(List<LDrawPart> partsList, LDrawPart pointingPart, Matrix4x4 newTransform)
	{
		using var _ = s_TranslateBricksMarker.Auto();
		
		Matrix4x4 oldTransform = pointingPart.TransformMatrix;
		pointingPart.TransformMatrix = newTransform;

		var diff = newTransform * oldTransform.inverse;

		foreach (var part in partsList)
		{
			if (part != pointingPart)
			{
				part.TransformMatrix = diff * part.TransformMatrix;
			}
		}

		if (!partsList.Contains(pointingPart))
		{
			partsList = new List<LDrawPart>(partsList) { pointingPart };
		}

		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesTransformChangedSignal(partsList));
		_loadedFileServiceSetter.SetLoadedFileDirty(true);
		if (pointingPart.ParentStep != null && pointingPart.ParentStep.ParentModel != LoadedFile.SubModels[0])
		{
			pointingPart.ParentStep.ParentModel.notifyModified();
		}
	}

	public void snapInBricks(List<LDrawPart> partList)
    {
		foreach (var part in partList)
        {
			// Rounds each position to the grid type set in preferences.
			var p = _preferences.BelleMexConfig.GridType.RoundToGridUnit(part.Position);
			Debug.Log(part.Position.ToString() + ": " + p.ToString());
			part.Position = p;
			
		}
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesTransformChangedSignal(partList));
	}

	/// <summary>
	/// Turns the parts by degree about an axis through center: each position is made relative to
	/// center, the rotation is applied on the left and the center is added back. Turning (10,0,0)
	/// by 90° about up around the origin gives (0,0,−10).
	/// </summary>
	public void rotateBricks(List<LDrawPart> partList, Vector3 axis, float degree, Vector3 center)
	{
		Quaternion rot = Quaternion.AngleAxis(degree, axis.normalized);

		// A degenerate axis can produce a NaN quaternion; in that case nothing moves and no signal
		// fires.
		if (float.IsNaN(rot.w))
		{
			return;
		}

		var m = Matrix4x4.TRS(Vector3.zero, rot, Vector3.one);
		foreach (LDrawPart part in partList)
		{
			part.Position -= center;
			var trans = m * part.TransformMatrix;
			trans.m03 += center.x;
			trans.m13 += center.y;
			trans.m23 += center.z;
			part.TransformMatrix = trans;
		}

		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesTransformChangedSignal(partList));
		_loadedFileServiceSetter.SetLoadedFileDirty(true);
	}

	public void updateStepInfo(LDrawStep step, List<LDrawPart> primitiveList)
	{
		updateStepInfo(LoadedFile, step, primitiveList);
	}

	/// <summary>
	/// Makes the step hold exactly the given parts in list order: its own list is cleared, then
	/// each part leaves its old step and joins this one. Every step touched is notified once at the
	/// end, instead of once per part.
	/// </summary>
	public void updateStepInfo(LDrawFile targetFile, LDrawStep step, List<LDrawPart> primitiveList)
    {
		var set = new HashSet<LDrawStep>();
		set.Add(step);
		// Cleared first, so primitives of this step that are not in the list lose their place in
		// it.
		step.clearSubPrimitives();
		for (int i = 0; i < primitiveList.Count; ++i)
		{
			var part = primitiveList[i];
			set.Add(part.ParentStep);

			part.ParentStep.removeSubPrimitive(part, false);
			step.addSubPrimitive(part, false);
		}

		foreach (var s in set)
		{
			s.NotifyChangedSubPrimitive ( null );
		}

		set.Clear();

		if (step.ParentModel != null)
		{
			step.ParentModel.notifyModified();
		}

		targetFile.IsModified = true;
	}

	/// <summary>
	/// A user-level submodel recolours its sub parts instead of its own code; other parts change
	/// their own code. A primitive that is not a part gets no new colour, but the signal and dirty
	/// flag still fire.
	/// </summary>
	public void changeBrickColor(LDrawPrimitive primitive, int colorCode)
	{
		if (primitive is LDrawPart)
		{
			var part = primitive as LDrawPart;
			if (part.Model?.IsUserLevelSubModel == true)
			{
				part.forceUpdateSubPartsColor(colorCode);
			}
			else
			{
				primitive.ColorCode = colorCode;
			}
		}
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesColorChangedSignal(new[] { primitive }));
		// The recoloured submodel's own model is notified, so every reference to it reflects the
		// change.
		if (primitive is LDrawPart && (primitive as LDrawPart).Model != null && (primitive as LDrawPart).Model.IsUserLevelSubModel)
		{
			(primitive as LDrawPart).Model.notifyModified();
		}

		_loadedFileServiceSetter.SetLoadedFileDirty(true);
	}

	public void changeBricksColor(List<LDrawPart> partList, int colorCode)
	{
		foreach (var part in partList)
		{
			changeBrickColor(part, colorCode);
		}
	}

	/// <summary>
	/// An already hidden part returns early, with no registry change and no signal.
	/// </summary>
	public void hideBrick(LDrawPart part)
	{
		if (part.IsHided)
		{
			return;
		}

		part.IsHided = true;
		_tabbarManager.registerHiddePartOnCurrentLDrawFile(part);
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesVisibilityChangedSignal(new[] { part }));
	}

	/// <summary>
	/// Both paths set IsHided to true, and the whole list is registered and signalled, even parts
	/// that were already hidden.
	/// </summary>
	public void hideBricks(List<LDrawPart> partList, bool force = false)
	{
		foreach (var part in partList)
		{
			if (force || !part.IsHided)
			{
				part.IsHided = true;
			}
		}

		_tabbarManager.registerHiddePartOnCurrentLDrawFile(partList);
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesVisibilityChangedSignal(partList));
	}

	/// <summary>
	/// An already visible part returns early, with no registry change and no signal.
	/// </summary>
	public void showBrick(LDrawPart part)
	{
		if (!part.IsHided)
		{
			return;
		}

		part.IsHided = false;
		_tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(part);
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesVisibilityChangedSignal(new[] { part }));
	}

	/// <summary>
	/// Parts rendered as submodels also get IsHided written to false even when they read as
	/// visible; the whole list is then unregistered and signalled.
	/// </summary>
	public void showBricks(List<LDrawPart> partList)
	{
		using var _ = s_ShowBricksMarker.Auto();
		foreach (var part in partList)
		{
			if (part.IsHided || part.Model.IsRenderedAsSubModel)
			{
				part.IsHided = false;
			}
		}
		_tabbarManager.unregisterHiddenPartOnCurrentLDrawFile(partList);
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesVisibilityChangedSignal(partList));
	}

	public List<LDrawPart> showAllBricks()
	{
		// Copied, because showBricks unregisters parts from the registry this list comes from.
		List<LDrawPart> visibilityChangingPartList = new List<LDrawPart>(_tabbarManager.getHiddenListOfCurrentLDrawFile());
		showBricks(visibilityChangingPartList);

		return visibilityChangingPartList;
	}

	/// <summary>
	/// Only show hidden bricks in a user level submodel and update its visibility status
	/// </summary>
	/// <param name="model"></param>
	/// <returns>return true if there are some bricks shown, false otherwise</returns>
	public bool showAllBricksInSubModel(LDrawModel model)
	{
		// Cheap exits first: nothing hidden in the file, no model, or a model not rendered as a
		// submodel.
		if (_tabbarManager.getNumberOfHiddenParts() == 0 || model == null || !model.IsRenderedAsSubModel)
			return false;
		HashSet<LDrawPart> subbricks = model.RecursiveSubLDrawPartsInUserLevelSubModelSet;
		List<LDrawPart> toBeShowList = new List<LDrawPart>();
		foreach (var subbrick in subbricks)
		{
			if (subbrick.IsHided)
			{
				toBeShowList.Add(subbrick);
			}
		}
		showBricks(toBeShowList);

		return toBeShowList.Count > 0;
	}

	public void renameModel(LDrawModel model, string newName)
	{
		renameModel(LoadedFile, model, newName);
	}

	/// <summary>
	/// Renames a model: it leaves the file's submodel list and is added back after all name fields
	/// are set, so the list holds it under the new name. "wheel.ldr" keeps "wheel" as
	/// ModelNameWOExt, "a.b.ldr" keeps "a.b" and "noext" stays unchanged.
	/// </summary>
	public void renameModel(LDrawFile targetFile, LDrawModel model, string newName)
	{
		targetFile.RemoveSubModel(model);

		model.FileName = newName;
		model.ModelName = newName;
		model.ModelNameWOExt = newName.Contains(".") ? newName.Substring(0, newName.LastIndexOf(".")) : newName;
		model.Description = newName;
		model.ldrawModelName = newName;
		targetFile.AddSubModel(model);

		model.notifyRenamed();

		_loadedFileServiceSetter.SetLoadedFileDirty(true);
	}

	/// <summary>
	/// Returns all bricks in the file
	/// </summary>
	/// <param name="ignoreHidden">filter bricks that are not visible</param>
	/// <returns></returns>
	public List<LDrawPart> getAllBricks(bool ignoreHidden = false)
	{
		var result = new List<LDrawPart>();

		// Only parts placed directly in the active model's steps are collected; parts inside
		// submodels are not expanded.
		foreach (var step in LoadedFile.ActiveModel.Steps)
		{
			foreach (var primitive in step.SubPrimitives)
			{
				if (ignoreHidden && primitive.IsHided)
				{
					continue;
				}

				if (primitive is LDrawPart)
				{
					result.Add(primitive as LDrawPart);
				}
			}
		}

		return result;
	}

    public bool HasPovExportJob => _povExporters.Count > 0;

	/// <summary>
	/// Polls the registered exports and finalises the finished and the cancelled ones. The three
	/// lists describe the cancelled jobs index by index; running jobs stay registered.
	/// </summary>
	public void CheckPovExport(out List<PovExporter.PovError> errors, out List<string> errorLogFiles, out List<bool> wasQueuedExport)
	{
		errors = new List<PovExporter.PovError>();
		errorLogFiles = new List<string>();
		wasQueuedExport = new List<bool>();
		// Iterates a copy, because FinalizePovExport removes entries from the live list.
		foreach (var key in new List<PovExporter>(_povExporters))
		{
			var status = key.Status;
			// A finished job is reported to analytics only when it is an image render, which
			// ExportImage marks with isPov false.
			if (status == PovExporter.PovStatus.Finished)
			{
				FinalizePovExport(key, !key.povStat.isPov);
			}
			else if (status == PovExporter.PovStatus.Canceled)
			{
				// A cancelled job's error, log file name and queue flag are collected before it is
				// finalised without reporting.
				errors.Add(key.Error);
				errorLogFiles.Add(key.ErrorLogFileName);
				wasQueuedExport.Add(key.conf.IsQueueItem);
				PovExporter.log(PovExporter.LogType.Test, "status canceled, error = " + key.Error.ToString());
				FinalizePovExport(key, false);
			}
		}
	}

	/// <summary>
	/// Removes an exporter from tracking and, when log is true, reports its render info. Calling it
	/// again for the same exporter skips both. The target file name is released for jobs that are
	/// not queued, or for queued jobs once they have finished.
	/// </summary>
	public void FinalizePovExport(PovExporter key, bool log = true)
	{
		if (_povExporters.IndexOf(key) >= 0)
		{
			if (log)
			{
				string[] info = key.povStat.GetInfoStr();
				_studioAnalyticsService.ReportRenderImage(info[0], info[1]);
			}
			_povExporters.Remove(key);
			_povExportTargetFiles.Remove(key);
		}
		// A cancelled queued job keeps its file name in the render manager's list.
		if (!key.conf.IsQueueItem || key.Status == PovExporter.PovStatus.Finished)
		{
			if (_renderManager.TargetFileNames.Contains(key.conf.filePath))
			{
				_renderManager.TargetFileNames.Remove(key.conf.filePath);
			}
		}
		PovExporter.log(PovExporter.LogType.Test, "num pov exporters = " + _povExporters.Count.ToString());
	}

	/// <summary>
	/// On macOS nothing is killed and the map keeps its entries; elsewhere every process is killed
	/// and the map cleared.
	/// </summary>
	public void KillAllPovExportProcess()
	{
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			return;
		}

		foreach (KeyValuePair<PovExporter, Process> process in PovExportProcess)
		{
			try
			{
				// Finalisation runs only when Kill succeeds; a failure is logged and the loop goes
				// on to the next process.
				process.Value.Kill();
				FinalizePovExport(process.Key, false);
			}
			catch (System.Exception ex) { Debug.LogException(ex); }
		}
		PovExportProcess.Clear();
	}

	/// <summary>
	/// Returns the process doing the render for an exporter, or null when it is not tracked. On
	/// macOS it asks bash for the pid of the shell that runs the exporter's ".sh" script; elsewhere
	/// it returns the stored process.
	/// </summary>
	public Process GetPovRayProcess(PovExporter povExporter)
	{
		if (!PovExportProcess.TryGetValue(povExporter, out var process))
		{
			return null;
		}
		
		if (_systemInfoService.IsMacOS())
		{
			// The helper script is written into the render queue's cache directory and overwritten
			// on each call.
			string getPIDScriptPath = Path.Combine(_renderManager.RenderQueueCachedDataDirectory, "getpovpid.sh");

			using (StreamWriter scriptWriter = new StreamWriter(getPIDScriptPath, append: false))
			{
				scriptWriter.WriteLine($"#!/bin/bash");
				scriptWriter.WriteLine(PovScriptPidCommand);
				Debug.Log(PovScriptPidCommand);
				scriptWriter.Flush();
			}

			try
			{

				ProcessStartInfo processStartInfo = new ProcessStartInfo
				{
					FileName = "/bin/bash",
					Arguments = getPIDScriptPath
				};
				Process getPIDProcess = new Process
				{
					StartInfo = processStartInfo
				};
				processStartInfo.UseShellExecute = false;
				processStartInfo.RedirectStandardOutput = true;
				// The script looks for the shell whose argument is the exporter's povPath with
				// ".sh" as extension: "/tmp/r/a.pov" becomes "/tmp/r/a.sh".
				processStartInfo.EnvironmentVariables[PovScriptPathVariable] = Path.ChangeExtension(povExporter.conf.povPath, ".sh");
				getPIDProcess.Start();
				getPIDProcess.WaitForExit();

				File.Delete(getPIDScriptPath);

				// The output is parsed as a single pid; empty output or several lines fail to
				// parse, and that case ends up logged in the catch with null returned.
				return Process.GetProcessById(int.Parse( getPIDProcess.StandardOutput.ReadToEnd().Trim()));
			}
			catch (System.Exception ex)
			{
				// A failure before the delete above leaves the helper script on disk until the
				// next call overwrites it.
				Debug.LogException(ex);
				return null;
			}
		}
		else
		{
			return process;
		}
	}

	/// <summary>
	/// Stops an export: on macOS the children of the script's shell are killed first, then the
	/// stored process. The job's temporary files are deleted on a best-effort basis, and the
	/// exporter is finalised without reporting.
	/// </summary>
	public void KillPovExportProcess(PovExporter povExporter)
	{
		if (PovExportProcess.TryGetValue(povExporter, out var process))
		{
			try
			{
				if (_systemInfoService.IsMacOS())
				{
					// kill its children process(pvengine) first on Mac OS
					string killChildrenScriptPath = Path.Combine(_renderManager.RenderQueueCachedDataDirectory, "killpov.sh");

					using (StreamWriter scriptWriter = new StreamWriter(killChildrenScriptPath, append: false))
					{
						scriptWriter.WriteLine($"#!/bin/bash");
						// pkill -P kills every child of the pid that the embedded command prints
						// for the exporter's script.
						scriptWriter.WriteLine("pkill -P $(" + PovScriptPidCommand + ")");
						scriptWriter.Flush();
					}

					ProcessStartInfo processStartInfo = new ProcessStartInfo
					{
						FileName = "/bin/bash",
						Arguments = killChildrenScriptPath,
						UseShellExecute = false
					};
					processStartInfo.EnvironmentVariables[PovScriptPathVariable] = Path.ChangeExtension(povExporter.conf.povPath, ".sh");
					Process killProcess = new Process
					{
						StartInfo = processStartInfo
					};
					killProcess.Start();
					killProcess.WaitForExit();

					File.Delete(killChildrenScriptPath);
				}

				// Runs after the macOS child cleanup, so the stored process is killed last.
				process.Kill();
			}
			catch (System.Exception ex)
			{
				Debug.Log(ex);
			}

			// The map entry is removed even if the kill failed and was only logged.
			PovExportProcess.Remove(povExporter);
		}
		try
		{
			// Each temporary file is deleted on its own try, so one locked file does not keep the
			// others.
			foreach (string tempFile in povExporter.GetTempFileList())
			{
				try
				{
					if (File.Exists(tempFile))
					{
						File.Delete(tempFile);
					}
				}
				catch { }
			}
			FinalizePovExport(povExporter, false);
		}
		catch (System.Exception ex) { Debug.LogException(ex); }
	}

	/// <summary>
	/// Moves each part along one axis until its extreme bound touches the extreme of the whole
	/// group. Left with bounds starting at 10 and 30 moves the second part by −20. While a submodel
	/// or assembly is being edited, the bounds and the shift are measured after the parent combined
	/// transform and mapped back through its inverse. A part listed twice makes Dictionary.Add
	/// throw.
	/// </summary>
	public void alignBricks(List<LDrawPart> partsList, AlignDirectionT direction)
	{
		// Holds each part's own extreme, later turned into its shift, and its keys are what the
		// transform signal reports.
		var positionList = new Dictionary<LDrawPart, float>();
		float boundsBoundary;

		switch (direction)
		{
			// Left uses the smallest x of the bound vertices, per part and over the group.
			case AlignDirectionT.Left:
				boundsBoundary = float.MaxValue;
				foreach (var part in partsList)
				{
					var vertices = part.GetBoundsVertices();
					float left = float.MaxValue;

					// Edit mode measures in the space given by the parent combined transform, so
					// the alignment follows what the user sees rather than the submodel's local
					// axes.
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).x;

							if (curValue < left)
							{
								left = curValue;
							}
						}
					}
					else
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = vertices[i].x;
							if (curValue < left)
							{
								left = curValue;
							}
						}
					}

					if (left < boundsBoundary)
					{
						boundsBoundary = left;
					}
					positionList.Add(part, left);
				}

				foreach (var xBound in positionList)
				{
					Vector3 newPosition = new Vector3(boundsBoundary - xBound.Value, 0, 0);
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						// The shift is added in the parent-combined space and the result is mapped
						// back, so the part moves along the visible axis.
						xBound.Key.Position = (_submodelEditingService.ParentCombinedTransformMatrix.inverse).MultiplyPoint3x4(_submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(xBound.Key.Position) + newPosition);
					}
					else
					{
						xBound.Key.Position += newPosition;
					}
				}
				break;
			// Right mirrors Left with the largest x.
			case AlignDirectionT.Right:

				boundsBoundary = float.MinValue;

				foreach (var part in partsList)
				{
					var vertices = part.GetBoundsVertices();
					float right = float.MinValue;
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).x;
							if (curValue > right)
							{
								right = curValue;
							}
						}
					}
					else
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = vertices[i].x;
							if (curValue > right)
							{
								right = curValue;
							}
						}
					}

					if (right > boundsBoundary)
					{
						boundsBoundary = right;
					}
					positionList.Add(part, right);
				}

				foreach (var xBound in positionList)
				{
					Vector3 newPosition = new Vector3(boundsBoundary - xBound.Value, 0, 0);
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						xBound.Key.Position = (_submodelEditingService.ParentCombinedTransformMatrix.inverse).MultiplyPoint3x4(_submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(xBound.Key.Position) + newPosition);
					}
					else
					{
						xBound.Key.Position += newPosition;
					}
				}

				break;

			// Top uses the smallest y, Bottom below the largest.
			case AlignDirectionT.Top:

				boundsBoundary = float.MaxValue;

				foreach (var part in partsList)
				{
					var vertices = part.GetBoundsVertices();
					float top = float.MaxValue;
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).y;
							if (curValue < top)
							{
								top = curValue;
							}
						}
					}
					else
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = vertices[i].y;
							if (curValue < top)
							{
								top = curValue;
							}
						}
					}

					if (top < boundsBoundary)
					{
						boundsBoundary = top;
					}
					positionList.Add(part, top);
				}

				foreach (var yBound in positionList)
				{
					Vector3 newPosition = new Vector3(0, boundsBoundary - yBound.Value, 0);
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						yBound.Key.Position = (_submodelEditingService.ParentCombinedTransformMatrix.inverse).MultiplyPoint3x4(_submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(yBound.Key.Position) + newPosition);
					}
					else
					{
						yBound.Key.Position += newPosition;
					}
				}

				break;

			// Bottom aligns every part to the largest y of the group.
			case AlignDirectionT.Bottom:

				boundsBoundary = float.MinValue;

				foreach (var part in partsList)
				{
					var vertices = part.GetBoundsVertices();
					float bottom = float.MinValue;

					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).y;
							if (curValue > bottom)
							{
								bottom = curValue;
							}
						}
					}
					else
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = vertices[i].y;
							if (curValue > bottom)
							{
								bottom = curValue;
							}
						}

					}

					if (bottom > boundsBoundary)
					{
						boundsBoundary = bottom;
					}
					positionList.Add(part, bottom);
				}

				foreach (var yBound in positionList)
				{
					Vector3 newPosition = new Vector3(0, boundsBoundary - yBound.Value, 0);
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						yBound.Key.Position = (_submodelEditingService.ParentCombinedTransformMatrix.inverse).MultiplyPoint3x4(_submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(yBound.Key.Position) + newPosition);
					}
					else
					{
						yBound.Key.Position += newPosition;
					}
				}

				break;

			// Far uses the smallest z, Near below the largest.
			case AlignDirectionT.Far:
				boundsBoundary = float.MaxValue;
				foreach (var part in partsList)
				{
					var vertices = part.GetBoundsVertices();
					float far = float.MaxValue;

					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).z;
							if (curValue < far)
							{
								far = curValue;
							}
						}
					}
					else
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = vertices[i].z;
							if (curValue < far)
							{
								far = curValue;
							}
						}
					}

					if (far < boundsBoundary)
					{
						boundsBoundary = far;
					}
					positionList.Add(part, far);
				}

				foreach (var zBound in positionList)
				{
					Vector3 newPosition = new Vector3(0, 0, boundsBoundary - zBound.Value);
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						zBound.Key.Position = (_submodelEditingService.ParentCombinedTransformMatrix.inverse).MultiplyPoint3x4(_submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(zBound.Key.Position) + newPosition);
					}
					else
					{
						zBound.Key.Position += newPosition;
					}
				}

				break;

			// Near aligns every part to the largest z of the group.
			case AlignDirectionT.Near:

				boundsBoundary = float.MinValue;

				foreach (var part in partsList)
				{
					var vertices = part.GetBoundsVertices();
					float near = float.MinValue;
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = _submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(vertices[i]).z;
							if (curValue > near)
							{
								near = curValue;
							}
						}
					}
					else
					{
						for (int i = 0; i < vertices.Length; i++)
						{
							float curValue = vertices[i].z;
							if (curValue > near)
							{
								near = curValue;
							}
						}
					}
					if (near > boundsBoundary)
					{
						boundsBoundary = near;
					}
					positionList.Add(part, near);
				}

				foreach (var zBound in positionList)
				{
					Vector3 newPosition = new Vector3(0, 0, boundsBoundary - zBound.Value);
					if (_submodelEditingService.IsEditingSubmodelOrAssembly)
					{
						zBound.Key.Position = (_submodelEditingService.ParentCombinedTransformMatrix.inverse).MultiplyPoint3x4(_submodelEditingService.ParentCombinedTransformMatrix.MultiplyPoint3x4(zBound.Key.Position) + newPosition);
					}
					else
					{
						zBound.Key.Position += newPosition;
					}
				}
				break;
		}

		// Only the aligned parts are signalled, and the loaded file is marked dirty in every case.
		_signalBus.Fire(new Script.StudioZenject.Signals.Model.PrimitivesTransformChangedSignal(positionList.Keys));
		_loadedFileServiceSetter.SetLoadedFileDirty(true);
	}

	/// <summary>
	/// Turns a model's contents 90° about z for up and down or about x for left and right. The move
	/// places the centre of one face of its bounds at the origin: for up, the point at bounds
	/// centre plus extents.x along x. Any other direction keeps the identity offset.
	/// </summary>
	public void RotateModelOrientation(LDrawFile targetFile, LDrawModel targetModel, Vector3 direction)
	{
		Matrix4x4 offset = Matrix4x4.identity;

		if (direction == Vector3.up)
		{
			offset = Matrix4x4.TRS((Quaternion.Euler(0, 0, 90) * (targetModel.Bounds.center + Vector3.right * targetModel.Bounds.extents.x)) * -1, Quaternion.Euler(0, 0, 90), Vector3.one);
		}
		else if (direction == Vector3.down)
		{
			offset = Matrix4x4.TRS((Quaternion.Euler(0, 0, -90) * (targetModel.Bounds.center + Vector3.left * targetModel.Bounds.extents.x)) * -1, Quaternion.Euler(0, 0, -90), Vector3.one);
		}
		else if (direction == Vector3.left)
		{
			offset = Matrix4x4.TRS((Quaternion.Euler(-90, 0, 0) * (targetModel.Bounds.center + Vector3.forward * targetModel.Bounds.extents.z)) * -1, Quaternion.Euler(-90, 0, 0), Vector3.one);
		}
		else if (direction == Vector3.right)
		{
			offset = Matrix4x4.TRS((Quaternion.Euler(90, 0, 0) * (targetModel.Bounds.center + Vector3.back * targetModel.Bounds.extents.z)) * -1, Quaternion.Euler(90, 0, 0), Vector3.one);
		}

		Matrix4x4 invOffset = offset.inverse;

		// The model's own parts get the offset on the left, which moves the contents inside the
		// model.
		foreach (LDrawPart part in targetModel.SubLDrawPartsList)
		{
			translateABrick(part, offset * part.TransformMatrix);
		}

		// Every part that uses this model gets the inverse offset on the right, so in the world
		// the model looks the same as before.
		foreach (LDrawPart part in targetModel.SubscribedPartsSetForSubModel)
		{
			translateABrick(part, part.TransformMatrix * invOffset);
		}

		targetModel.notifyModified();
	}

	/// <summary>
	/// Method injection for the remaining dependencies; this runs after the constructor and before
	/// Initialize, which reads _preferences and _colorLibrary.
	/// </summary>
	[Inject]
	public void Init(
		Preferences preferences,
		Script.FlexibleElement.IAssemblyManager assemblyManager,
		IColliderDatabaseService colliderDatabaseService,
		IConnectivityDatabaseService connectivityDatabaseService,
		Script.PriviNex.Analytics.IStudioAnalyticsService studioAnalyticsService,
		TabbarManager tabbarManager,
		RenderManager renderManager,
		SelectionManager selectionManager,
		StudioPathInfoManager studioPathInfoManager,
		List<SolsaRio.ILDrawConverter> ldrawConverters,
		IStudioFileInfoService studioFileInfoService,
		IStudioVersionInfoService studioVersionInfoService,
		Script.Services.Mapping.IApplyPartRevisionService partRevisionService,
		LDrawPathLibrary ldrawPathLibrary,
		Script.Supports.IModelLibrary modelLibrary,
		Services.ISubmodelEditingServiceWithLDraw submodelEditingService)
	{
		_preferences = preferences;
		_colliderDatabaseService = colliderDatabaseService;
		_connectivityDatabaseService = connectivityDatabaseService;
		_assemblyManager = assemblyManager;
		_studioAnalyticsService = studioAnalyticsService;
		_tabbarManager = tabbarManager;
		_renderManager = renderManager;
		_selectionManager = selectionManager;
		_studioPathInfoManager = studioPathInfoManager;

		_ldrawConverters = ldrawConverters;
		_studioFileInfoService = studioFileInfoService;
		_studioVersionInfoService = studioVersionInfoService;
		_partRevisionService = partRevisionService;
		_ldrawPathLibrary = ldrawPathLibrary;
		_modelLibrary = modelLibrary;
		_submodelEditingService = submodelEditingService;
	}
	
	/// <summary>
	/// Used by the POV export methods to build exporters from a config.
	/// </summary>
	private readonly PovExporter_Factory _povExporterFactory;
	private readonly Studio.Application.Configuration.Path.IPovRayApplicationPaths _povRayApplicationPaths;

	/// <summary>
	/// Constructor injection of the core services; it also publishes the instance and hooks the
	/// palette handlers, so later assignments to BuildingPaletteColor are validated and persisted.
	/// </summary>
	public BelleMex(
		IColorLibrary colorLibrary,
		Script.Services.ColladaExport.IColladaExportService colladaExportService,
		Script.Services.ILoadedFileService loadedFileService,
		Script.Services.ILoadedFileServiceSetter loadedFileServiceSetter,
		PhysicsWriterMap physicsWriterMap,
		Services.IBrickModelFileLoader.Factory fileLoaderFactory,
		Script.Services.WantedLists.IPartOutService partOutService,
		ViewportsManager viewportsManager, 
		SignalBus signalBus,
		PovExporter_Factory povExporterFactory,
		Studio.Application.Configuration.Path.IPovRayApplicationPaths povRayApplicationPaths,
		ISystemInfoService systemInfoService,
		InstructionMaker.IStepItemDataService stepItemDataService,
		IPartInfoService partInfoService,
		Services.LDraw.Writer.ILDrawMpdFileWriter mpdFileWriter,
		Services.LDraw.ILDrawEmbeddingService embeddingService,
		Services.LDraw.ILDrawCopier ldrawCopier)
	{
		_colorLibrary = colorLibrary;
		_colladaExportService = colladaExportService;
		_loadedFileService = loadedFileService;
		_loadedFileServiceSetter = loadedFileServiceSetter;
		_physicsWriterMap = physicsWriterMap;
		_fileLoaderFactory = fileLoaderFactory;
		_partOutService = partOutService;
		_viewportsManager = viewportsManager;
		_signalBus = signalBus;
		_povExporterFactory = povExporterFactory;
		_povRayApplicationPaths = povRayApplicationPaths;
		_systemInfoService = systemInfoService;
		_stepItemDataService = stepItemDataService;
		_partInfoService = partInfoService;
		_mpdFileWriter = mpdFileWriter;
		_embeddingService = embeddingService;
		_ldrawCopier = ldrawCopier;
		// Published before Init and Initialize have run, so members that use injected fields are
		// not ready yet at this point.
		Instance = this;

		// The validation handler goes first, so a rejected value never reaches the persisting
		// handler.
		BuildingPaletteColor.ValueChanging += HandleBuildingPaletteColorChanging;
		BuildingPaletteColor.ValueChanged += HandleBuildingPaletteColorChanged;
	}

	public void Initialize()
	{
		// Restores the saved palette colour through the colour library; this assignment also runs
		// both handlers, so the code is written back and the change signal fires once at startup.
		var colorCode = _preferences.BelleMexConfig.PaletteColorCode;
		BuildingPaletteColor.Value = _colorLibrary.GetStudioColorForLDrawCode(colorCode);
	}

	/// <summary>
	/// Drops a FileFullyLoadedSignal subscription left by a CreateEmptyModel whose signal never
	/// arrived.
	/// </summary>
	public void Dispose()
	{
		_signalBus.TryUnsubscribe<FileFullyLoadedSignal>(OnFileFullyLoaded);
	}
	/// <summary>
	/// Clears the static handle in the late disposal phase, after ordinary disposal.
	/// </summary>
	public void LateDispose()
	{
		Instance = null;
	}
}
