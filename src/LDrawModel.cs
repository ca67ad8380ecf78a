/*
 * Holds one LDraw model in memory: its ordered steps of primitives, its cached mesh arrays,
 * optional custom Unity meshes, and lazily computed facts such as bounds, sub-part lists and load
 * state. Loading is checked in three layers, IsFullyLoaded, then IsFullyLoadedWithPhysicalInfo,
 * then IsFullyLoadedWithMetaInfo; each layer needs the one before it and latches once it reports
 * true. Steps are edited through addStep, removeStep and insertStep, and notifyModified drops the
 * bounds and sub-part caches so the next property read rebuilds them. Parts that use this model
 * register through Subscribe and SubscribeForSubModel, and Dispose detaches them before it
 * releases the cached meshes and raises Disposed.
 */
using System;
using System.Collections.Generic;
using Studio.Connectivity;
using Studio.DataModel;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using Services.LDraw;
using UnityEngine;
using Unity.Profiling;
using Studio.Application.Profiling;
using Studio.Application.Services.Physics;
using Studio.Application.Services.Backend;

/// <summary>
/// Corresponds to a ldraw file.
/// </summary>
public class LDrawModel : IDisposable
{
    /// <summary>
    /// Serializes the child-load scan inside IsFullyLoaded, including its writes to isFullyLoaded,
    /// HasTextureChild and HasSubModelChild; no other member in this class takes this lock.
    /// </summary>
    readonly object syncRoot = new object();

    public const int MaxVertexCount = 60000;
    public const int MaxVertexCountForArray = 65000;
    public const float VECTOR_MERGE_DOT_VALUE = 0.895f;

    /// <summary>
    /// Starts as a model with no steps that is neither flattened nor a submodel. fileName,
    /// modelName and ModelNameWOExt share one default text, and fileNameLower is set here because
    /// the FileName setter is bypassed.
    /// </summary>
    public LDrawModel()
    {
        steps = new List<LDrawStep>();
        IsFlattened = false;
        IsSubModel = false;

        modelName = ModelNameWOExt = fileName = "Untitled Model";
        description = modelName;
        fileNameLower = fileName.ToLower();
    }

    public static long t = 0;

    /// <summary>
    /// The eight corners of cachedBounds in the order updateBounds fills them: indices 0-3 lie on
    /// the min-y face and 4-7 on the max-y face. getBounds transforms each of these corners.
    /// </summary>
    Vector3[] boundsVertices;

    /// <summary>
    /// Valid only while isValidBounds is true; notifyModified clears that flag so that Bounds and
    /// GetBoundsVertices recompute it.
    /// </summary>
    Bounds cachedBounds;

    /// <summary>
    /// Lazily built flattening of user-level submodel contents, filled by
    /// buildRecursiveSubPartsInUserLevelSubModel. The list keeps traversal order and duplicates,
    /// while the set keeps each part once.
    /// </summary>
    List<LDrawPart> cachedRecursiveSubPartInUserLevelSubModelList;
    HashSet<LDrawPart> cachedRecursiveSubPartInUserLevelSubModelSet;
    /// <summary>
    /// Lazily built flattening of everything rendered as a submodel, filled by
    /// buildRecursiveSubParts with the same list and set split.
    /// </summary>
    List<LDrawPart> cachedRecursiveSubPartList;
    HashSet<LDrawPart> cachedRecursiveSubPartSet;

    /// <summary>
    /// Direct LDrawPart children across all steps, built on the first read of SubLDrawPartsList and
    /// reset by notifyModified.
    /// </summary>
    List<LDrawPart> cachedSubLDrawPartList;

    public List<IConnectivity> ControlPointConnForFlexiblePart;

    public readonly HashSet<int> LockedControlPointIndexSet = new HashSet<int>();

    public List<Vector3> ControlPointPositionForFlexiblePart;

    public float ControlPointUnitLength = -1;

    string description;

    /// <summary>
    /// Lower-cased copy of description, built on demand; the Description setter sets it to null to
    /// mark it stale.
    /// </summary>
    string descriptionLowerCase;
    public string CustomBLItemNo { get; set; }

    /// <summary>
    /// Setting this to true also sets IsCustomModel; setting it to false leaves IsCustomModel as it
    /// was.
    /// </summary>
    public bool IsCustomModelInIO
    {
        get => m_IsCustomModelInIO;
        set
        {
            m_IsCustomModelInIO = value;
            if (value)
            {
                IsCustomModel = true;
            }
        }
    }

    public bool IsCustomModel { get; set; }

    string fileName;

    string fileNameLower;

    int firstNonHeaderIndex = -1;

    public bool forcedMeshSmooth = false;

    public bool isDividedModel = false;

    /// <summary>
    /// Latch for IsFullyLoaded: once a scan finds every child loaded it stays true until
    /// DisposeCachedData or InvalidateSubPartsModel resets it.
    /// </summary>
    bool isFullyLoaded = false;

    /// <summary>
    /// Latches for the meta and physical load checks; they are set only on success and nothing in
    /// this class resets them.
    /// </summary>
    bool isFullyLoadedWithMetaInfo = false;

    bool isFullyLoadedWithPhysicalInfo = false;

    /// <summary>
    /// Set by updateBounds when the computed bounds have zero size; nothing in this class clears
    /// it.
    /// </summary>
    public bool isNullModel = false;

    /// <summary>
    /// Raw flag written by the IsSubModel setter. IsSavedAsSubModel and ContainsSubPart read it
    /// directly, so unlike IsSubModel they also count generated-mesh models.
    /// </summary>
    public bool isSubModel;

    public bool IsRedData = false;

    bool isValidBounds;

    public string ldrawModelName;

    bool m_IsCustomModelInIO = false;

    string m_originalFileName;

    PartInfo m_partInfo;

    string modelName;

    /// <summary>
    /// Kept in step with m_originalFileName by the OriginalFilename setter, and used first by the
    /// PartInfo lookup.
    /// </summary>
    string originalFileNameLower;

    /// <summary>
    /// Ordered steps whose SubPrimitives hold parts and geometry. Mutate them through addStep,
    /// removeStep or insertStep so that ParentModel, LastStep, the step-index flag and
    /// m_totalBricks stay in step.
    /// </summary>
    List<LDrawStep> steps;

    public LDrawPart SubPartForFlexibleMesh;

    public List<LDrawPart> subPartsForDividingVertex;
    /// <summary>
    /// Passed to ModelLibrary when IsFullyLoaded checks and fetches child models, so the child
    /// lookups use this model's LOD choice.
    /// </summary>
    public bool useLOD1;

    public bool IsFlattened { get; set; }
    public Vector3[] FaceVertices { get; set; }
    public Vector3[] FaceNormals { get; set; }
    public Vector2[] FaceUVs { get; set; }
    public int[] FaceIndices { get; set; }

    public Vector3[] ColoredFaceVertices { get; set; }
    public Vector3[] ColoredFaceNormals { get; set; }
    public int[] ColoredFaceColorIds { get; set; }
    public int[] ColoredFaceIndices { get; set; }

    public Vector3[] EdgeVertices { get; set; }
    public int[] EdgeIndices { get; set; }

    /// <summary>
    /// Supplied by SetCustomMeshes. This model destroys a previous mesh when a different one
    /// replaces it, and destroys all three in DisposeCachedData.
    /// </summary>
    public Mesh CustomMeshForFace { get; private set; }
    public Mesh CustomMeshForEdge { get; private set; }
    public Mesh CustomMeshForCollider { get; private set; }
    /// <summary>
    /// Raised by NotifyCustomMeshModified before notifyModified invalidates the caches.
    /// </summary>
    public event Action<LDrawModel> CustomMeshChanged;

    public event Action<LDrawModel> Disposed;
    /// <summary>
    /// Raised at the end of DisposeCachedData, after the custom meshes are destroyed and the load
    /// latch is reset; Dispose raises it before Disposed.
    /// </summary>
    public event Action<LDrawModel> CachedDataDisposed;

    /// <summary>
    /// Cached Volume; a negative value means not yet computed. Nothing in this class resets it, so
    /// it keeps its first Bounds-derived value after notifyModified.
    /// </summary>
    float _cachedVolumn = -1;
    /// <summary>
    /// Parts using this model, managed by Subscribe and Unsubscribe; Dispose clears each part's
    /// model reference without notification and empties the set.
    /// </summary>
    HashSet<LDrawPart> _subscribedPartSet = new HashSet<LDrawPart>();
    /// <summary>
    /// Parts that place this model as a submodel instance. It is used to count live instances and
    /// to push FileName renames into each part's PartName.
    /// </summary>
    HashSet<LDrawPart> _subscribedPartSetForSubModel = new HashSet<LDrawPart>();

    /// <summary>
    /// Filled lazily by IsFullyLoadedWithPhysicalInfo while still null, from the connectivity
    /// database for fileName.
    /// </summary>
    public List<IConnectivity> ConnectivityList { get; set; }
    public List<ICollider> ColliderList { get; set; }
    /// <summary>
    /// A non-null atlas makes IsRenderedAsSubModel false, and the IsFullyLoaded scan of a parent
    /// model sets HasTextureChild.
    /// </summary>
    public LDrawTextureAtlas Atlas { get; set; }
    /// <summary>
    /// addStep, insertStep and removeStep keep this on the final step of the list.
    /// </summary>
    public LDrawStep LastStep { get; set; }

    /// <summary>
    /// Resolved lazily for models whose raw submodel flag is off, using the lower-cased original
    /// file name when one is set and the current file name otherwise. A null lookup result is not
    /// cached, so the lookup repeats on every read; a submodel returns only what was assigned.
    /// </summary>
    public PartInfo PartInfo
    {
        get
        {
            if (!isSubModel && m_partInfo == null)
            {
                if (!string.IsNullOrEmpty(originalFileNameLower))
                {
                    m_partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDrawLower(originalFileNameLower);
                }
                else
                {
                    m_partInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDrawLower(fileNameLower);
                }
            }

            return m_partInfo;
        }

        set => m_partInfo = value;
    }

    public bool IsAlternative { get; set; } = false;
    public bool IsBLItem { get; set; } = false;

    /// <summary>
    /// The setter also refreshes originalFileNameLower; a null value leaves both fields null.
    /// </summary>
    public string OriginalFilename
    {
        get => m_originalFileName;
        set
        {
            m_originalFileName = value;
            originalFileNameLower = m_originalFileName?.ToLower();
        }
    }

    /// <summary>
    /// Prefers the original name over fileName, and an empty original name counts as absent.
    /// </summary>
    public string OriginalFilenameIfExist
    {
        get
        {
            if (!string.IsNullOrEmpty(m_originalFileName))
            {
                return m_originalFileName;
            }

            return fileName;

        }
    }

    public string OriginalFilenameLower => originalFileNameLower;

    // 1스터드 짜리 브릭도 기본 조각을 활용할 필요가 없는 경우 이를 체크하여 skip하기 위해 필요.
    public bool IsUsingSubBrickControl { get; set; } = false;

    /// <summary>
    /// Returns false when PartInfo cannot be resolved; reading it may trigger the lazy lookup in
    /// PartInfo.
    /// </summary>
    public bool IsFlexibleBrick
    {
        get
        {
            if (PartInfo == null)
            {
                return false;
            }

            return PartInfo.IsFlexible;
        }
    }

    /// <summary>
    /// A flexible brick counts as flexed as soon as OriginalFilename is non-empty.
    /// </summary>
    public bool IsFlexedFlexibleBrick => IsFlexibleBrick && !string.IsNullOrEmpty(OriginalFilename);

    public bool IsModifiedFlexibleOrAssemblyBrick => (IsFlexibleBrick || IsAssembly) && !string.IsNullOrEmpty(OriginalFilename);

    /// <summary>
    /// Raw cached count, with -1 meaning unknown. It is stored by the TotalBricks setter or by
    /// GetLoadProgress for user-level submodels, and reset to -1 by step edits and notifyModified.
    /// </summary>
    public int TotalBricksWithoutCalculation => m_totalBricks;

    /// <summary>
    /// Returns the cached count when one is stored. Otherwise a model that is not fully loaded, or
    /// not rendered as a submodel, counts as 1 brick, and a loaded submodel asks GetLoadProgress
    /// for its total.
    /// </summary>
    public int TotalBricks
    {
        get
        {
            if (m_totalBricks >= 0)
            {
                return m_totalBricks;
            }

            if (IsFullyLoaded == false)
            {
                return 1;
            }

            if (!IsRenderedAsSubModel)
            {
                return 1;
            }

            // Only the total is used here; the completed count and the return value are discarded.
            // For a user-level submodel the call also stores the total in m_totalBricks.
            this.GetLoadProgress(out var totalToplevelCount, out var currentToplevelCount);
            return totalToplevelCount;
        }
        set => m_totalBricks = value;
    }

    /// <summary>
    /// A model with an atlas is never treated as a submodel. Otherwise it is one when it is a
    /// submodel not built from a generated mesh, an assembly, a flexible brick, or when it has a
    /// textured or submodel child. The two child flags are set only during the IsFullyLoaded scan,
    /// so the answer can change once loading completes.
    /// </summary>
    public bool IsRenderedAsSubModel
        => Atlas == null && ((isSubModel && IsModelForGeneratedMesh == false) || IsAssembly || IsFlexibleBrick || HasTextureChild || HasSubModelChild);

    /// <summary>
    /// Set to true inside the IsFullyLoaded scan; nothing in this class sets them back to false.
    /// </summary>
    public bool HasTextureChild { get; private set; } = false;
    public bool HasSubModelChild { get; private set; } = false;

    /// <summary>
    /// Reads the raw flag, so unlike IsSubModel it is also true for generated-mesh models.
    /// </summary>
    public bool IsSavedAsSubModel => isSubModel == true;

    /// <summary>
    /// Excludes generated-mesh models, assemblies and flexible bricks from the raw submodel flag,
    /// which leaves plain submodels.
    /// </summary>
    public bool IsUserLevelSubModel => isSubModel && IsModelForGeneratedMesh == false && !IsAssembly && !IsFlexibleBrick;

    public bool IsAssembly => PartInfo?.IsAssembly == true;

    public bool IsModifiedAssemblyBrick => IsAssembly && !string.IsNullOrEmpty(OriginalFilename);

    /// <summary>
    /// Direct child parts, cached on the first read. If the model is not rendered as a submodel at
    /// that first read, the empty list stays cached until notifyModified clears it, even if the
    /// model later qualifies.
    /// </summary>
    public List<LDrawPart> SubLDrawPartsList
    {
        get
        {
            if (cachedSubLDrawPartList == null)
            {
                cachedSubLDrawPartList = new List<LDrawPart>();

                // 아틀라스 정보 중 하나라도 들어 있으면 sub model이 아님. 단순 mesh 정보를 갖는 model만 submodel.
                if (IsRenderedAsSubModel)
                {
                    foreach (var step in steps)
                    {
                        foreach (var prim in step.SubPrimitives)
                        {
                            if (prim is LDrawPart)
                            {
                                cachedSubLDrawPartList.Add(prim as LDrawPart);
                            }
                        }
                    }
                }
            }

            return cachedSubLDrawPartList;
        }
    }

    /// <summary>
    /// Null when the model is not rendered as a submodel and the cache was never built, so callers
    /// must handle null. buildRecursiveSubParts builds it together with the list.
    /// </summary>
    public HashSet<LDrawPart> RecursiveSubLDrawPartsSet
    {
        get
        {
            if (IsRenderedAsSubModel && cachedRecursiveSubPartSet == null)
            {
                buildRecursiveSubParts();
            }

            return cachedRecursiveSubPartSet;
        }
    }

    /// <summary>
    /// Same traversal as the set, but parts stay in step order and a part reached through several
    /// paths appears once per path.
    /// </summary>
    public List<LDrawPart> RecursiveSubLDrawPartsList
    {
        get
        {
            if (IsRenderedAsSubModel && cachedRecursiveSubPartList == null)
            {
                buildRecursiveSubParts();
            }

            return cachedRecursiveSubPartList;
        }
    }

    /// <summary>
    /// The same pattern restricted to user-level submodels. Recursion descends only into children
    /// that are themselves user-level submodels, so assemblies and flexible bricks are listed but
    /// not expanded, and the value is null for a model that never qualified.
    /// </summary>
    public HashSet<LDrawPart> RecursiveSubLDrawPartsInUserLevelSubModelSet
    {
        get
        {
            if (IsUserLevelSubModel && cachedRecursiveSubPartInUserLevelSubModelSet == null)
            {
                buildRecursiveSubPartsInUserLevelSubModel();
            }

            return cachedRecursiveSubPartInUserLevelSubModelSet;
        }
    }

    public List<LDrawPart> RecursiveSubLDrawPartsInUserLevelSubModelList
    {
        get
        {
            if (IsUserLevelSubModel && cachedRecursiveSubPartInUserLevelSubModelList == null)
            {
                buildRecursiveSubPartsInUserLevelSubModel();
            }

            return cachedRecursiveSubPartInUserLevelSubModelList;
        }
    }

    public HashSet<LDrawPart> SubscribedPartsSetForSubModel => _subscribedPartSetForSubModel;
    /// <summary>
    /// True when at least one subscribed submodel instance is not removed; an empty set gives
    /// false.
    /// </summary>
    public bool IsHaveAssignedPartInWorld
    {
        get
        {
            foreach (var part in _subscribedPartSetForSubModel)
            {
                if (part.IsRemoved == false)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Stops at the second live instance. For example, subscribers [live, removed, live] return
    /// true at the third element, while [live, removed] return false.
    /// </summary>
    public bool IsHaveMoreThanOneAssignedPartInWorld
    {
        get
        {
            bool firstFound = false;
            foreach (var part in _subscribedPartSetForSubModel)
            {
                if (part.IsRemoved == false)
                {
                    if (firstFound == false)
                    {
                        firstFound = true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }


    /// <summary>
    /// Must be true before IsFullyLoaded can report true; while it is false, IsFullyLoaded logs the
    /// file name and returns false.
    /// </summary>
    public bool IsParsed { get; set; }

    /// <summary>
    /// A true result is latched, so later reads skip the lock and the scan. A false result is not
    /// cached, and every read repeats the scan until it succeeds.
    /// </summary>
    public bool IsFullyLoaded
    {
        get
        {
            using (ProfilerMarker.AutoScope _ = s_IsFullyLoadedMarker.Auto())
            {
                // 모델 자체와 하위 파트 중 로드되지 않은게 있는지.
                if (isFullyLoaded == false)
                {
                    lock (syncRoot)
                    {
                        if (IsParsed == false)
                        {
                            using (SharedProfilerMarkers.DebugLogMarker.Auto())
                            {
                                Debug.Log("IsNotParsed :" + this.fileName);
                            }
                            return false;
                        }
                        // The scan checks every LDrawPart child even after one fails, so the two
                        // child flags are updated from all children that are already loaded.
                        bool res = true;
                        using (s_PartLoopMarker.Auto())
                        {
                            for (int i = 0; i < steps.Count; i++)
                            {
                                var step = steps[i];
                                for (int j = 0; j < step.SubPrimitives.Count; j++)
                                {
                                    LDrawPart part = step.SubPrimitives[j] as LDrawPart;

                                    if (part != null)
                                    {
                                        var partName = part.PartName;
                                        bool isLoaded;
                                        using (s_IsModelLoadedOuterMarker.Auto())
                                        {
                                            isLoaded = ModelLibrary.Instance.IsModelLoaded(partName, useLOD1, true);
                                        }

                                        if (isLoaded)
                                        {
                                            // The flags are only raised here, from loaded
                                            // children; an unloaded child leaves them as they
                                            // were.
                                            var model = ModelLibrary.Instance.GetModelForFileName(partName, useLOD1);
                                            if (model.Atlas != null)
                                            {
                                                HasTextureChild = true;
                                            }

                                            if (model.IsRenderedAsSubModel)
                                            {
                                                HasSubModelChild = true;
                                            }
                                        }
                                        else
                                        {
                                            res = false;
                                        }
                                    }
                                }
                            }
                        }

                        // A failed scan stores false, so the next read scans again.
                        isFullyLoaded = res;
                    }
                }

                return isFullyLoaded;
            }
        }
    }

    /// <summary>
    /// Requires IsFullyLoaded first. A model that is not a user-level submodel also needs
    /// connectivity and collider data for fileName, and fills ConnectivityList and ColliderList if
    /// they are still null. ColliderList is not filled for modified flexible or assembly bricks.
    /// Submodels and flexible bricks also need every child part's model to pass this same check,
    /// recursively. Only a true result is latched.
    /// </summary>
    public bool IsFullyLoadedWithPhysicalInfo
    {
        get
        {
            if (isFullyLoadedWithPhysicalInfo)
            {
                return true;
            }

            if (IsFullyLoaded == true)
            {
                bool isLoaded = true;

                // User-level submodels skip both database checks and depend only on the child
                // check below.
                if (!IsUserLevelSubModel)
                {
                    // 커넥티비티 룩업 데이터는 드문드문 로딩되기 때문에, 이를 체크해줘야함.
                    if (ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(fileName) == false)
                    {
                        isLoaded = false;
                    }
                    else if (ConnectivityList == null)
                    {
                        ConnectivityList = ConnectivityDatabaseService.Instance.GetPhysicsListForModel(fileName);
                    }

                    if (ColliderDatabaseService.Instance.IsPhysicsForModelLoaded(fileName) == false)
                    {
                        isLoaded = false;
                    }
                    else if (ColliderList == null && !IsModifiedFlexibleOrAssemblyBrick)
                    {
                        ColliderList = ColliderDatabaseService.Instance.GetPhysicsListForModel(fileName);
                    }
                }

                if (IsRenderedAsSubModel || IsFlexibleBrick)
                {
                    foreach (var step in steps)
                    {
                        foreach (var prim in step.SubPrimitives)
                        {
                            if (prim is LDrawPart && ((prim as LDrawPart).Model.IsFullyLoadedWithPhysicalInfo == false))
                            {
                                isLoaded = false;
                            }
                        }
                    }
                }

                if (!isLoaded)
                {
                    return false;
                }

                isFullyLoadedWithPhysicalInfo = true;
            }
            else
            {
                return false;
            }

            return isFullyLoadedWithPhysicalInfo;
        }
    }

    /// <summary>
    /// Layered on the physical check. A model not rendered as a submodel asks the meta-info service
    /// about the item number that PartInfoService maps from fileName. A submodel instead needs
    /// every child part's model to pass this check, recursively. Only a true result is latched.
    /// </summary>
    public bool IsFullyLoadedWithMetaInfo
    {
        get
        {
            if (isFullyLoadedWithMetaInfo)
            {
                return true;
            }

            if (IsFullyLoadedWithPhysicalInfo == true)
            {
                bool isLoaded = true;

                if (!IsRenderedAsSubModel)
                {
                    isLoaded = IBrickMetaInfoService.Instance.IsBrickMetaInfoLoaded(PartInfoService.Instance.GetBLItemNoFromLDraw(fileName));
                }
                else
                {
                    foreach (var step in steps)
                    {

                        foreach (var prim in step.SubPrimitives)
                        {
                            if (prim is LDrawPart && ((prim as LDrawPart).Model.IsFullyLoadedWithMetaInfo == false))
                            {
                                isLoaded = false;
                            }
                        }
                    }
                }

                if (!isLoaded)
                {
                    return false;
                }

                isFullyLoadedWithMetaInfo = true;
            }
            else
            {
                return false;
            }

            return isFullyLoadedWithMetaInfo;
        }
    }

    /// <summary>
    /// updateBounds recomputes the value only before the first read or after notifyModified clears
    /// the flag; SetBounds can also supply it directly.
    /// </summary>
    public Bounds Bounds
    {
        get
        {
            if (isValidBounds == false)
            {
                updateBounds();
            }

            return cachedBounds;
        }
    }

    /// <summary>
    /// Computed as the length of the bounds size vector rather than a product of extents. For
    /// example, a size of (20, 24, 40) gives sqrt(400 + 576 + 1600), about 50.75.
    /// </summary>
    public float Volume
    {
        get
        {
            if (_cachedVolumn < 0)
            {
                _cachedVolumn = this.Bounds.size.magnitude;
            }

            return _cachedVolumn;
        }
    }
    /// <summary>
    /// The getter hides generated-mesh models while the setter writes the raw flag, so setting true
    /// on a generated-mesh model still reads back false.
    /// </summary>
    public bool IsSubModel
    {
        get => isSubModel && IsModelForGeneratedMesh == false;
        set => isSubModel = value;
    }

    public bool IsCertified { get; set; } = false;

    /// <summary>
    /// A null or empty description maps to an empty string, and the result stays cached until
    /// Description is set again.
    /// </summary>
    public string DescriptionLowerCase
    {
        get
        {
            if (descriptionLowerCase == null)
            {
                if (description == null || description == "")
                {
                    descriptionLowerCase = "";
                }
                else
                {
                    descriptionLowerCase = description.ToLower();
                }
            }

            return descriptionLowerCase;
        }
    }

    public string Description
    {
        get => description;
        set
        {
            description = value;
            descriptionLowerCase = null;
        }
    }

    /// <summary>
    /// The setter also writes the new name into the PartName of every subscribed submodel instance.
    /// A null value throws at ToLower before any part is touched.
    /// </summary>
    public string FileName
    {
        get => fileName;
        set
        {
            fileName = value;
            fileNameLower = fileName.ToLower();

            foreach (var part in _subscribedPartSetForSubModel)
            {
                part.PartName = fileName;
            }
        }
    }

    public string FileNameLower => fileNameLower;

    public string ModelName
    {
        get => modelName;
        set => modelName = value;
    }

    public string ModelNameWOExt { get; set; }

    public string Author { get; set; }

    public List<LDrawStep> Steps => steps;

    /// <summary>
    /// False after any step edit until UpdateStepIndex renumbers the steps.
    /// </summary>
    public bool IsValidStepIndex { get; set; }

    public bool IsLocked { get; set; }

    /// <summary>
    /// Set by SetCustomMeshes. It makes Bounds and GenerateTriangleForGeneratedMesh use the custom
    /// face mesh and removes the model from the submodel predicates.
    /// </summary>
    public bool IsModelForGeneratedMesh { get; set; }
    public bool IsModelForGeneratedString { get; set; }
    /// <summary>
    /// Dirty flag that NotifyCustomMeshModified sets and GenerateTriangleForGeneratedMesh clears
    /// after it rebuilds the steps.
    /// </summary>
    bool IsMeshModified { get; set; }

    public bool IsValidAssignPart { get; set; }

    /// <summary>
    /// Order matters. Parts are detached without notification first, then the meshes are destroyed
    /// and CachedDataDisposed fires, and Disposed fires last, so its handlers see a model with no
    /// subscribers. Submodel subscribers are left untouched.
    /// </summary>
    public void Dispose()
    {
        foreach (var part in _subscribedPartSet)
        {
            part.SetModelWithoutNotification(null);
        }

        _subscribedPartSet.Clear();

        DisposeCachedData();

        Disposed?.Invoke(this);
    }

    /// <summary>
    /// Disposes only models created for generated meshes or strings; it returns without doing
    /// anything for other models.
    /// </summary>
    public void DisposeGeneratedMesh()
    {
        if (!IsModelForGeneratedMesh && !IsModelForGeneratedString)
        {
            return;
        }

        Dispose();
    }

    /// <summary>
    /// DestroyImmediate removes the custom meshes at once rather than at frame end. The flattened
    /// and load latches are then cleared so both are rebuilt on the next request, while step data,
    /// bounds and the physical and meta latches are kept.
    /// </summary>
    public void DisposeCachedData()
    {
        // Unity's bool conversion treats an already destroyed mesh as false, so a mesh that is
        // gone is not destroyed a second time.
        if (CustomMeshForFace)
        {
            UnityEngine.Object.DestroyImmediate(CustomMeshForFace);
        }
        if (CustomMeshForEdge)
        {
            UnityEngine.Object.DestroyImmediate(CustomMeshForEdge);
        }
        if (CustomMeshForCollider)
        {
            UnityEngine.Object.DestroyImmediate(CustomMeshForCollider);
        }

        CustomMeshForFace = null;
        CustomMeshForEdge = null;
        CustomMeshForCollider = null;

        IsFlattened = false;
        isFullyLoaded = false;

        CachedDataDisposed?.Invoke(this);
    }

    /// <summary>
    /// Unlike IsUserLevelSubModel this keeps assemblies; it excludes only generated-mesh models and
    /// flexible bricks.
    /// </summary>
    public bool IsUserLevelSubModelOrAssembly()
    {
        return isSubModel && IsModelForGeneratedMesh == false && !IsFlexibleBrick;
    }
    
    /// <summary>
    /// The set ignores duplicates, so subscribing the same part twice has no extra effect.
    /// </summary>
    public void Subscribe(LDrawPart part)
    {
        _subscribedPartSet.Add(part);
    }

    public void Unsubscribe(LDrawPart part)
    {
        _subscribedPartSet.Remove(part);
    }

    /// <summary>
    /// The children's IsRemoved flag is cleared only when no other subscribed part was already
    /// placed in the world, meaning it runs when the first live instance appears. The check runs
    /// before the add, so the new part itself does not count.
    /// </summary>
    public void SubscribeForSubModel(LDrawPart part)
    {
        bool hadAssignedPartInWorld = IsHaveAssignedPartInWorld;
        _subscribedPartSetForSubModel.Add(part);
        if (hadAssignedPartInWorld == true)
        {
            return;
        }
        foreach (var subPart in SubLDrawPartsList)
        {
            subPart.IsRemoved = false;
        }
    }

    /// <summary>
    /// Removes the part first. It then returns early when no live instance remains; while live
    /// instances remain, it flags every direct child part as removed.
    /// </summary>
    public void UnsubscribeSubModel(LDrawPart part)
    {

        _subscribedPartSetForSubModel.Remove(part);
        if (IsHaveAssignedPartInWorld == false)
        {
            return;
        }
        foreach (var subPart in SubLDrawPartsList)
        {
            subPart.IsRemoved = true;
        }
    }

    /// <summary>
    /// Runs the chosen delegate list and then empties it, so each handler fires once per
    /// registration. Pass true to use the price list instead of the meta-info list.
    /// </summary>
    public void NotifyMetaInfoModified(bool isPrice = false)
    {
        if (isPrice == false)
        {
            EventDelegate.Execute(onMetaInfoModified);
            onMetaInfoModified.Clear();
        }
        else
        {
            EventDelegate.Execute(onPriceInfoModified);
            onPriceInfoModified.Clear();
        }
    }

    /// <summary>
    /// Detaches every direct child part from its model without notification and drops the load
    /// latch, so the next IsFullyLoaded read scans through ModelLibrary again.
    /// </summary>
    public void InvalidateSubPartsModel()
    {
        foreach (var step in this.Steps)
        {
            foreach (var prim in step.SubPrimitives)
            {
                (prim as LDrawPart)?.SetModelWithoutNotification(null);
            }
        }

        isFullyLoaded = false;
    }

    /// <summary>
    /// Numbers the steps 0 to n-1 in list order; step edits mark the indices stale but do not
    /// renumber them.
    /// </summary>
    public void UpdateStepIndex()
    {
        int stepIndex = 0;
        foreach (var step in steps)
        {
            step.Index = stepIndex++;
        }

        IsValidStepIndex = true;
    }

    /// <summary>
    /// Appends and adopts the step, makes it LastStep, invalidates the brick count and step
    /// indices, then runs onStepIndexModified. The sub-part and bounds caches are not cleared here;
    /// notifyModified clears them.
    /// </summary>
    public void addStep(LDrawStep step)
    {
        using (s_AddStepMarker.Auto())
        {
            IsValidStepIndex = false;

            steps.Add(step);
            step.ParentModel = this;

            LastStep = step;
            m_totalBricks = -1;
            EventDelegate.Execute(onStepIndexModified);
        }
    }

    /// <summary>
    /// When the removed step was LastStep and steps remain, LastStep moves to the new final step.
    /// </summary>
    public void removeStep(LDrawStep step)
    {
        IsValidStepIndex = false;

        steps.Remove(step);
        step.ParentModel = null;

        if (LastStep == step && steps.Count != 0)
        {
            LastStep = steps[steps.Count - 1];
        }
        m_totalBricks = -1;
        EventDelegate.Execute(onStepIndexModified);
    }

    /// <summary>
    /// An index at or past the end appends, so insertStep(10, s) on 3 steps puts s at index 3; a
    /// negative index throws from List.Insert. LastStep is then set to whatever step is last.
    /// </summary>
    public void insertStep(int index, LDrawStep step)
    {
        IsValidStepIndex = false;

        if (steps.Count <= index)
        {
            steps.Add(step);
        }
        else
        {
            steps.Insert(index, step);
        }

        step.ParentModel = this;

        if (steps.Count != 0)
        {
            LastStep = steps[steps.Count - 1];
        }

        m_totalBricks = -1;
        EventDelegate.Execute(onStepIndexModified);
    }

    /// <summary>
    /// Invalidates the bounds, all sub-part caches and the brick count, then runs onModelModified.
    /// It does not reset the load latches or the cached volume.
    /// </summary>
    public void notifyModified()
    {
        isValidBounds = false;
        cachedSubLDrawPartList = null;
        cachedRecursiveSubPartSet = null;
        cachedRecursiveSubPartList = null;

        cachedRecursiveSubPartInUserLevelSubModelSet = null;
        cachedRecursiveSubPartInUserLevelSubModelList = null;
        m_totalBricks = -1;

        EventDelegate.Execute(onModelModified);
    }

    /// <summary>
    /// Marks the mesh dirty for GenerateTriangleForGeneratedMesh, raises CustomMeshChanged, then
    /// invalidates the caches through notifyModified.
    /// </summary>
    public void NotifyCustomMeshModified()
    {
        IsMeshModified = true;
        CustomMeshChanged?.Invoke(this);
        this.notifyModified();
    }

    /// <summary>
    /// Switches the model to generated-mesh mode, which makes IsSubModel false and feeds Bounds
    /// from the face mesh. An old mesh is destroyed only when a different instance replaces it, so
    /// passing the same meshes again keeps them, and passing null destroys the old mesh.
    /// </summary>
    public void SetCustomMeshes(Mesh faceMesh, Mesh edgeMesh, Mesh colliderMesh)
    {
        IsModelForGeneratedMesh = true;

        if (CustomMeshForFace != null && CustomMeshForFace != faceMesh)
        {
            UnityEngine.Object.DestroyImmediate(CustomMeshForFace);
        }
        CustomMeshForFace = faceMesh;

        if (CustomMeshForEdge != null && CustomMeshForEdge != edgeMesh)
        {
            UnityEngine.Object.DestroyImmediate(CustomMeshForEdge);
        }
        CustomMeshForEdge = edgeMesh;

        if (CustomMeshForCollider != null && CustomMeshForCollider != colliderMesh)
        {
            UnityEngine.Object.DestroyImmediate(CustomMeshForCollider);
        }

        CustomMeshForCollider = colliderMesh;

        NotifyCustomMeshModified();
    }

    public void notifyRenamed()
    {
        EventDelegate.Execute(onModelRenamed);
    }

    /// <summary>
    /// Structural equality. Both models need the same step count and the same primitive count in
    /// each step, and each pair must be two LDrawParts with equal color and transform. Submodel
    /// parts must also have recursively equal models, and other parts equal names, compared
    /// case-sensitively. A pair in which either primitive is not an LDrawPart returns false.
    /// </summary>
    public bool compare(LDrawModel other)
    {
        if (steps.Count != other.steps.Count)
        {
            return false;
        }

        for (int i = 0; i < steps.Count; ++i)
        {
            var step1 = steps[i];
            var step2 = other.steps[i];

            if (step1.SubPrimitives.Count != step2.SubPrimitives.Count)
            {
                return false;
            }

            for (int j = 0; j < step1.SubPrimitives.Count; ++j)
            {
                LDrawPrimitive prim1 = step1.SubPrimitives[j];
                LDrawPrimitive prim2 = step2.SubPrimitives[j];

                if (prim1 is LDrawPart && prim2 is LDrawPart)
                {
                    LDrawPart part1 = prim1 as LDrawPart;
                    LDrawPart part2 = prim2 as LDrawPart;

                    // submodel check
                    if (part1.Model.IsSubModel != part2.Model.IsSubModel)
                    {
                        return false;
                    }
                    else if (part1.Model.IsSubModel)
                    {
                        if (!part1.Model.compare(part2.Model))
                        {
                            return false;
                        }
                    }
                    else if (part1.PartName != part2.PartName)
                    {
                        return false;
                    }

                    if (part1.ColorCode != part2.ColorCode)
                    {
                        return false;
                    }
                    if (part1.TransformMatrix != part2.TransformMatrix)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Uses one of three sources. A generated-mesh model takes its face mesh bounds, a plain model
    /// that is not flattened scans every primitive vertex, and a submodel merges the eight corners
    /// each child part reports. A plain flattened model without a custom mesh keeps its previous
    /// cachedBounds. The eight corners are then rebuilt, and a zero-size result flags the model as
    /// a null model.
    /// </summary>
    private void updateBounds()
    {
        if (!IsRenderedAsSubModel)
        {
            if (IsModelForGeneratedMesh && CustomMeshForFace != null)
            {
                cachedBounds = CustomMeshForFace.bounds;
            }
            else if (!IsFlattened)
            {
                Vector3 minVector = Vector3.zero;
                Vector3 maxVector = Vector3.zero;
                foreach (var step in Steps)
                {
                    foreach (var prim in step.SubPrimitives)
                    {
                        Vector3[] v = prim.Vertices;
                        if (v != null && v.Length > 0)
                        {
                            // Min and max both being exactly zero serves as the not-yet-seeded
                            // test, so the first non-empty vertex array seeds them.
                            if (minVector == Vector3.zero && maxVector == Vector3.zero)
                            {
                                minVector = v[0];
                                maxVector = v[0];
                            }

                            // normal
                            for (int i = 0; i < v.Length; i++)
                            {
                                if (v[i].x < minVector.x)
                                {
                                    minVector.x = v[i].x;
                                }
                                if (v[i].y < minVector.y)
                                {
                                    minVector.y = v[i].y;
                                }
                                if (v[i].z < minVector.z)
                                {
                                    minVector.z = v[i].z;
                                }
                                if (v[i].x > maxVector.x)
                                {
                                    maxVector.x = v[i].x;
                                }
                                if (v[i].y > maxVector.y)
                                {
                                    maxVector.y = v[i].y;
                                }
                                if (v[i].z > maxVector.z)
                                {
                                    maxVector.z = v[i].z;
                                }
                            }
                        }
                    }
                }

                Vector3 center = (minVector + maxVector) / 2.0f;
                Vector3 size = maxVector - minVector;

                cachedBounds = new Bounds(center, size);
            }
        }
        else // for submodel, can't combine mesh...
        {
            Vector3 minVector = Vector3.zero;
            Vector3 maxVector = Vector3.zero;
            Vector3[] subVertices;

            bool firstTime = true;
            foreach (var part in SubLDrawPartsList)
            {
                subVertices = part.GetBoundsVertices();
                if (subVertices != null)
                {
                    // Each child contributes eight corners, and the first corner seen seeds min
                    // and max.
                    for (int i = 0; i < 8; i++)
                    {
                        if (firstTime)
                        {
                            minVector = subVertices[0];
                            maxVector = subVertices[0];
                            firstTime = false;
                        }
                        else
                        {
                            if (subVertices[i].x < minVector.x)
                            {
                                minVector.x = subVertices[i].x;
                            }
                            if (subVertices[i].y < minVector.y)
                            {
                                minVector.y = subVertices[i].y;
                            }
                            if (subVertices[i].z < minVector.z)
                            {
                                minVector.z = subVertices[i].z;
                            }
                            if (subVertices[i].x > maxVector.x)
                            {
                                maxVector.x = subVertices[i].x;
                            }
                            if (subVertices[i].y > maxVector.y)
                            {
                                maxVector.y = subVertices[i].y;
                            }
                            if (subVertices[i].z > maxVector.z)
                            {
                                maxVector.z = subVertices[i].z;
                            }
                        }
                    }
                }
            }

            Vector3 center = (minVector + maxVector) / 2.0f;
            Vector3 size = maxVector - minVector;

            cachedBounds = new Bounds(center, size);
        }

        // Each layer is walked as -x-z, -x+z, +x+z, +x-z, first at min y (0-3) and then at max y
        // (4-7).
        boundsVertices = new Vector3[8];
        Vector3 halfSize = cachedBounds.size / 2.0f;
        boundsVertices[0] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[1] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[2] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[3] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[4] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[5] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[6] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[7] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);

        isValidBounds = true;

        // For example, a model without vertices keeps min and max at zero and is flagged here.
        if (cachedBounds.size == Vector3.zero)
        {
            isNullModel = true;
        }
    }

    /// <summary>
    /// Takes externally computed bounds and corners without checking them; getBounds reads corners
    /// 0-7, so the array needs eight entries.
    /// </summary>
    public void SetBounds(Bounds b, Vector3[] vertices)
    {
        cachedBounds = b;
        boundsVertices = vertices;

        isValidBounds = true;
    }

    /// <summary>
    /// Recomputes when the bounds are stale or no corners were ever set, for example after
    /// SetBounds was given a null array.
    /// </summary>
    public Vector3[] GetBoundsVertices()
    {
        if (isValidBounds == false || boundsVertices == null)
        {
            updateBounds();
        }

        return boundsVertices;
    }

    /// <summary>
    /// Reduces the visible-only corners back to an axis-aligned box; those corners already form
    /// one, so the result is the box that GetBoundVerticesOfVisibleOnly built.
    /// </summary>
    public Bounds GetBoundsOfVisibleOnly()
    {
        Vector3[] boundsVertices = null;
        Vector3 minVector = Vector3.zero;
        Vector3 maxVector = Vector3.zero;

        boundsVertices = GetBoundVerticesOfVisibleOnly();

        minVector = boundsVertices[0];
        maxVector = boundsVertices[0];

        // Starts at 1 because corner 0 already seeded min and max.
        for (int i = 1; i < 8; i++)
        {
            if (boundsVertices[i].x < minVector.x)
            {
                minVector.x = boundsVertices[i].x;
            }
            if (boundsVertices[i].y < minVector.y)
            {
                minVector.y = boundsVertices[i].y;
            }
            if (boundsVertices[i].z < minVector.z)
            {
                minVector.z = boundsVertices[i].z;
            }
            if (boundsVertices[i].x > maxVector.x)
            {
                maxVector.x = boundsVertices[i].x;
            }
            if (boundsVertices[i].y > maxVector.y)
            {
                maxVector.y = boundsVertices[i].y;
            }
            if (boundsVertices[i].z > maxVector.z)
            {
                maxVector.z = boundsVertices[i].z;
            }
        }

        Vector3 center = (minVector + maxVector) / 2.0f;
        Vector3 size = maxVector - minVector;

        return new Bounds(center, size);
    }

    /// <summary>
    /// 정점만 보고 싶을때 쓰이는 bound 정보.
    /// </summary>
    public Vector3[] GetBoundVerticesOfVisibleOnly()
    {
        // Follows the same three cases as updateBounds but skips hidden primitives and hidden
        // child parts, and returns a new array without touching the cached fields. Each visible
        // child is asked for its own visible-only corners with its transform. A flattened plain
        // model without a custom mesh yields eight corners at the origin from this default Bounds.
        Bounds cachedBounds = new Bounds();
        if (!IsRenderedAsSubModel)
        {
            if (IsModelForGeneratedMesh && CustomMeshForFace != null)
            {
                cachedBounds = CustomMeshForFace.bounds;
            }
            else if (!IsFlattened)
            {
                Vector3 minVector = Vector3.zero;
                Vector3 maxVector = Vector3.zero;
                foreach (var step in Steps)
                {
                    foreach (var prim in step.SubPrimitives)
                    {
                        if (prim.IsHided == false)
                        {
                            Vector3[] v = prim.Vertices;
                            if (v != null && v.Length > 0)
                            {
                                if (minVector == Vector3.zero && maxVector == Vector3.zero)
                                {
                                    minVector = v[0];
                                    maxVector = v[0];
                                }

                                // normal
                                for (int i = 0; i < v.Length; i++)
                                {
                                    if (v[i].x < minVector.x)
                                    {
                                        minVector.x = v[i].x;
                                    }
                                    if (v[i].y < minVector.y)
                                    {
                                        minVector.y = v[i].y;
                                    }
                                    if (v[i].z < minVector.z)
                                    {
                                        minVector.z = v[i].z;
                                    }
                                    if (v[i].x > maxVector.x)
                                    {
                                        maxVector.x = v[i].x;
                                    }
                                    if (v[i].y > maxVector.y)
                                    {
                                        maxVector.y = v[i].y;
                                    }
                                    if (v[i].z > maxVector.z)
                                    {
                                        maxVector.z = v[i].z;
                                    }
                                }
                            }
                        }
                    }
                }

                Vector3 center = (minVector + maxVector) / 2.0f;
                Vector3 size = maxVector - minVector;

                cachedBounds = new Bounds(center, size);
            }
        }
        else // for submodel, can't combine mesh...
        {
            Vector3 minVector = Vector3.zero;
            Vector3 maxVector = Vector3.zero;
            Vector3[] subVertices;

            bool firstTime = true;
            foreach (LDrawPart part in SubLDrawPartsList)
            {
                if (part.IsHided == false)
                {
                    subVertices = part.GetBoundsVerticesOfVisibleOnly(part.TransformMatrix);
                    if (subVertices != null)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            if (firstTime)
                            {
                                minVector = subVertices[0];
                                maxVector = subVertices[0];
                                firstTime = false;
                            }
                            else
                            {
                                if (subVertices[i].x < minVector.x)
                                {
                                    minVector.x = subVertices[i].x;
                                }
                                if (subVertices[i].y < minVector.y)
                                {
                                    minVector.y = subVertices[i].y;
                                }
                                if (subVertices[i].z < minVector.z)
                                {
                                    minVector.z = subVertices[i].z;
                                }
                                if (subVertices[i].x > maxVector.x)
                                {
                                    maxVector.x = subVertices[i].x;
                                }
                                if (subVertices[i].y > maxVector.y)
                                {
                                    maxVector.y = subVertices[i].y;
                                }
                                if (subVertices[i].z > maxVector.z)
                                {
                                    maxVector.z = subVertices[i].z;
                                }
                            }
                        }
                    }
                }
            }

            Vector3 center = (minVector + maxVector) / 2.0f;
            Vector3 size = maxVector - minVector;

            cachedBounds = new Bounds(center, size);
        }

        Vector3[] boundsVertices = new Vector3[8];
        Vector3 halfSize = cachedBounds.size / 2.0f;
        boundsVertices[0] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[1] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[2] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[3] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y - halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[4] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);
        boundsVertices[5] = new Vector3(cachedBounds.center.x - halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[6] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z + halfSize.z);
        boundsVertices[7] = new Vector3(cachedBounds.center.x + halfSize.x, cachedBounds.center.y + halfSize.y, cachedBounds.center.z - halfSize.z);

        return boundsVertices;
    }

    /// <summary>
    /// Transforms the eight cached corners by the matrix and takes their axis-aligned box, so a
    /// rotated part gets a box that contains it. For example, a 2x2x2 cube rotated 45 degrees about
    /// y gets x and z extents of about 2.83.
    /// </summary>
    public Bounds getBounds(Matrix4x4 transformMatrix)
    {
        if (isValidBounds == false || this.boundsVertices == null)
        {
            updateBounds();
        }

        Vector3[] boundsVertices = null;
        Vector3 minVector = Vector3.zero;
        Vector3 maxVector = Vector3.zero;
        boundsVertices = new Vector3[8];

        for (int i = 0; i < 8; i++)
        {
            boundsVertices[i] = transformMatrix.MultiplyPoint3x4(this.boundsVertices[i]);
        }

        minVector = boundsVertices[0];
        maxVector = boundsVertices[0];

        for (int i = 1; i < 8; i++)
        {
            if (boundsVertices[i].x < minVector.x)
            {
                minVector.x = boundsVertices[i].x;
            }
            if (boundsVertices[i].y < minVector.y)
            {
                minVector.y = boundsVertices[i].y;
            }
            if (boundsVertices[i].z < minVector.z)
            {
                minVector.z = boundsVertices[i].z;
            }
            if (boundsVertices[i].x > maxVector.x)
            {
                maxVector.x = boundsVertices[i].x;
            }
            if (boundsVertices[i].y > maxVector.y)
            {
                maxVector.y = boundsVertices[i].y;
            }
            if (boundsVertices[i].z > maxVector.z)
            {
                maxVector.z = boundsVertices[i].z;
            }
        }

        Vector3 center = (minVector + maxVector) / 2.0f;
        Vector3 size = maxVector - minVector;

        return new Bounds(center, size);
    }

    /// <summary>
    /// Runs only when the custom face mesh is marked modified. It replaces all steps with one step
    /// holding one color-16 triangle per index triple, copying vertex positions. Clearing
    /// IsMeshModified at the end makes repeat calls do nothing until the next
    /// NotifyCustomMeshModified.
    /// </summary>
    public void GenerateTriangleForGeneratedMesh()
    {
        if (!IsMeshModified || IsRenderedAsSubModel || IsModelForGeneratedMesh == false || CustomMeshForFace == null)
        {
            return;
        }

        steps.Clear();

        LDrawStep step = new LDrawStep();
        steps.Add(step);

        Vector3[] meshVertices = CustomMeshForFace.vertices;
        int[] meshTriangles = CustomMeshForFace.triangles;

        // Indices come in triples, one per triangle; for example, triangles [0,1,2,2,1,3] give two
        // primitives.
        for (int i = 0; i < meshTriangles.Length; i += 3)
        {
            LDrawTriangle primitive = new LDrawTriangle();
            primitive.ColorCode = 16;
            primitive.Vertices[0] = new Vector3(meshVertices[meshTriangles[i]].x,
                meshVertices[meshTriangles[i]].y,
                meshVertices[meshTriangles[i]].z);
            primitive.Vertices[1] = new Vector3(meshVertices[meshTriangles[i + 1]].x,
                meshVertices[meshTriangles[i + 1]].y,
                meshVertices[meshTriangles[i + 1]].z);
            primitive.Vertices[2] = new Vector3(meshVertices[meshTriangles[i + 2]].x,
                meshVertices[meshTriangles[i + 2]].y,
                meshVertices[meshTriangles[i + 2]].z);

            step.addSubPrimitive(primitive, true);
        }

        IsMeshModified = false;
    }

    static readonly ProfilerMarker s_GetLoadProgressMarker = new ProfilerMarker("LDrawModel.GetLoadProgress");
    /// <summary>
    /// Counts progress in top-level bricks. An unloaded model reports 0 of 1, and a model that is
    /// not a user-level submodel reports 1 of 1 once flattened and 0 of 1 otherwise. A user-level
    /// submodel sums over its child parts and returns whether every counted brick is complete.
    /// </summary>
    public bool GetLoadProgress(out int totalCount, out int completedCount)
    {
        using (s_GetLoadProgressMarker.Auto())
        {
            totalCount = 0;
            completedCount = 0;
            if (IsFullyLoaded == false)
            {
                totalCount = 1;
                completedCount = 0;

                return false;
            }
            else
            {
                if (IsUserLevelSubModel == false)
                {
                    totalCount = 1;
                    if (IsFlattened)
                    {
                        completedCount = 1;
                    }
                    else
                    {
                        completedCount = 0;
                        return false;
                    }

                    return true;
                }
                else
                {
                    var stepCount = steps.Count;
                    for (int stepIndex = 0; stepIndex < stepCount; ++stepIndex)
                    {
                        var step = steps[stepIndex];

                        var primitiveCount = step.SubPrimitives.Count;
                        for (int primitiveIndex = 0; primitiveIndex < primitiveCount; ++primitiveIndex)
                        {
                            if (step.SubPrimitives[primitiveIndex] is LDrawPart part)
                            {
                                var loadedModel = part.Model;
                                if (loadedModel != null && loadedModel.IsUserLevelSubModel)
                                {
                                    // TotalBricks on the nested model may itself call
                                    // GetLoadProgress when its count is not cached.
                                    totalCount += part.Model.TotalBricks;

                                    if (IAsyncLDrawModelFlatteningService.Instance.RequestAndCheckModelFlattening(part.PartName))
                                    {
                                        completedCount += part.Model.TotalBricks;
                                    }
                                    else
                                    {
                                        // A nested submodel whose flattening check fails adds its
                                        // own partial progress, and this call also caches its
                                        // total.
                                        part.Model.GetLoadProgress(out var partTotalToplevelCount, out var partCurrentToplevelCount);
                                        completedCount += partCurrentToplevelCount;
                                    }
                                }
                                else
                                {
                                    totalCount += 1;

                                    if (IAsyncLDrawModelFlatteningService.Instance.RequestAndCheckModelFlattening(part.PartName))
                                    {
                                        completedCount += 1;
                                    }
                                }
                            }
                        }
                    }

                    // For example, two plain parts (one flattened) plus a nested submodel of 5
                    // bricks with 3 done give a total of 7 and 4 completed. The total is cached
                    // for TotalBricks.
                    m_totalBricks = totalCount;

                    return totalCount == completedCount;
                }
            }
        }
    }

    /// <summary>
    /// Depth-first search. A visible plain part answers true at once, and a visible submodel
    /// instance answers true only if its own model has a visible part. A hidden instance hides its
    /// whole subtree, and non-part primitives are ignored.
    /// </summary>
    public bool HasVisibleParts()
    {
        // 현재 보이고 있는 브릭이 있는지.
        foreach (var step in Steps)
        {
            foreach (var prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    LDrawPart part = prim as LDrawPart;
                    if (part.IsHided == false)
                    {
                        if (part.Model.IsSubModel == false)
                        {
                            return true;
                        }
                        else if (part.Model.HasVisibleParts())
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Depth-first flattening. Each direct part is added first, followed by the contents of its
    /// model when that model is rendered as a submodel, read from the child's own cached recursive
    /// collections. A child model used twice adds its parts twice to the list but once to the set.
    /// </summary>
    private void buildRecursiveSubParts()
    {
        if (cachedRecursiveSubPartSet == null || cachedRecursiveSubPartList == null)
        {
            cachedRecursiveSubPartSet = new HashSet<LDrawPart>();
            cachedRecursiveSubPartList = new List<LDrawPart>();

            foreach (var step in steps)
            {
                foreach (var prim in step.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        LDrawPart part = prim as LDrawPart;
                        cachedRecursiveSubPartSet.Add(part);
                        cachedRecursiveSubPartList.Add(part);

                        if (part.Model.IsRenderedAsSubModel)
                        {
                            foreach (var subpart in part.Model.RecursiveSubLDrawPartsSet)
                            {
                                cachedRecursiveSubPartSet.Add(subpart);
                            }

                            cachedRecursiveSubPartList.AddRange(part.Model.RecursiveSubLDrawPartsList);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same traversal as buildRecursiveSubParts, but it descends only into user-level submodels and
    /// stops at assemblies and flexible bricks.
    /// </summary>
    private void buildRecursiveSubPartsInUserLevelSubModel()
    {
        if (cachedRecursiveSubPartInUserLevelSubModelSet == null || cachedRecursiveSubPartInUserLevelSubModelList == null)
        {
            cachedRecursiveSubPartInUserLevelSubModelSet = new HashSet<LDrawPart>();
            cachedRecursiveSubPartInUserLevelSubModelList = new List<LDrawPart>();

            foreach (var step in steps)
            {
                foreach (var prim in step.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        LDrawPart part = prim as LDrawPart;
                        cachedRecursiveSubPartInUserLevelSubModelSet.Add(part);
                        cachedRecursiveSubPartInUserLevelSubModelList.Add(part);

                        if (part.Model.IsUserLevelSubModel)
                        {
                            foreach (var subpart in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                            {
                                cachedRecursiveSubPartInUserLevelSubModelSet.Add(subpart);
                            }

                            cachedRecursiveSubPartInUserLevelSubModelList.AddRange(part.Model.RecursiveSubLDrawPartsInUserLevelSubModelList);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks direct children only, through a linear list search, and uses the raw submodel flag. A
    /// null part or a model without that flag returns false.
    /// </summary>
    public bool ContainsSubPart(LDrawPart part)
    {
        if (part == null || isSubModel == false)
        {
            return false;
        }

        return SubLDrawPartsList.Contains(part);
    }

    /// <summary>
    /// The two path separator characters, listed as invalid in submodel names.
    /// </summary>
    public static readonly char[] InvalidSubmodelNameChars = new char[] { '/', '\\' };

    int m_totalBricks = -1;

    // LDrawEditor에서 이 signal을 사용 중.
    public List<EventDelegate> onMetaInfoModified = new List<EventDelegate>();

    /// <summary>
    /// EventDelegate lists. onModelModified runs from notifyModified, onModelRenamed from
    /// notifyRenamed and onStepIndexModified from every step edit. onPriceInfoModified runs from
    /// NotifyMetaInfoModified(true), which then empties it.
    /// </summary>
    public List<EventDelegate> onModelModified = new List<EventDelegate>();
    public List<EventDelegate> onModelRenamed = new List<EventDelegate>();
    public List<EventDelegate> onPriceInfoModified = new List<EventDelegate>();
    public List<EventDelegate> onStepIndexModified = new List<EventDelegate>();

    public LDrawPathType ModelType = LDrawPathType.Model;

    // Unity Profiler 수치 확인을 위해 사용됨
    static readonly ProfilerMarker s_AddStepMarker = new ProfilerMarker("LDrawModel.AddStep");
    static readonly ProfilerMarker s_IsModelLoadedOuterMarker = new ProfilerMarker("IsModelLoaded Outer");
    static readonly ProfilerMarker s_IsFullyLoadedMarker = new ProfilerMarker("LDrawModel.IsFullyLoaded");
    static readonly ProfilerMarker s_PartLoopMarker = new ProfilerMarker("Step + Part Loop");

    static readonly ILDrawCopier s_LDrawCopier = new LDrawCopier();
}
