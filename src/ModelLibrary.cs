/*
 * Caches parsed LDraw models by lowercased file name and loads missing ones on a dedicated worker
 * thread. IsModelLoaded is the entry point: it checks the open file's submodels and two caches
 * (regular and LOD1), and otherwise resolves a path in order: library part, current directory,
 * submodel palette data directory, the file's custom models, then "null.dat". It marks the name as
 * pending under syncRoot, queues the request and returns false. ProcessFileCallback later parses
 * the text, stores the model and clears the pending mark, so callers poll IsModelLoaded before
 * fetching with GetModelForFileName. Initialize subscribes to meta-info signals, and Dispose
 * unsubscribes and stops the worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Studio.Application.Configuration.Path;
using Studio.Application.Profiling;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Application.Utility;
using Studio.DataModel.LDraw;
using Services.LDraw.Reader;
using Zenject;
using Path = System.IO.Path;

/// <summary>
/// The constructor starts the worker thread and publishes the instance, so the library is usable
/// for lookups and load requests before Initialize runs.
/// </summary>
public class ModelLibrary : Script.Supports.IModelLibrary, IInitializable, IDisposable
{
    /// <summary>
    /// Static, so it is shared by every instance; it guards waitToLoadedLDrawModelsDic, a plain
    /// Dictionary that both caller threads and the loader callback read and write.
    /// </summary>
    private static object syncRoot = new object();

    /// <summary>
    /// Set to the most recently constructed instance.
    /// </summary>
    public static ModelLibrary Instance { get; private set; }

    private readonly Script.Services.ILoadedFileService _loadedFileService;
    private readonly IFileSystemService _fileSystemService;
    private readonly LDrawPathLibrary _ldrawPathLibrary;
    private readonly IPartInfoService _partInfoService;
    private readonly ILDrawModelReader _modelReader;
    private readonly SignalBus _signalBus;

    /// <summary>
    /// Makes terminate idempotent, so a direct call followed by Dispose stops the loader only once.
    /// </summary>
    private bool _isTerminated = false;

    /// <summary>
    /// LOD1 cache keyed by lowercased file name; when a part has no separate LOD1 file, the same
    /// model object is stored here and in loadedLDrawModelsDic.
    /// </summary>
    private ConcurrentDictionary<string, LDrawModel> loadedLDrawModelsDic_LOD1;
    /// <summary>
    /// Regular cache keyed by lowercased file name; GetModelForFileName and IsModelLoaded read it
    /// when useLOD1 is false.
    /// </summary>
    private ConcurrentDictionary<string, LDrawModel> loadedLDrawModelsDic;

    private StringLoader<ModelLoadRequestData> loaderThread;
    private Thread modelLoaderThread;
    /// <summary>
    /// Keys are names whose load is queued but not yet finished, and only the keys matter since
    /// every value is true; access happens under syncRoot.
    /// </summary>
    private Dictionary<string, bool> waitToLoadedLDrawModelsDic;

    /// <summary>
    /// The profiler markers only time sections and do not change behavior.
    /// </summary>
    static readonly Unity.Profiling.ProfilerMarker s_IsModelOptimizedMarker = new Unity.Profiling.ProfilerMarker("ModelLibrary.IsModelOptimized");
    static readonly Unity.Profiling.ProfilerMarker s_IsModelLoadedMarker = new Unity.Profiling.ProfilerMarker("ModelLibrary.IsModelLoaded");
    static readonly Unity.Profiling.ProfilerMarker s_GetModelForFileNameMarker = new Unity.Profiling.ProfilerMarker("ModelLibrary.GetModelForFileName");
    static readonly Unity.Profiling.ProfilerMarker s_DeterminePathMarker = new Unity.Profiling.ProfilerMarker("Determine Path");
    static readonly Unity.Profiling.ProfilerMarker s_CreateEmptyModelMarker = new Unity.Profiling.ProfilerMarker("Create Empty Model");
    static readonly Unity.Profiling.ProfilerMarker s_LoadLOD1Marker = new Unity.Profiling.ProfilerMarker("Load LOD1");
    static readonly Unity.Profiling.ProfilerMarker s_ExcludeExtensionMarker = new Unity.Profiling.ProfilerMarker("ModelLibrary.ExcludeExtension");
    static readonly Unity.Profiling.ProfilerMarker s_SplitIntoLinesMarker = new Unity.Profiling.ProfilerMarker("Split To Lines");
    static readonly Unity.Profiling.ProfilerMarker s_GetModelToLowerMarker = new Unity.Profiling.ProfilerMarker("GetModel ToLower");
    static readonly Unity.Profiling.ProfilerMarker s_IsModelLoadedToLowerMarker = new Unity.Profiling.ProfilerMarker("IsModelLoaded ToLower");
    static readonly Unity.Profiling.ProfilerMarker s_GetModelForFileNameDictLookupMarker = new Unity.Profiling.ProfilerMarker("GetModelForFileName Dict Lookup");
    static readonly Unity.Profiling.ProfilerMarker s_IsModelLoadedDictLookupMarker = new Unity.Profiling.ProfilerMarker("IsModelLoaded Dict Lookup");
    static readonly Unity.Profiling.ProfilerMarker s_LoadModelCallbackDictLookupMarker = new Unity.Profiling.ProfilerMarker("Load Model Callback Dict Lookup");

    public ModelLibrary(
        Script.Services.ILoadedFileService loadedFileService,
        IFileSystemService fileSystemService,
        LDrawPathLibrary ldrawPathLibrary,
        IPartInfoService partInfoService,
        ILDrawModelReader modelReader,
        SignalBus signalBus)
    {
        _loadedFileService = loadedFileService;
        _fileSystemService = fileSystemService;
        _ldrawPathLibrary = ldrawPathLibrary;
        _partInfoService = partInfoService;
        _modelReader = modelReader;
        _signalBus = signalBus;

        loadedLDrawModelsDic = new ConcurrentDictionary<string, LDrawModel>();
        loadedLDrawModelsDic_LOD1 = new ConcurrentDictionary<string, LDrawModel>();
        waitToLoadedLDrawModelsDic = new Dictionary<string, bool>();

        // The loader is given ProcessFileCallback, which receives each queued request along with
        // the text read for its path.
        loaderThread = new StringLoader<ModelLoadRequestData>(ProcessFileCallback);

        // The loader's doWork runs on this thread from construction until terminate.
        modelLoaderThread = new Thread(new ThreadStart(loaderThread.doWork));
        modelLoaderThread.Name = "Model Loader";
        modelLoaderThread.Start();

        Instance = this;
    }

    public void Initialize()
    {
        _signalBus.Subscribe<BrickMetaInfoUpdatedSignal>(HandleBrickMetaInfoChanged);
    }

    public void Dispose()
    {
        _signalBus.Unsubscribe<BrickMetaInfoUpdatedSignal>(HandleBrickMetaInfoChanged);

        // Unsubscribing first keeps signal handlers from running against a library whose loader is
        // stopping.
        terminate();
    }

    public void AddModelToLOD1Library(string modelFileName, LDrawModel model) 
    {
        // The key is stored exactly as passed and an existing key is kept, while lookups lowercase
        // the name, so only a lowercase key is found later.
        loadedLDrawModelsDic_LOD1.TryAdd(modelFileName, model);
    }

    public void terminate()
    {
        if (_isTerminated)
            return;

        _isTerminated = true;

        // The loader is told to stop before the abort attempt, so its loop can end even where
        // Abort is unsupported.
        loaderThread.terminate();
        try
        {
            modelLoaderThread.Abort();
        }
        catch (PlatformNotSupportedException)
        {
            // .NET refuses Thread.Abort; the loader, told to stop above, ends its loop by itself.
        }
    }

    /// <summary>
    /// Carries the path resolution that IsModelLoaded made across to ProcessFileCallback, because
    /// the callback cannot recompute it.
    /// </summary>
    struct ModelLoadRequestData
    {
        public string Key;
        public string Path;
        public string PathLOD1;

        public string ModelFileName;
        public bool IsModelInCurrentFolderPath;
        public bool UseLOD1;
        public bool IsNullModel;
        public bool IsModelInSubmodelPaletteDataPath;
    }

    /// <summary>
    /// Returns true only for a name without path separators that is not yet used by a submodel or
    /// custom model of the open file, or by a library part.
    /// </summary>
    public bool isNewFileName(string filename)
    {
        // One Replace pass is not enough: three spaces become two, because matches do not overlap,
        // so the loop repeats until no double space is left.
        while (filename.Contains("  "))
        {
            filename = filename.Replace("  ", " ");
        }

        if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(filename.Trim()))
        {
            return false;
        }

        // Names with a slash or backslash would point into directories, so they are rejected.
        if (filename.Contains("/") || filename.Contains("\\"))
        {
            return false;
        }

        // The round trip through UTF-8 turns unpaired surrogate characters into the replacement
        // character before the lookups run.
        filename = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(filename));

        // The dictionaries are keyed in lowercase, so each lookup lowercases the name.
        if (_loadedFileService.LoadedFile?.SubmodelDictionary.ContainsKey(filename.ToLower()) ?? false)
            return false;

        if (_loadedFileService.LoadedFile?.CustomModelDic.ContainsKey(filename.ToLower()) ?? false)
            return false;

        if (_ldrawPathLibrary.GetPartPath(filename.ToLower()) != null)
            return false;

        return true;
    }

    /**
     * return LDrawModel or NULL
     */
    public LDrawModel GetModelForFileName(string modelFileName, bool useLOD1 = false)
    {
        // This is a lookup only and never queues a load; callers first make sure IsModelLoaded has
        // returned true.
        using (s_GetModelForFileNameMarker.Auto())
        {
            if (modelFileName == null)
            {
                return null;
            }

            string lowerCaseFileName;
            using (s_GetModelToLowerMarker.Auto())
            {
                lowerCaseFileName = modelFileName.ToLower();
            }

            using (s_GetModelForFileNameDictLookupMarker.Auto())
            {
                // Submodels of the open file take precedence over the caches and custom models,
                // whatever useLOD1 is.
                if (_loadedFileService.LoadedFile?.SubmodelDictionary.TryGetValue(lowerCaseFileName, out LDrawModel model) ?? false)
                {
                    return model;
                }

                // Only the cache matching useLOD1 is searched, so a model cached just for the
                // other level is not returned.
                if ((useLOD1 ? loadedLDrawModelsDic_LOD1 : loadedLDrawModelsDic).TryGetValue(lowerCaseFileName, out model))
                {
                    return model;
                }

                // Custom models are checked last, because IsModelLoaded counts them as located
                // without storing them in either cache.
                if (_loadedFileService.LoadedFile?.CustomModelDic.TryGetValue(lowerCaseFileName, out model) ?? false)
                {
                    return model;
                }
            }

            return null;
        }
    }

    private void ClearModelDictionary(ConcurrentDictionary<string, LDrawModel> dictionary)
    {
        // Each model is disposed before the entries are removed, because after Clear the cache no
        // longer holds the references.
        foreach (LDrawModel model in dictionary.Values)
        {
            model.Dispose();
        }

        dictionary.Clear();
    }

    /// <summary>
    /// Empties both caches; custom models stay in the open file and only their cached data is
    /// released, and the file's submodels are not touched.
    /// </summary>
    public void ClearModelLibrary()
    {
        ClearModelDictionary(loadedLDrawModelsDic);
        ClearModelDictionary(loadedLDrawModelsDic_LOD1);

        if (_loadedFileService.LoadedFile == null)
            return;

        foreach (var model in _loadedFileService.LoadedFile.CustomModelDic)
        {
            model.Value.DisposeCachedData();
        }
    }

    /**
     * Assign part's LDrawModel reference.
     * MPD가 포함된 LDR 로딩시에 해당 파일이 before loading, 즉 해당 파일의 모델을 로딩하기 전에 MPD에 정의된 모델을 로딩해야 하기 때문에
     * 파일로부터 모두 로딩이 끝난 후, 호출해 줘야 한다.
     * @param LDrawModel model
     */
    public void AssignPartModelReferencesFromLibrary(LDrawModel model)
    {
        // Only parts with no model assigned, a part name and a finished load get linked. Passing
        // false for createNullModel means no placeholder is made, but a name with a resolvable
        // path still gets queued, so a later call can link it.
        foreach (var step in model.Steps)
        {
            foreach (var primitive in step.SubPrimitives.OfType<LDrawPart>())
            {
                //Only check if the model has finished loading.
                if (primitive.ModelWithoutCacheReval == null && !string.IsNullOrEmpty(primitive.PartName) && IsModelLoaded(primitive.PartName, primitive.useLOD1, false))
                {
                    primitive.Model = GetModelForFileName(primitive.PartName, primitive.useLOD1);
                }
            }
        }
    }

    /// <summary>
    /// Applies the single-model overload to every submodel of the file.
    /// </summary>
    public void AssignPartModelReferencesFromLibrary(LDrawFile file)
    {
        foreach (var subModel in file.SubModels)
        {
            AssignPartModelReferencesFromLibrary(subModel);
        }
    }

    /// <summary>
    /// Reads the file synchronously on the calling thread and returns the result without touching
    /// any cache or the pending set. The path lookups use the name as passed, not lowercased.
    /// </summary>
    public LDrawModel GetModelForFileNameReload(string modelFileName, bool useLOD1)
    {
        string path = _ldrawPathLibrary.GetPartPath(modelFileName);
        // The LOD1 path is kept even when the regular path comes from the current or palette
        // directory, so with useLOD1 a library LOD1 file still wins.
        string path_lod1 = _ldrawPathLibrary.GetPartPath(modelFileName, true);

        bool blNeedSearch = false;

        if (string.IsNullOrEmpty(path))
            path = _ldrawPathLibrary.GetPartPathInCurrentDirectory(modelFileName);

        // If model is still not found, try searching in submodel palette data directory
        if (string.IsNullOrEmpty(path))
        {
            path = _ldrawPathLibrary.GetPartPathInSubmodelPaletteDataDirectory(modelFileName);
            // blNeedSearch records that the file came from the palette directory, so the model is
            // marked as a submodel of type ExtraSubmodelPaletteData below.
            blNeedSearch = true;
        }

        if (useLOD1 && path_lod1 != null)
            path = path_lod1;

        // A missing path, a missing file, or a reader that returns null all fall through to the
        // placeholder below.
        if (path != null && _fileSystemService.FileExists(path))
        {
            using Stream fileStream = _fileSystemService.GetFileStream(path);
            using StreamReader streamReader = new StreamReader(fileStream);

            var readingState = new BufferedReadingState(streamReader);
            var model = _modelReader.Read(ref readingState, modelFileName, new LDrawModelReadOptions {UseLOD1 = useLOD1});

            if (model != null)
            {
                model.FileName = modelFileName;
                model.ModelType = _ldrawPathLibrary.GetPathType(modelFileName);

                if (blNeedSearch)
                {
                    model.IsSubModel = true;
                    model.ModelType = LDrawPathType.ExtraSubmodelPaletteData;
                }

                return model;
            }
        }

        // The placeholder has one empty step and is named after the requested file; it is returned
        // but not cached, so every call builds a new one.
        LDrawModel nullModel = new LDrawModel()
        {
            useLOD1 = useLOD1,
        };
        nullModel.isNullModel = true;
        nullModel.IsParsed = true;
        nullModel.IsSubModel = false;
        nullModel.Description = nullModel.ModelName = modelFileName;
        nullModel.FileName = nullModel.ModelName;
        nullModel.ldrawModelName = nullModel.ModelName;
        nullModel.ModelNameWOExt = ExcludeExtension(modelFileName);
        nullModel.addStep(new LDrawStep());
        return nullModel;
    }

    /**
     * createNullModel: if this model is not found then load "null.dat" instead of passed modelFileName.
     */
    public bool IsModelLoaded(string modelFileName, bool useLOD1 = false, bool createNullModel = true)
    {
        // Returns true only once the model is found and fully loaded. Otherwise it may queue a
        // load and return false. Example: the first call for "3001.dat" resolves a library path,
        // marks it pending, queues it and returns false. Later calls return false at the pending
        // check until the callback caches it. After that the cache lookup succeeds and the result
        // is IsFullyLoaded.
        using (s_IsModelLoadedMarker.Auto())
        {
            if (modelFileName == null)
            {
                return false;
            }

            string lowerCaseFileName;
            using (s_IsModelLoadedToLowerMarker.Auto())
            {
                lowerCaseFileName = modelFileName.ToLower();
            }

            bool bLocated = false;
            using (s_IsModelLoadedDictLookupMarker.Auto())
            {
                if (_loadedFileService.LoadedFile?.SubmodelDictionary.ContainsKey(lowerCaseFileName) ?? false)
                    bLocated = true;
                else if (useLOD1 && loadedLDrawModelsDic_LOD1.ContainsKey(lowerCaseFileName))
                    bLocated = true;
                else if (!useLOD1 && loadedLDrawModelsDic.ContainsKey(lowerCaseFileName))
                    bLocated = true;
            }

            if (!bLocated)
            {

                using (s_DeterminePathMarker.Auto())
                {
                    string path;
                    string path_lod1;

                    // This early pending check skips the path resolution for a name already
                    // queued.
                    lock (syncRoot)
                    {
                        using (s_IsModelLoadedDictLookupMarker.Auto())
                        {
                            //Check if the file is loaded (in progress)
                            if (waitToLoadedLDrawModelsDic.ContainsKey(lowerCaseFileName))
                                return false;
                        }
                    }
                    path = _ldrawPathLibrary.GetPartPath(lowerCaseFileName);
                    path_lod1 = _ldrawPathLibrary.GetPartPath(lowerCaseFileName, true);
                    bool blIsModelInCurrentFolderPath = false;
                    bool blIsNullModel = false;

                    // A model from the current directory has no LOD1 file, so path_lod1 is cleared
                    // and the regular file is read even when useLOD1 is set.
                    if (string.IsNullOrEmpty(path))
                    {
                        blIsModelInCurrentFolderPath = true;
                        path = _ldrawPathLibrary.GetPartPathInCurrentDirectory(lowerCaseFileName);
                        path_lod1 = null;
                    }
                    bool blIsModelInSubmodelPaletteDataPath = false;
                    // If model is still not found, try searching in submodel palette data directory
                    if (string.IsNullOrEmpty(path))
                    {
                        blIsModelInCurrentFolderPath = false;
                        blIsModelInSubmodelPaletteDataPath = true;

                        path = _ldrawPathLibrary.GetPartPathInSubmodelPaletteDataDirectory(lowerCaseFileName);
                        path_lod1 = null;
                    }

                    if (string.IsNullOrEmpty(path))
                    {
                        blIsModelInSubmodelPaletteDataPath = false;

                        bool customModelFound;
                        using (s_IsModelLoadedDictLookupMarker.Auto())
                        {
                            customModelFound = _loadedFileService.LoadedFile?.CustomModelDic.ContainsKey(lowerCaseFileName) ?? false;
                        }
                        // A custom model is located without queuing: path stays null, so control
                        // reaches the final lookup, and GetModelForFileName finds it in
                        // CustomModelDic.
                        if (customModelFound)
                        {
                            bLocated = true;
                            path = null;
                            path_lod1 = null;
                        }
                        else
                        {
                            // With createNullModel false, an unresolvable name returns false and
                            // nothing is queued or cached.
                            if (!createNullModel)
                                return false;

                            blIsModelInCurrentFolderPath = false;
                            blIsNullModel = true;
                            // "null.dat" is read in place of the missing file, but the request
                            // keeps the requested name as key, so the placeholder is cached under
                            // that name with IsNullModel set.
                            path = _ldrawPathLibrary.GetPartPath("null.dat");
                            path_lod1 = _ldrawPathLibrary.GetPartPath("null.dat", true);
                            using (SharedProfilerMarkers.DebugLogMarker.Auto())
                            {
                                UnityEngine.Debug.Log($"{lowerCaseFileName}=>{path}");
                            }
                        }

                    }

                    if (useLOD1 && path_lod1 != null)
                        path = path_lod1;

                    if (path != null)
                    {

                        // The pending check is repeated inside the same lock as the Add, because
                        // another thread may have queued the name since the first check; this
                        // makes check and insert one step and avoids a duplicate-key exception.
                        lock (syncRoot)
                        {
                            using (s_IsModelLoadedDictLookupMarker.Auto())
                            {
                                if (waitToLoadedLDrawModelsDic.ContainsKey(lowerCaseFileName))
                                    return false;

                                waitToLoadedLDrawModelsDic.Add(lowerCaseFileName, true);
                            }
                        }
                        loaderThread.readAllLines(path, new ModelLoadRequestData
                            {
                                Key = lowerCaseFileName,
                                Path = path,
                                PathLOD1 = path_lod1,
                                ModelFileName = modelFileName,
                                IsModelInCurrentFolderPath = blIsModelInCurrentFolderPath,
                                UseLOD1 = useLOD1,
                                IsNullModel = blIsNullModel,
                                IsModelInSubmodelPaletteDataPath = blIsModelInSubmodelPaletteDataPath
                            }
                        );
                        // Loading finishes on the worker thread, so the caller sees false until
                        // the callback has cached the model.
                        return false;
                    }

                }
            }

            // Reached when nothing was located and no path was resolved, not even for "null.dat".
            if (!bLocated)
            {
                //fallback for wierd situation like no folder path.
                if (!createNullModel)
                    return false;

                using (s_CreateEmptyModelMarker.Auto())
                {
                    LDrawModel nullModel = new LDrawModel();
                    nullModel.isNullModel = true;
                    nullModel.useLOD1 = useLOD1;
                    nullModel.IsParsed = true;
                    nullModel.IsSubModel = false;
                    nullModel.Description = nullModel.ModelName = lowerCaseFileName;
                    nullModel.FileName = nullModel.ModelName;
                    nullModel.ldrawModelName = nullModel.ModelName;
                    nullModel.ModelNameWOExt = ExcludeExtension(lowerCaseFileName);
                    nullModel.IsFlattened = true;
                    nullModel.addStep(new LDrawStep());

                    using (s_IsModelLoadedDictLookupMarker.Auto())
                    {
                        // The placeholder goes into both caches, so later calls at either level
                        // find it and return without resolving paths again.
                        loadedLDrawModelsDic.TryAdd(lowerCaseFileName, nullModel);
                        loadedLDrawModelsDic_LOD1.TryAdd(lowerCaseFileName, nullModel);
                    }

                    return true;
                }
            }

            using (s_LoadLOD1Marker.Auto())
            {
                LDrawModel model = GetModelForFileName(modelFileName, useLOD1);
                if (model == null)
                {
                    return false;
                }

                // A model that records an OriginalFilename counts as loaded only when the model
                // for that original name is loaded too; the recursive call may queue that load.
                if (!String.IsNullOrEmpty(model.OriginalFilename))
                    return IsModelLoaded(model.OriginalFilename, false) && model.IsFullyLoaded; //여기서 false를 줘야 한다. 불러온 모델이 LOD1이어도 원본 모델을 확인해야 하기 때문.
                else
                    return model.IsFullyLoaded;
            }
        }
    }

    private void HandleBrickMetaInfoChanged(BrickMetaInfoUpdatedSignal signal)
    {
        // The signal's item number is lowercased and mapped to an LDraw item number; without a
        // mapping nothing is notified.
        string ldrawItemNo = _partInfoService.GetFirstMappingInfoFromBLItemNo(signal.BLItemNo.ToLower())?.LDrawItemNo;
        if (string.IsNullOrEmpty(ldrawItemNo))
        {
            return;
        }

        // Only the regular cache is consulted and no load is started, so a model that is not
        // loaded gets no notification.
        LDrawModel model = GetModelForFileName(ldrawItemNo);
        model?.NotifyMetaInfoModified(signal.IsPrice);
    }

    /// <summary>
    /// Handles one finished request and always removes its name from the pending set, so
    /// IsModelLoaded can find the model or requeue it.
    /// </summary>
    private void ProcessFileCallback(in ModelLoadRequestData request, string data)
    {
        string lowerCaseFileName = request.Key;
        string path = request.Path;
        string path_lod1 = request.PathLOD1;
        string modelFileName = request.ModelFileName;
        bool useLOD1 = request.UseLOD1;
        bool blIsModelInCurrentFolderPath = request.IsModelInCurrentFolderPath;
        bool blIsNullModel = request.IsNullModel;
        bool blIsModelInSubmodelPaletteDataPath = request.IsModelInSubmodelPaletteDataPath;

        LDrawModel ldrawModel = null;

        // When data is null, the request is answered with an empty placeholder cached at both
        // levels.
        if (data != null)
        {
            using (StringReader reader = new StringReader(data))
            {
                var readingState = new BufferedReadingState(reader);
                ldrawModel = _modelReader.Read(ref readingState, options: new LDrawModelReadOptions { UseLOD1 = useLOD1 });
            }
        }
        else
        {
            ldrawModel = new LDrawModel();
            ldrawModel.useLOD1 = useLOD1;
            ldrawModel.isNullModel = true;
            ldrawModel.IsParsed = true;
            ldrawModel.IsSubModel = false;
            ldrawModel.Description = ldrawModel.ModelName = lowerCaseFileName;
            ldrawModel.FileName = ldrawModel.ModelName;
            ldrawModel.ldrawModelName = ldrawModel.ModelName;
            ldrawModel.ModelNameWOExt = ExcludeExtension(lowerCaseFileName);
            ldrawModel.addStep(new LDrawStep());

            using (s_LoadModelCallbackDictLookupMarker.Auto())
            {
                loadedLDrawModelsDic.TryAdd(lowerCaseFileName, ldrawModel);
                loadedLDrawModelsDic_LOD1.TryAdd(lowerCaseFileName, ldrawModel);

                lock (syncRoot)
                    waitToLoadedLDrawModelsDic.Remove(lowerCaseFileName);
            }

            return;
        }

        if (ldrawModel != null)
        {
            // A .ldr file found next to the open file becomes one of that file's submodels; this
            // step uses LoadedFile without a null check.
            if (blIsModelInCurrentFolderPath && path.EndsWith(".ldr"))
            {
                ldrawModel.IsSubModel = true;
                _loadedFileService.LoadedFile.AddSubModel(ldrawModel);
            }

            ldrawModel.FileName = modelFileName;
            // The type comes from the requested name; a palette-directory origin overrides it
            // below.
            ldrawModel.ModelType = _ldrawPathLibrary.GetPathType(modelFileName);
            ldrawModel.isNullModel = blIsNullModel;

            // The full path is compared so that relative paths under the custom parts directory
            // still count as custom models.
            if (Path.GetFullPath(path).StartsWith(StudioPathInfoManager.Instance.CustomPartsDir))
                ldrawModel.IsCustomModel = true;

            if (blIsModelInSubmodelPaletteDataPath)
            {
                ldrawModel.IsSubModel = true;
                ldrawModel.ModelType = LDrawPathType.ExtraSubmodelPaletteData;
            }

            if (!blIsNullModel)
            {
                // Part info is looked up by the original file name when the model records one, so
                // a derived model shares the original's mapping.
                if(!string.IsNullOrEmpty(ldrawModel.OriginalFilename))
                {
                    var partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(ldrawModel.OriginalFilename);
                    ldrawModel.PartInfo = partInfo;
                }
                else
                {
                    var partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(ldrawModel.FileName);
                    ldrawModel.PartInfo = partInfo;
                }
            }

            // Without a separate LOD1 file, the one model serves both levels and goes into both
            // caches; both branches store the same model in both caches.
            if (path_lod1 == null)
            {
                // .ldr models found in the current folder are not cached here, because the
                // submodel dictionary of the loaded file now holds them.
                if (!blIsModelInCurrentFolderPath || !path.EndsWith(".ldr"))
                {
                    if (useLOD1)
                    {
                        loadedLDrawModelsDic_LOD1.TryAdd(lowerCaseFileName, ldrawModel);
                        loadedLDrawModelsDic.TryAdd(lowerCaseFileName, ldrawModel);
                    }
                    else
                    {
                        loadedLDrawModelsDic_LOD1.TryAdd(lowerCaseFileName, ldrawModel);
                        loadedLDrawModelsDic.TryAdd(lowerCaseFileName, ldrawModel);
                    }
                }
            }
            else
            {
                // With a separate LOD1 file, the model is cached only at the requested level, so a
                // request at the other level loads its own file.
                if (!blIsModelInCurrentFolderPath)
                {
                    if (!useLOD1)
                    {
                        loadedLDrawModelsDic.TryAdd(lowerCaseFileName, ldrawModel);
                    }
                    else
                    {
                        loadedLDrawModelsDic_LOD1.TryAdd(lowerCaseFileName, ldrawModel);
                    }
                }
            }

            lock (syncRoot)
                waitToLoadedLDrawModelsDic.Remove(lowerCaseFileName);
        }
        else //data could not be loaded ===> force "null.dat"
        {
            ldrawModel = new LDrawModel();
            ldrawModel.isNullModel = true;
            ldrawModel.IsParsed = true;
            ldrawModel.IsSubModel = false;
            ldrawModel.Description = ldrawModel.ModelName = lowerCaseFileName;
            ldrawModel.FileName = ldrawModel.ModelName;
            ldrawModel.ldrawModelName = ldrawModel.ModelName;
            ldrawModel.ModelNameWOExt = ExcludeExtension(lowerCaseFileName);
            ldrawModel.addStep(new LDrawStep());

            loadedLDrawModelsDic.TryAdd(lowerCaseFileName, ldrawModel);
            loadedLDrawModelsDic_LOD1.TryAdd(lowerCaseFileName, ldrawModel);

            lock (syncRoot)
                waitToLoadedLDrawModelsDic.Remove(lowerCaseFileName);
        }
    }

    /// <summary>
    /// Cuts at the last dot: "3001.dat" gives "3001", "a.b.dat" gives "a.b", and a name without a
    /// dot is returned unchanged.
    /// </summary>
    private static string ExcludeExtension(string fileName)
    {
        using (s_ExcludeExtensionMarker.Auto())
        {
            return fileName.Contains(".") ? fileName.Substring(0, fileName.LastIndexOf(".")) : fileName;
        }
    }
}
