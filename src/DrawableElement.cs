/*
 * Shows one LDraw part in the Unity scene and tracks its trigger contacts with other parts. Draw
 * assigns mesh sets, materials, mesh colliders and optional trigger box colliders, and creates a
 * child element for each sub-part through DrawSubPart. Trigger events from the mesh colliders and
 * from the box-collider object go to EnterCollision or ExitCollision. Divided parts first forward
 * them to their parent. Those methods update a per-element CollisionCountTable keyed by the other
 * element's instance ID, and HandleCollisionState then switches State. Recolouring is deferred:
 * HandleUpdatePartColorByState sets a flag that LateUpdate applies once per frame. A static
 * element list and the static preview flag are shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Studio.Application;
using Studio.Application.Services;
using Studio.Application.Services.Physics;
using Studio.Application.Utility;
using Studio.Connectivity;
using Studio.DataModel.Info;
using Studio.Presentation.Services;
using Studio.Presentation.World;
using Services.LDraw;
using UI_Script.World;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Rendering;

// class for representing part on the world
public partial class DrawableElement : DrawableElementBase
{
    /// <summary>
    /// Tag and name prefix for child objects that hold rotated box colliders;
    /// TryGetColliderDrawableElement uses it to climb two transform levels instead of one.
    /// </summary>
    public const string OrientedColliderTag = "OrientedCollider";

    #region MEMBER VARIABLES

    // For batching.
    private Renderer[] _childRenderers = null;

    /// <summary>
    /// Current display state. UpdateEnableState, HandleCollisionState and
    /// UpdatePartColorRecursively change it, but UpdatePartColorRecursively leaves it unchanged
    /// while preview mode is on.
    /// </summary>
    public DrawableElementState State { get; set; }

    // The unity objects to be set in unity editor;

    [SerializeField] private MeshRenderer _faceMeshRenderer;

    [SerializeField] private MeshRenderer _faceLowMeshRenderer;

    [SerializeField] private MeshRenderer _edgeMeshRenderer;

    [SerializeField] private MeshRenderer _coloredFaceMeshRenderer;

    [SerializeField] private MeshRenderer _coloredFaceLowMeshRenderer;

    [SerializeField] private MeshFilter _faceMeshFilter;

    [SerializeField] private MeshFilter _faceLowMeshFilter;

    [SerializeField] private MeshFilter _edgeMeshFilter;

    [SerializeField] private MeshFilter _coloredFaceMeshFilter;

    [SerializeField] private MeshFilter _coloredFaceLowMeshFilter;

    [SerializeField]
    [FormerlySerializedAs("meshCollider")]
    private MeshCollider _meshCollider;

    /// <summary>
    /// Second mesh collider, added only when both a face mesh and a coloured face mesh exist; it
    /// carries the coloured face mesh.
    /// </summary>
    private MeshCollider _meshCollider2;

    public delegate void StateDelegate(DrawableElementState state);

    public StateDelegate OnTriggerCollision;

    /// <summary>
    /// Part prefab loaded once from Resources and shared by every instance that draws sub-parts.
    /// </summary>
    private static GameObject s_PartPrefab = null;

    /// <summary>
    /// Child object holding this element's trigger box colliders, or null when none were created;
    /// the collider count service is told when its colliders are destroyed.
    /// </summary>
    private GameObject _colliderObject;

    [FormerlySerializedAs("mReflectionProbe")]
    public ReflectionProbe _reflectionProbe;

    private static bool s_IsPreviewMode = false;

    /// <summary>
    /// True only while HandleCollisionState last put this element into Collision;
    /// UpdateCollisionStateGlobal re-evaluates only elements with this flag.
    /// </summary>
    private bool _receiveCollisionUpdate = false;
    /// <summary>
    /// Set by each probe render request and cleared once the deferred coroutine renders, so several
    /// requests in one frame cost one render.
    /// </summary>
    private bool _needsToRenderProbe = false;
    private bool _isStartedRenderProveCoRoutine = false;

    /// <summary>
    /// Contact counts between this element and one other element, split by whether this element's
    /// mesh colliders or its box colliders saw the contact; an entry with both counts at zero is
    /// removed from the table.
    /// </summary>
    private struct CollisionCountEntry
    {
        public int InstanceID;
        public int CountInMyMeshCollider;
        public int CountInMyBoxColliders;
        public DrawableElement DrawableElement;

        public bool IsEmpty => this.CountInMyMeshCollider == 0 && this.CountInMyBoxColliders == 0;
    }

    private partial class CollisionCountTable
    {
        /// <summary>
        /// Number of live entries at the front of _entries; slots past it hold stale data that
        /// GetOrCreateEntry overwrites.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Live entries only. Callers iterate it while changing other elements' tables, never this
        /// one, so the span stays valid.
        /// </summary>
        public Span<CollisionCountEntry> Entries => this._entries.AsSpan(0, this.Count);

        private CollisionCountEntry[] _entries;

        /// <summary>
        /// Drops all entries by resetting the count only; the array is kept for reuse.
        /// </summary>
        public void Clear()
        {
            this.Count = 0;
        }

        public bool Remove(int instanceId)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                if (this._entries[i].InstanceID != instanceId) { continue; }
                this.RemoveAt(i);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Swap-remove: the last live entry moves into the freed slot, so order is not kept. For
        /// example, removing index 0 from [A,B,C] leaves [C,B].
        /// </summary>
        private void RemoveAt(int index)
        {
            this._entries[index] = this._entries[this.Count - 1];
            --this.Count;
        }

        /// <summary>
        /// Linear search by instance ID; a missing entry is appended with zero counts, and its slot
        /// index is returned so the caller can remove it again.
        /// </summary>
        private ref CollisionCountEntry GetOrCreateEntry(int instanceId, DrawableElement element, out int index)
        {
            for (index = 0; index < this.Count; ++index)
            {
                if (this._entries[index].InstanceID == instanceId)
                {
                    return ref this._entries[index];
                }
            }

            if (this._entries == null || this.Count == this._entries.Length)
            {
                // Capacity starts at 4 and doubles when full, for example 4, then 8, then 16.
                Array.Resize(ref this._entries, Math.Max(4, this.Count * 2));
            }

            index = this.Count++;
            this._entries[index] = new CollisionCountEntry { InstanceID = instanceId, DrawableElement = element };
            return ref this._entries[index];
        }

        public bool TryModifyCountInMyMeshCollider(int instanceId, DrawableElement element,
            int increment, out int newCount)
        {
            // A missing entry is created before the sign check; a rejected decrement removes it
            // again when both its counts are zero.
            ref CollisionCountEntry entry = ref this.GetOrCreateEntry(instanceId, element, out var index);
            // A decrement below zero is refused without changing the count; newCount reports 0 and
            // the call returns false.
            if (entry.CountInMyMeshCollider + increment < 0)
            {
                if (entry.IsEmpty)
                {
                    this.RemoveAt(index);
                }

                Debug.LogError("Trying to make collision count negative.", element);
                newCount = 0;
                return false;
            }

            entry.CountInMyMeshCollider += increment;
            newCount = entry.CountInMyMeshCollider;

            if (entry.IsEmpty)
            {
                this.RemoveAt(index);
            }

            return true;
        }

        /// <summary>
        /// Same rules as the mesh-collider variant, applied to contacts seen by this element's box
        /// colliders.
        /// </summary>
        public bool TryModifyCountInMyBoxColliders(int instanceId, DrawableElement element,
            int increment, out int newCount)
        {
            ref CollisionCountEntry entry = ref this.GetOrCreateEntry(instanceId, element, out var index);
            if (entry.CountInMyBoxColliders + increment < 0)
            {
                if (entry.IsEmpty)
                {
                    this.RemoveAt(index);
                }

                Debug.LogError("Trying to make collision count negative.", element);
                newCount = 0;
                return false;
            }

            entry.CountInMyBoxColliders += increment;
            newCount = entry.CountInMyBoxColliders;

            if (entry.IsEmpty)
            {
                this.RemoveAt(index);
            }

            return true;
        }

        /// <summary>
        /// Zeroes the box-collider count for one element and removes its entry if the mesh count is
        /// also zero; returns false when no entry matches.
        /// </summary>
        public bool ClearCountInMyBoxColliders(int instanceId)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                ref CollisionCountEntry entry = ref this._entries[i];
                if (entry.InstanceID != instanceId) { continue; }

                entry.CountInMyBoxColliders = 0;

                if (entry.IsEmpty)
                {
                    this.RemoveAt(i);
                }

                return true;
            }

            return false;
        }

        public void ClearAllCountsInMyBoxColliders()
        {
            for (int i = 0; i < this.Count; ++i)
            {
                ref CollisionCountEntry entry = ref this._entries[i];
                entry.CountInMyBoxColliders = 0;

                if (entry.IsEmpty)
                {
                    // After a swap-remove, the entry moved into slot i has not been checked yet,
                    // so i steps back. For [A,B,C] with A emptied, C moves to slot 0 and is
                    // examined next.
                    this.RemoveAt(i--);
                }
            }
        }
        
        /// <summary>
        /// Mirror of ClearCountInMyBoxColliders for the mesh-collider count, used when another
        /// element's box colliders stop existing or are disabled.
        /// </summary>
        public bool ClearCountInMyMeshCollider(int instanceId)
        {
            for (int i = 0; i < this.Count; ++i)
            {
                ref CollisionCountEntry entry = ref this._entries[i];
                if (entry.InstanceID != instanceId) { continue; }

                entry.CountInMyMeshCollider = 0;

                if (entry.IsEmpty)
                {
                    this.RemoveAt(i);
                }

                return true;
            }

            return false;
        }

        public void ClearAllCountsInMyMeshCollider()
        {
            for (int i = 0; i < this.Count; ++i)
            {
                ref CollisionCountEntry entry = ref this._entries[i];
                entry.CountInMyMeshCollider = 0;

                if (entry.IsEmpty)
                {
                    this.RemoveAt(i--);
                }
            }
        }
    }

    /// <summary>
    /// Every live element, added in Awake and removed in OnDestroy, so global collision updates can
    /// reach all of them.
    /// </summary>
    private static readonly List<DrawableElement> s_DrawableElementList = new();

    public static bool IsPreviewMode
    {
        get => s_IsPreviewMode;
        // On a change, every part in the current world is recoloured with its normal colours. When
        // preview ends, elements still flagged as colliding re-apply their collision state.
        set
        {
            if (s_IsPreviewMode == value) { return; }

            s_IsPreviewMode = value;

            foreach (var keyValuePair in GameWorld.Current.LDrawPartToDrawableElementDic)
            {
                keyValuePair.Value.UpdateWithoutCollisionEffect(keyValuePair.Key.ColorCode);
            }

            if (!s_IsPreviewMode)
            {
                UpdateCollisionStateGlobal();
            }
        }
    }

    /// <summary>
    /// Re-runs HandleCollisionState only for elements that last entered Collision, for example
    /// after preview mode ends.
    /// </summary>
    public static void UpdateCollisionStateGlobal()
    {
        foreach (DrawableElement drawableElement in s_DrawableElementList)
        {
            if (drawableElement._receiveCollisionUpdate)
            {
                drawableElement.HandleCollisionState();
            }
        }
    }

    /// <summary>
    /// When false, UpdatePartColorRecursively returns before assigning materials for the Show and
    /// Collision states, so those states keep the current colours.
    /// </summary>
    public static bool IsCollisionColorChange { get; set; } = true;

    /// <summary>
    /// Cached lazily; HandlePartModelModified resets it to null so that renderers are gathered
    /// again after the model changes.
    /// </summary>
    public UnityEngine.Renderer[] ChildRenderers =>
        this._childRenderers ?? (this._childRenderers = GetComponentsInChildren<Renderer>());

    public MeshRenderer FaceMeshRenderer => this._faceMeshRenderer;
    public MeshRenderer FaceLowMeshRenderer => this._faceLowMeshRenderer;

    /// <summary>
    /// Child elements keyed by the sub-part they draw. HandlePartModelModified adds and destroys
    /// entries to match the model's sub-parts.
    /// </summary>
    public readonly Dictionary<LDrawPart, DrawableElement> SubPartToDeMap = new();

    /// <summary>
    /// Raised after HandleMeshModified reassigns meshes. A parent subscribes only for sub-parts
    /// whose model is a generated mesh.
    /// </summary>
    private event Action OnMeshModified;

    /// <summary>
    /// When false, the element ignores trigger enter and exit events, so it never counts contacts
    /// of its own.
    /// </summary>
    private bool _hasRigidBody = true;

    #endregion

    #region MEMBER FUNCTIONS

    public event Action<Collider> OnCollision;

    private Transform _transform;

    /// <summary>
    /// Caches the component's transform on first use.
    /// </summary>
    private Transform Transform
    {
        get
        {
            if (this._transform == null)
            {
                this._transform = transform;
            }

            return this._transform;
        }
    }

    // collider count for each element
    private CollisionCountTable _collisionCountTable;
    /// <summary>
    /// Captured in Awake and used as the key under which other elements record contacts with this
    /// one.
    /// </summary>
    private int _instanceId;

    public int ColorCodeForStabilityTest { get; set; }

    /// <summary>
    /// Frame in which Draw or the last model change ran.
    /// </summary>
    public int CreatedFrame { get; private set; }

    /// <summary>
    /// Dirty flag read and cleared by LateUpdate, so several colour requests in one frame apply
    /// once.
    /// </summary>
    private bool _needsToUpdatePartColor = false;

    private bool _isDividedPart = false;
    
    /// <summary>
    /// Element that created this one through DrawSubPart; divided parts forward trigger events and
    /// colour updates to it.
    /// </summary>
    private DrawableElement _parentElement = null;

    /// <summary>
    /// The probe is fitted to the face mesh bounds only once, the first time a face mesh is
    /// available.
    /// </summary>
    private bool _hasSetProbePosition = false;

    private void Awake()
    {
        this._instanceId = this.GetInstanceID();
        s_DrawableElementList.Add(this);
    }

    /// <summary>
    /// At rendering quality 3 or below the probe is always off. Above that it is on only for
    /// transparent, metal or glitter colours; an unknown colour leaves it off.
    /// </summary>
    private void UpdateReflectionProbe(int colorCode)
    {
        if (Preferences.Instance.Appearance.RenderingQuality.Value <= 3)
        {
            SetReflectionProbeEnabled(false);
            return;
        }

        var color = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        bool enable = color is
        {
            ColorType: ColorType.Transparent or ColorType.Metal or ColorType.Glitter,
        };

        SetReflectionProbeEnabled(enable);
    }

    private void SetReflectionProbeEnabled(bool enable)
    {
        if (!enable && this._reflectionProbe == null) { return; }
        if (this._faceMeshRenderer == null) { return; }

        // The probe box takes the face mesh bounds; near clip is the bounds diagonal. For bounds
        // size (2,2,1), near clip becomes 3.
        if (!this._hasSetProbePosition && this._reflectionProbe != null)
        {
            if (MeshSet?.FaceMesh != null)
            {
                this._hasSetProbePosition = true;
                this._reflectionProbe.transform.localPosition = MeshSet.FaceMesh.bounds.center;
                this._reflectionProbe.size = MeshSet.FaceMesh.bounds.size;
                this._reflectionProbe.nearClipPlane = MeshSet.FaceMesh.bounds.size.magnitude;
            }
        }

        // The object and the component are toggled together; when enabled, both face renderers
        // blend probes and the probe renders once right away.
        this._reflectionProbe.gameObject.SetActive(enable);
        this._reflectionProbe.enabled = enable;

        if (this._reflectionProbe.enabled)
        {
            this._faceMeshRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            if (this._faceLowMeshRenderer)
            {
                this._faceLowMeshRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            }   

            this._reflectionProbe.RenderProbe();
        }
    }

    private void DrawSubPart(LDrawPart subPart, bool isDividedPart, int colorCode, bool addToGameWorld, bool drawEdge,
        bool addRigidbody = true)
    {
        // The prefab is loaded on first use. The new object is moved under this element without
        // keeping world position, so the sub-part's local position, rotation and scale apply
        // relative to this part.
        if (s_PartPrefab == null)
            s_PartPrefab = Resources.Load("Part") as GameObject;

        GameObject newPart = Instantiate(s_PartPrefab, this.Transform.root);
        // Object name is the sub-part name, an underscore and the colour code used, for example a
        // colour code of 4 gives a name ending in _4.
        newPart.name = subPart.PartName + "_" + colorCode;
        newPart.layer = this.gameObject.layer;
        newPart.transform.SetParent(this.Transform, false);
        newPart.transform.localScale = subPart.Scale;
        newPart.transform.SetLocalPositionAndRotation(subPart.Position, subPart.Rotation);
        var de = newPart.GetComponent<DrawableElement>();

        // Only generated-mesh models report mesh changes upward; the parent then rebuilds its
        // collision state through HandleSubPartMeshModified.
        if (subPart.Model.IsModelForGeneratedMesh)
        {
            de.OnMeshModified += this.HandleSubPartMeshModified;
        }

        this.SubPartToDeMap[subPart] = de;
        if (addToGameWorld)
        {
            // Collision events of child elements are re-raised by this element through
            // HandleCollisionInSubPartOrDividedPart, but only for elements in the game world.
            de.OnCollision += HandleCollisionInSubPartOrDividedPart;
        }

        de.Draw(subPart, colorCode, drawEdge, addToGameWorld, isDividedPart, addRigidbody, this);

        // A child starts in Show when this element is in Show; in every other state it starts
        // Normal.
        if (State == DrawableElementState.Show)
        {
            de.UpdateEnableState(DrawableElementState.Show);
        }
        else
        {
            de.UpdateEnableState(DrawableElementState.Normal);
        }
    }

    protected override void HandlePartTransformChanged()
    {
        base.HandlePartTransformChanged();

        // The element's local transform is copied from the part data, so the scene follows model
        // edits; an active probe is re-rendered on the next frame.
        Transform.localPosition = this.LDrawPart.Position;
        Transform.localRotation = this.LDrawPart.Rotation;
        Transform.localScale = this.LDrawPart.Scale;

        if (this._reflectionProbe != null && this._reflectionProbe.enabled)
        {
            HandleRenderProve();
        }
    }

    protected override void HandlePartVisibilityChanged()
    {
        base.HandlePartVisibilityChanged();
        
        if (this.LDrawPart.IsHided)
        {
            // Deactivating the object triggers OnDisable, which drops every recorded contact of
            // this element.
            this.gameObject.SetActive(false);
        }
        else
        {
            this.gameObject.SetActive(true);
            
            // On show, the collision state is re-evaluated, since contacts may have changed while
            // hidden.
            HandleCollisionState();

            if (this._reflectionProbe != null && this._reflectionProbe.enabled)
            {
                HandleRenderProve();
            }
        }
    }

    private void HandleSubPartMeshModified()
    {
        // With collision checking off, the collider refresh is skipped.
        if (!Preferences.Instance.BelleMexConfig.UseCollisionCheck) { return; }

        this.ClearCollision();
        // Contacts are dropped first, and the colliders are then cycled so that physics reports
        // the overlaps again against the new mesh.
        this.RefreshCollider();
        this.HandleCollisionState();
    }

    protected override void HandleMeshModified()
    {
        base.HandleMeshModified();
        
        if (this._faceMeshFilter)
        {
            this._faceMeshFilter.sharedMesh = MeshSet.FaceMesh;
        }
        if (this._faceLowMeshFilter)
        {
            this._faceLowMeshFilter.sharedMesh = MeshSetLod1?.FaceMesh;
        }

        if (this._edgeMeshFilter)
        {
            // When no edge mesh was assigned yet, a recolour is requested. Parts using colour 16,
            // LDraw's inherited main colour, and divided parts are recoloured by their parent,
            // because HandleUpdatePartColorByState ignores such parts.
            if (this._edgeMeshFilter.sharedMesh == null)
            {
                if (this.LDrawPart.ColorCode == 16 || this._isDividedPart)
                {
                    this._parentElement.HandleUpdatePartColorByState();
                }
                else
                {
                    this.HandleUpdatePartColorByState();
                }
            }

            this._edgeMeshFilter.sharedMesh = MeshSet.EdgeMesh;
        }

        // A dedicated collider mesh is preferred; without one the face mesh is used for collision.
        if (MeshSet.ColliderMesh != null)
        {
            this._meshCollider.sharedMesh = MeshSet.ColliderMesh;
        }
        else
        {
            this._meshCollider.sharedMesh = MeshSet.FaceMesh;
        }

        this.OnMeshModified?.Invoke();
    }

    protected override void HandlePartModelModified( LDrawPart part)
    {
        base.HandlePartModelModified(part);
        
        if (part.Model == null)
        {
            return;
        }

        // Before the old box colliders go away, the contacts they recorded are cleared on both
        // sides so no other element keeps a stale count.
        if (this._colliderObject != null)
        {
            this.ClearCollisionByMyBoxCollider();
            ColliderCountMonitoringService.Instance.DestroyCollidersInGameObject(this._colliderObject);
            Destroy(this._colliderObject);
            this._colliderObject = null;
        }

        this._childRenderers = null;

        this.CreatedFrame = Time.frameCount;

        // Collects every sub-part of the new model, so that child elements whose sub-part no
        // longer exists can be found below.
        var subPartOfMDicNew = new HashSet<LDrawPart>();
        foreach (LDrawStep step in part.Model.Steps)
        {
            var count = step.SubPrimitives.Count;
            for (int i = 0; i < count; i++)
            {
                LDrawPart sp = step.SubPrimitives[i] as LDrawPart;
                if (sp == null)
                {
                    continue;
                }

                subPartOfMDicNew.Add(sp);
                if (!this.SubPartToDeMap.ContainsKey(sp))
                {
                    // Only new sub-parts whose model is flattened or rendered as a sub-model get
                    // an element. They are divided parts unless the parent model is a user-level
                    // sub-model, and the main colour code resolves to the part's colour.
                    if (sp.Model != null && (sp.Model.IsFlattened || sp.Model.IsRenderedAsSubModel))
                    {
                        // A rigid body is added unless the model is a flexible brick of the
                        // complete flexible, partially deformable or complete deformable flex
                        // kind.
                        bool addRigidbody =
                            !part.Model.IsFlexibleBrick || part.Model.PartInfo.FlexiblePartType is
                                not (FlexiblePartType.CompleteFlexible or FlexiblePartType.PartiallyDeformable or
                                FlexiblePartType.CompleteDeformableFlex);

                        DrawSubPart(sp, !part.Model.IsUserLevelSubModel,
                            sp.ColorCode == LDrawColor.MainColorCode ? part.ColorCode : sp.ColorCode, true,
                            Preferences.Instance.Appearance.OutlineEdge.Value, addRigidbody);
                    }
                }
            }
        }

        // Stale keys are gathered first, because the dictionary cannot be changed while its keys
        // are enumerated.
        var removeList = new HashSet<LDrawPart>();
        foreach (LDrawPart subPart in this.SubPartToDeMap.Keys)
        {
            if (!subPartOfMDicNew.Contains(subPart))
            {
                // Destroyed immediately, so the removed sub-part objects are gone before this
                // frame continues.
                DestroyImmediate(this.SubPartToDeMap[subPart].gameObject);
                removeList.Add(subPart);
            }
        }

        foreach (LDrawPart lPart in removeList)
        {
            this.SubPartToDeMap.Remove(lPart);
        }
    }

    public void UpdateEnableState(DrawableElementState parentState = DrawableElementState.Normal,
        List<LDrawPart> editingPartTree = null, HashSet<LDrawPart> enabledPartSet = null)
    {
        if (this.LDrawPart == null)
        {
            return;
        }

        // A Normal request becomes Show for a part outside a given enabled set, unless the part is
        // a user-level sub-model.
        if (parentState == DrawableElementState.Normal &&
            enabledPartSet != null && !enabledPartSet.Contains(this.LDrawPart) &&
            !this.LDrawPart.Model.IsUserLevelSubModel)
        {
            parentState = DrawableElementState.Show;
        }

        // Leaving Collision always drops recorded contacts first, so counts never outlive a state
        // change.
        if (State == DrawableElementState.Collision)
        {
            this.ClearCollision();
        }

        // User-level sub-models and modified assembly bricks pass state down to their children.
        // Only user-level sub-models return here; modified assembly bricks keep their own State
        // untouched above and then continue to the leaf logic below.
        if (this.LDrawPart.Model.IsUserLevelSubModel ||
            this.LDrawPart.Model.IsModifiedAssemblyBrick)
        {
            // editingPartTree is a path from this element down to the part being edited.
            if (editingPartTree != null)
            {
                // When the path ends here, or an editing part is set, every child becomes Normal.
                // Modified assembly bricks pass no enabled set down.
                if (((AssemblyManager.Instance.EditingPart == null && editingPartTree.Count == 1) ||
                     (AssemblyManager.Instance.EditingPart != null && editingPartTree.Count > 0)))
                {
                    foreach (DrawableElement de in this.SubPartToDeMap.Values)
                    {
                        de.UpdateEnableState(DrawableElementState.Normal, null,
                            this.LDrawPart.Model.IsModifiedAssemblyBrick ? null : enabledPartSet);
                    }

                    if (!this.LDrawPart.Model.IsModifiedAssemblyBrick)
                    {
                        State = DrawableElementState.Normal;
                    }
                }
                else
                {
                    // Otherwise the head of the path, this element, is dropped. The child that
                    // matches the next entry gets the rest of the path, and all its siblings are
                    // shown dimmed.
                    var cpEditingPartList = new List<LDrawPart>(editingPartTree);
                    cpEditingPartList.RemoveAt(0);
                    foreach (LDrawPart lPart in this.SubPartToDeMap.Keys)
                    {
                        var childDe = this.SubPartToDeMap[lPart];
                        if (lPart == cpEditingPartList[0])
                        {
                            childDe.UpdateEnableState(DrawableElementState.Normal, cpEditingPartList,
                                this.LDrawPart.Model.IsModifiedAssemblyBrick ? null : enabledPartSet);
                        }
                        else
                        {
                            childDe.UpdateEnableState(DrawableElementState.Show, null);
                        }
                    }

                    if (!this.LDrawPart.Model.IsModifiedAssemblyBrick)
                    {
                        State = DrawableElementState.Show;
                    }
                }
            }
            else
            {
                foreach (DrawableElement de in this.SubPartToDeMap.Values)
                {
                    de.UpdateEnableState(parentState, null, enabledPartSet);
                }

                if (!this.LDrawPart.Model.IsModifiedAssemblyBrick)
                {
                    State = parentState;
                }
            }

            if (!this.LDrawPart.Model.IsModifiedAssemblyBrick)
            {
                return;
            }
        }

        // Leaf parts turn Normal for Normal or TransparentWhenSelected requests and turn Show for
        // anything else. An element already in the target state returns at once.
        if ((parentState == DrawableElementState.Normal || parentState == DrawableElementState.TransparentWhenSelected))
        {
            if (State == DrawableElementState.Normal)
            {
                return;
            }

            State = DrawableElementState.Normal;
            UpdatePartColorRecursively(State, this.LDrawPart.ColorCode);
            // Normal parts move their box colliders to the Default layer and re-render an active
            // probe; Show parts move them to the Collider layer.
            ChangeLayerOfBoxCollider("Default");

            if (this._reflectionProbe != null && this._reflectionProbe.enabled)
            {
                HandleRenderProve();
            }
        }
        else
        {
            if (State == DrawableElementState.Show)
            {
                return;
            }

            State = DrawableElementState.Show;
            UpdatePartColorRecursively(State, this.LDrawPart.ColorCode);
            ChangeLayerOfBoxCollider("Collider");
        }
    }

    /// <summary>
    /// Recurses through all child elements. Disabling also clears the contacts recorded by this
    /// element's box colliders, on both sides.
    /// </summary>
    private void SetCollidersEnabled(bool enable)
    {
        if (this._colliderObject != null)
        {
            this._colliderObject.SetActive(enable);

            if (!enable)
                this.ClearCollisionByMyBoxCollider();
        }

        foreach (DrawableElement de in this.SubPartToDeMap.Values)
        {
            de.SetCollidersEnabled(enable);
        }
    }
    
    /// <summary>
    /// Disabling and re-enabling makes the physics engine treat existing overlaps as new contacts.
    /// The box-collider object is cycled only when active.
    /// </summary>
    private void RefreshCollider()
    {
        if (this._colliderObject != null && this._colliderObject.activeSelf)
        {
            this._colliderObject.SetActive(false);
            this._colliderObject.SetActive(true);

            this.ClearCollisionByMyBoxCollider();
        }

        if (this._meshCollider != null)
        {
            this._meshCollider.enabled = false;
            this._meshCollider.enabled = true;
        }

        foreach (DrawableElement de in this.SubPartToDeMap.Values)
        {
            de.RefreshCollider();
        }
    }

    /// <summary>
    /// Walks the transform hierarchy from this element and descends only into children that carry a
    /// DrawableElement. Each box-collider object becomes active exactly when collision checking is
    /// on; turning it off also clears the counts it recorded.
    /// </summary>
    public void SetUseCollisionRecursively(Transform trans = null)
    {
        DrawableElement de;
        if (trans == null)
        {
            de = this;
            trans = this.Transform;
        }
        else
        {
            de = trans.GetComponent<DrawableElement>();
        }

        if (de == null)
            return;

        if (de._colliderObject != null)
        {
            de._colliderObject.SetActive(Preferences.Instance.BelleMexConfig.UseCollisionCheck);
            if (!Preferences.Instance.BelleMexConfig.UseCollisionCheck)
                de.ClearCollisionByMyBoxCollider();
        }

        int childCount = trans.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = trans.GetChild(i);

            if (child.GetComponent<DrawableElement>() != null)
            {
                this.SetUseCollisionRecursively(child);
            }
        }
    }

    /// <summary>
    /// Builds the material request from which renderers are present. The face flags check the
    /// high-detail renderer and the low-detail filter. A model that is a generated string sets
    /// IsString.
    /// </summary>
    private bool TryGetMaterials(DrawableElementState state, int colorCode, bool existsInWorld,
        out BrickMaterials materials)
    {
        bool hasFaceMesh = this._faceMeshRenderer != null;
        bool hasLowFaceMesh = this._faceLowMeshFilter != null;
        bool hasColoredFaceMesh = this._coloredFaceMeshRenderer != null;
        bool hasColoredLowFaceMesh = this._coloredFaceLowMeshFilter != null;
        bool hasEdgeMesh = this._edgeMeshRenderer != null;
        if (!IBrickMaterialService.Instance.TryGetBrickMaterials(new BrickMaterialParameters()
            {
                State = state,
                ColorCode = colorCode,
                IsString = this.LDrawPart != null && this.LDrawPart.Model is
                {
                    IsModelForGeneratedString: true
                },
                ExistsInWorld = existsInWorld,
                HasFace = hasFaceMesh || hasLowFaceMesh,
                HasColoredFace = hasColoredFaceMesh || hasColoredLowFaceMesh,
                HasEdge = hasEdgeMesh,
                ColorCodeForStabilityTest = this.ColorCodeForStabilityTest,
            }, out materials))
        {
            return false;
        }

        // When the materials allow textures and the model has an atlas, the face material is
        // replaced by the atlas material for this colour.
        if (materials.MaterialForFace != null && materials.AllowTexture &&
            this.LDrawPart is { Model: { Atlas: not null } })
        {
            materials.MaterialForFace = this.LDrawPart.Model.Atlas.GetMaterial(colorCode, materials.MaterialForFace);
        }

        return true;
    }

    public void UpdatePartColorRecursively(DrawableElementState state, int newColorCode)
    {
        if (!IsPreviewMode)
        {
            State = state;
        }

        if (this.LDrawPart == null)
        {
            return;
        }

        // Mesh colliders are switched on first and then off again for Show, so shown parts never
        // take part in mesh-collider contacts, and their mesh-side counts are cleared.
        this._meshCollider.enabled = true;
        if (this._meshCollider2 != null)
        {
            this._meshCollider2.enabled = true;
        }

        if (state == DrawableElementState.Show)
        {
            if (this._meshCollider != null)
            {
                this._meshCollider.enabled = false;
            }

            if (this._meshCollider2 != null)
            {
                this._meshCollider2.enabled = false;
            }

            ClearCollisionByMyMeshCollider();
        }

        // Only Normal and TransparentWhenSelected re-evaluate the reflection probe; other states
        // leave it as it was.
        if (state == DrawableElementState.Normal || state == DrawableElementState.TransparentWhenSelected)
        {
            UpdateReflectionProbe(newColorCode);
        }

        if (state == DrawableElementState.Show || state == DrawableElementState.Collision)
        {
            if (!IsCollisionColorChange)
            {
                return;
            }
        }

        if (this.TryGetMaterials(state, newColorCode, true, out var materials))
        {
            if (this._faceMeshRenderer != null)
            {
                this._faceMeshRenderer.sharedMaterial = materials.MaterialForFace;
            }

            if (this._faceLowMeshRenderer != null)
            {
                this._faceLowMeshRenderer.sharedMaterial = materials.MaterialForFace;
            }

            if (this._coloredFaceMeshRenderer != null)
            {
                this._coloredFaceMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;
            }

            if (this._coloredFaceLowMeshRenderer != null)
            {
                this._coloredFaceLowMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;
            }

            if (this._edgeMeshRenderer != null)
            {
                this._edgeMeshRenderer.sharedMaterial = materials.MaterialForEdge;
            }
        }

        // Child elements are recoloured only for sub-model and divided-vertex parts. A child with
        // the main colour code takes newColorCode, and any other child keeps its own colour.
        if (this.LDrawPart.Model.IsRenderedAsSubModel ||
            this.LDrawPart.Model.subPartsForDividingVertex != null)
        {
            foreach (DrawableElement de in this.SubPartToDeMap.Values)
            {
                if (!IsPreviewMode)
                {
                    de.State = state;
                }

                if (de.LDrawPart.ColorCode == LDrawColor.MainColorCode)
                {
                    de.UpdatePartColorRecursively(state, newColorCode);
                }
                else
                {
                    de.UpdatePartColorRecursively(state, de.LDrawPart.ColorCode);
                }
            }
        }
    }

    protected override void HandlePartColorChanged()
    {
        base.HandlePartColorChanged();

        this.HandleUpdatePartColorByState();
    }

    /// <summary>
    /// A selected part moves to Unity's Ignore Raycast layer and, with collision checking on, loses
    /// its colliders and their contacts. Deselecting restores the Default layer and the colliders.
    /// </summary>
    protected override void HandlePartSelectionStateChanged(LDrawPart part)
    {
        base.HandlePartSelectionStateChanged(part);
        
        if (part.IsSelected)
        {
            ChangeLayer("Ignore Raycast");

            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
            {
                this.SetCollidersEnabled(false);
            }

            this.HandleUpdatePartColorByState();
        }
        else
        {
            ChangeLayer("Default");

            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
            {
                this.SetCollidersEnabled(true);
            }
        }
    }

    private void ChangeLayer(string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);
        this.gameObject.layer = layer;
        foreach (DrawableElement de in this.SubPartToDeMap.Values)
        {
            de.ChangeLayer(layerName);
        }
    }

    private void ChangeLayerOfBoxCollider(string layerName)
    {
        if (this._colliderObject != null)
        {
            int layer = LayerMask.NameToLayer(layerName);
            this._colliderObject.layer = layer;
        }

        foreach (DrawableElement de in this.SubPartToDeMap.Values)
        {
            de.ChangeLayer(layerName);
        }
    }

    /// <summary>
    /// Draw must run before the element is used. It records the part and its parent, resets state
    /// and visibility, creates child elements, assigns meshes and materials, and, when the part is
    /// in the world, builds colliders and fits the probe.
    /// </summary>
    public void Draw(LDrawPart part, int colorCode, bool drawEdge = true, bool addToGameWorld = true,
        bool isDividedPart = false, bool addRigidBody = true, DrawableElement parentDrawableElement = null)
    {
        this._hasRigidBody = addRigidBody;

        this.CreatedFrame = Time.frameCount;

        this.SetLDrawPart(part, addToGameWorld);
        this._isDividedPart = isDividedPart;
        this._parentElement = parentDrawableElement;

        // Only the map is reset here; child elements are created again below.
        this.SubPartToDeMap.Clear();

        // Elements in the world without a rigid body lose the Rigidbody component, and their
        // trigger handlers ignore contacts.
        if (addToGameWorld && !addRigidBody)
        {
            Destroy(this.GetComponent<Rigidbody>());
        }

        UpdateEnableState(DrawableElementState.Normal);

        HandlePartVisibilityChanged();

        // Sub-parts of a sub-model are divided parts unless the model is a user-level sub-model. A
        // sub-part with the main colour code takes the colour passed in.
        bool useUnpackedModelForCollider = false;
        if (part.Model.IsRenderedAsSubModel)
        {
            if (!part.Model.IsUserLevelSubModel)
                useUnpackedModelForCollider = true;

            foreach (LDrawStep step in part.Model.Steps)
            {
                int stepCount = step.SubPrimitives.Count;
                for (int j = 0; j < stepCount; j++)
                {
                    var prim = step.SubPrimitives[j];
                    LDrawPart sp = prim as LDrawPart;
                    if (sp == null)
                    {
                        continue;
                    }
                    
                    int subPartColorCode = prim.ColorCode;

                    if (subPartColorCode == LDrawColor.MainColorCode)
                    {
                        subPartColorCode = colorCode;
                    }
                    
                    bool addRigidbody =
                        !part.Model.IsFlexibleBrick || part.Model.PartInfo.FlexiblePartType is
                            not (FlexiblePartType.CompleteFlexible or FlexiblePartType.PartiallyDeformable or
                            FlexiblePartType.CompleteDeformableFlex);

                    DrawSubPart(sp, useUnpackedModelForCollider, subPartColorCode, addToGameWorld, drawEdge,
                        addRigidbody);
                }
            }
        }

        // Parts split for vertex division always create divided child elements, which forward
        // collisions and colour updates to this element.
        if (part.Model.subPartsForDividingVertex != null)
        {
            for (var j = 0;
                 j < part.Model.subPartsForDividingVertex.Count;
                 ++j)
            {
                LDrawPart sp = part.Model.subPartsForDividingVertex[j];

                int subPartColorCode = sp.ColorCode;

                if (subPartColorCode == LDrawColor.MainColorCode)
                {
                    subPartColorCode = colorCode;
                }

                DrawSubPart(sp, true, subPartColorCode, addToGameWorld, drawEdge, addRigidBody);
            }
        }

        LDrawModel lDrawModelOfcoliderMesh = null;

        // Outside the world the LOD group is removed. Inside it, the second-level mesh set comes
        // from the library model with the part's file name, and falls back to the part's own
        // model.
        if (!addToGameWorld)
            DestroyImmediate(this.GetComponent<LODGroup>());
        else
            lDrawModelOfcoliderMesh =
                ModelLibrary.Instance.GetModelForFileName(part.PartName, true);

        // A lookup failure is logged, but drawing continues with whatever the out parameter holds.
        bool valid = this.TryGetMaterials(DrawableElementState.Normal, colorCode, addToGameWorld, out var materials);
        if (!valid)
        {
            Debug.LogException(
                new Exception($"Failed to get materials for part: {part.PartName}, color code: {colorCode}"));
        }

        if (lDrawModelOfcoliderMesh == null)
            lDrawModelOfcoliderMesh = part.Model;

        var meshSet = ILDrawModelMeshService.Instance.GetMeshSetForModel(part.Model);
        var lod1MeshSet = addToGameWorld ? ILDrawModelMeshService.Instance.GetMeshSetForModel(lDrawModelOfcoliderMesh) : null;

        SetMeshSets(meshSet, lod1MeshSet);
        
        this._faceMeshRenderer.sharedMaterial = materials.MaterialForFace;
        this._faceMeshFilter.sharedMesh = MeshSet.FaceMesh;

        if (addToGameWorld)
        {
            this._faceLowMeshRenderer.sharedMaterial = materials.MaterialForFace;
            this._faceLowMeshFilter.sharedMesh = MeshSetLod1.FaceMesh;
        }

        this._coloredFaceMeshFilter.sharedMesh = MeshSet.ColoredFaceMesh;
        this._coloredFaceMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;

        if (addToGameWorld)
        {
            this._coloredFaceLowMeshFilter.sharedMesh = MeshSetLod1.ColoredFaceMesh;
            this._coloredFaceLowMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;
        }

        if (this._edgeMeshRenderer != null && MeshSet.EdgeMesh)
        {
            this._edgeMeshFilter.sharedMesh = MeshSet.EdgeMesh;

            this._edgeMeshRenderer.sharedMaterial = materials.MaterialForEdge;
        }

        // One mesh collider is used when only one of face and coloured face mesh exists. When both
        // exist, a second collider is added for the coloured face mesh.
        if (addToGameWorld)
        {
            if (MeshSet.ColoredFaceMesh == null)
            {
                this._meshCollider.sharedMesh = MeshSet.FaceMesh;
                this._meshCollider2 = null;
            }
            else if (MeshSet.FaceMesh == null)
            {
                this._meshCollider.sharedMesh = MeshSet.ColoredFaceMesh;
                this._meshCollider2 = null;
            }
            else
            {
                this._meshCollider.sharedMesh = MeshSet.FaceMesh;
                this._meshCollider2 = this.gameObject.AddComponent<MeshCollider>();
                this._meshCollider2.sharedMesh = MeshSet.ColoredFaceMesh;
            }

            if (!isDividedPart)
            {
                List<ICollider> lePrimitiveCollider = null;
                // Box colliders are built only for non-divided parts that are not user-level
                // sub-models or modified flexible or assembly bricks, and whose physics data is
                // loaded.
                if (!part.Model.IsUserLevelSubModel &&
                    ColliderDatabaseService.Instance.IsPhysicsForModelLoaded(part.PartName) &&
                    !part.Model.IsModifiedFlexibleOrAssemblyBrick)
                {
                    lePrimitiveCollider =
                        part.Model.ColliderList;
                }

                if (lePrimitiveCollider != null)
                {
                    // The box-collider object sits at the element's origin with unit scale, so
                    // collider data in part space maps directly; its trigger callbacks route to
                    // this element.
                    var boxCollider = Part_BoxCollider.Instantiate(this.Transform);
                    boxCollider.transform.localScale = Vector3.one;
                    boxCollider.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
                    boxCollider.onTriggerEnter = HandleBoxColliderTriggerEnter;
                    boxCollider.onTriggerExit = HandleBoxColliderTriggerExit;

                    GameObject newGameObjectForCollider = boxCollider.gameObject;

                    bool isColliderCreated = false;

                    int orientedColliderCount = 0;

                    foreach (ICollider pc in lePrimitiveCollider)
                    {
                        if (pc.ColliderType == ColliderType.Box)
                        {
                            ColliderBox pcb = (ColliderBox)pc;

                            // Each box is added only if the collider count service accepts its
                            // volume; rejected boxes are skipped without error.
                            if (ColliderCountMonitoringService.Instance.CanAddCollider((long)pcb.Volume))
                            {
                                var boxColl = CreateBoxCollider(pcb, newGameObjectForCollider,
                                    ref orientedColliderCount);
                                ColliderCountMonitoringService.Instance.TryAddCollider(boxColl);
                                isColliderCreated = true;
                            }
                        }
                    }

                    // The object is kept only if at least one box was added. It starts active only
                    // while collision checking is on.
                    if (isColliderCreated)
                    {
                        newGameObjectForCollider.SetActive(Preferences.Instance.BelleMexConfig.UseCollisionCheck);
                        this._colliderObject = newGameObjectForCollider;
                    }
                    else
                    {
                        Destroy(newGameObjectForCollider);
                        this._colliderObject = null;
                    }
                }
            }

            UpdateReflectionProbe(colorCode);
        }

        // Renderers for a missing face or coloured face mesh are destroyed and their fields set to
        // null. Later code checks these fields for null before using them.
        if (addToGameWorld)
        {
            if (MeshSet.FaceMesh == null)
            {
                Destroy(this._faceMeshRenderer.gameObject);
                Destroy(this._faceLowMeshRenderer.gameObject);
                this._faceMeshRenderer = null;
                this._faceLowMeshRenderer = null;

                this._faceMeshFilter = null;
                this._faceLowMeshFilter = null;
            }

            if (MeshSet.ColoredFaceMesh == null)
            {
                Destroy(this._coloredFaceMeshRenderer.gameObject);
                Destroy(this._coloredFaceLowMeshRenderer.gameObject);
                this._coloredFaceMeshRenderer = null;
                this._coloredFaceLowMeshRenderer = null;

                this._coloredFaceMeshFilter = null;
                this._coloredFaceLowMeshFilter = null;
            }
        }
    }

    /// <summary>
    /// Builds one trigger box. Unrotated and axis-aligned boxes go directly on the shared collider
    /// object; any other rotation gets its own tagged child object.
    /// </summary>
    private static BoxCollider CreateBoxCollider(ColliderBox colliderBox, GameObject newGameObjectForCollider,
        ref int orientedColliderCount)
    {
        Vector3 pos = colliderBox.TransformMatrix.GetPosition();
        Quaternion rot = colliderBox.TransformMatrix.rotation;
        Vector3 size = colliderBox.Extents * 2.0f;

        GameObject targetGameObject;
        if (RotationUtility.IsIdentity(rot))
        {
            targetGameObject = newGameObjectForCollider;
        }
        else if (RotationUtility.TryGetAxisAlignedRotation(rot, out Quaternion axisAlignedRot))
        {
            targetGameObject = newGameObjectForCollider;

            // Rotating the size vector can flip a component's sign. For 90 degrees about Y, size
            // (4,1,2) becomes (2,1,-4), and taking the absolute values gives (2,1,4).
            size = axisAlignedRot * size;
            // Floating point errors may cause a negative size not caused the coordinate transform above
            size.x = Mathf.Abs(size.x);
            size.y = Mathf.Abs(size.y);
            size.z = Mathf.Abs(size.z);
        }
        else
        {
            // If the rotation isn't axis aligned, instantiate a new
            // GameObject that we will rotate the box collider with
            targetGameObject = new GameObject($"{OrientedColliderTag}{orientedColliderCount++}");
            // The child holds the box position and rotation, so the collider centre is reset to
            // zero. The running count keeps the child names unique.
            targetGameObject.transform.SetParent(newGameObjectForCollider.transform, false);
            targetGameObject.transform.SetLocalPositionAndRotation(pos, rot);

            targetGameObject.tag = OrientedColliderTag;

            pos = Vector3.zero;
        }

        BoxCollider col = targetGameObject.AddComponent<BoxCollider>();
        col.size = size;
        col.center = pos;
        col.isTrigger = true;
        return col;
    }
    
    /// <summary>
    /// The probe coroutine flag is reset because coroutines on an inactive object stop running, and
    /// every recorded contact is dropped on both sides.
    /// </summary>
    private void OnDisable()
    {
        this._isStartedRenderProveCoRoutine = false;
        this.ClearCollision();
    }

    /// <summary>
    /// Called by the other element when its box colliders go away: its box contacts were recorded
    /// here as mesh-collider contacts under its instance ID.
    /// </summary>
    private void ClearCollisionByOtherBoxCollider(int instanceId)
    {
        this._collisionCountTable?.ClearCountInMyMeshCollider(instanceId);
        this.HandleCollisionState();
    }

    /// <summary>
    /// Tells each element that touched this element's box colliders to drop its matching mesh-side
    /// count, then zeroes this element's box counts. A non-empty table always triggers a state
    /// update.
    /// </summary>
    private void ClearCollisionByMyBoxCollider()
    {
        bool boxChanged = false;
        if (this._collisionCountTable is { Count: > 0 })
        {
            int myInstanceId = this._instanceId;
            foreach (var entry in this._collisionCountTable.Entries)
            {
                if (entry.CountInMyBoxColliders != 0)
                    entry.DrawableElement.ClearCollisionByOtherBoxCollider(myInstanceId);
            }

            boxChanged = true;
            this._collisionCountTable.ClearAllCountsInMyBoxColliders();
        }

        if (boxChanged)
        {
            this.HandleCollisionState();
        }
    }

    /// <summary>
    /// Called by another element when its mesh colliders stop counting; those contacts were
    /// recorded here as box-collider contacts.
    /// </summary>
    private void ClearCollisionByOtherMeshCollider(int instanceId)
    {
        this._collisionCountTable?.ClearCountInMyBoxColliders(instanceId);
        this.HandleCollisionState();
    }

    private void ClearCollisionByMyMeshCollider()
    {
        bool meshChanged = false;
        if (this._collisionCountTable is { Count: > 0 })
        {
            int myInstanceId = this._instanceId;
            foreach (var entry in this._collisionCountTable.Entries)
            {
                if (entry.CountInMyMeshCollider != 0)
                    entry.DrawableElement.ClearCollisionByOtherMeshCollider(myInstanceId);
            }

            meshChanged = true;
            this._collisionCountTable.ClearAllCountsInMyMeshCollider();
        }

        if (meshChanged)
        {
            this.HandleCollisionState();
        }
    }

    /// <summary>
    /// Removes every count for one element, after that element cleared its own table.
    /// </summary>
    private void ClearCollisionWithElement(int instanceId)
    {
        this._collisionCountTable?.Remove(instanceId);
        this.HandleCollisionState();
    }

    /// <summary>
    /// Each other element drops its whole entry for this element, and this table is emptied. The
    /// flag is reset even when no table exists.
    /// </summary>
    private void ClearCollision()
    {
        int myInstanceId = this._instanceId;

        this._receiveCollisionUpdate = false;

        if (this._collisionCountTable == null)
        {
            return;
        }

        foreach (var entry in this._collisionCountTable.Entries)
        {
            entry.DrawableElement.ClearCollisionWithElement(myInstanceId);
        }

        this._collisionCountTable.Clear();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_DrawableElementList.Remove(this);

        if (this._colliderObject != null)
        {
            ColliderCountMonitoringService.Instance.DestroyCollidersInGameObject(this._colliderObject);
            Destroy(this._colliderObject);
        }

        // The static preview flag is reset when any element is destroyed.
        s_IsPreviewMode = false; // prevent leak of preview state when changing file
        ClearCollision();
    }

    // Returns true of it's the first contact.
    private bool RegisterCollision(DrawableElement otherElement, bool isInMyBoxCollider)
    {
        // The table is created on first contact. A count reaching 1 means the first contact with
        // that element through this collider kind.
        var table = this._collisionCountTable ?? (this._collisionCountTable = new CollisionCountTable());
        int instanceId = otherElement._instanceId;

        if (isInMyBoxCollider)
        {
            return table.TryModifyCountInMyBoxColliders(instanceId, otherElement, 1, out int count) && count == 1;
        }
        
        return table.TryModifyCountInMyMeshCollider(instanceId, otherElement, 1, out int meshCount) && meshCount == 1;
    }

    private void EnterCollision(Collider other, bool isInMyBoxCollider)
    {
        // Contacts with colliders that belong to no element, or to this element, are ignored.
        if (!this.TryGetColliderDrawableElement(other, out var element) || element == this)
        {
            return;
        }

        // A divided part of this element overlapping it is not a collision. Any other divided part
        // is counted under its parent, so one neighbour yields one entry.
        if (element._isDividedPart && (this == element._parentElement))
        {
            return;
        }

        if (element._isDividedPart)
        {
            element = element._parentElement;
        }

        if (this.RegisterCollision(element, isInMyBoxCollider))
        {
            this.HandleCollisionState();
        }

        // The state notification and the collision event fire on every accepted enter, not only on
        // the first contact.
        this.OnTriggerCollision?.Invoke(DrawableElementState.Collision);

        this.OnCollision?.Invoke(other);
    }

    // Returns true if this is the last contact.
    private bool DeregisterCollision(DrawableElement otherElement, bool isInMyBoxCollider)
    {
        // With no table, no contact was ever recorded, so nothing can reach zero.
        var table = this._collisionCountTable;
        if (table == null) { return false; }

        int instanceId = otherElement._instanceId;

        if (isInMyBoxCollider)
        {
            return table.TryModifyCountInMyBoxColliders(instanceId, otherElement, -1, out int count) && count == 0;
        }
        
        return table.TryModifyCountInMyMeshCollider(instanceId, otherElement, -1, out int meshCount) && meshCount == 0;
    }

    private void ExitCollision(Collider other, bool isInMyBoxCollider)
    {
        // With no table, no contact was recorded, so the exit is ignored.
        if (this._collisionCountTable == null)
        {
            return;
        }
        
        if (!this.TryGetColliderDrawableElement(other, out var element) || element == this)
        {
            return;
        }

        if (element._isDividedPart && (this == element._parentElement))
        {
            return;
        }

        if (element._isDividedPart)
        {
            element = element._parentElement;
        }
        
        if (this.DeregisterCollision(element, isInMyBoxCollider))
        {
            this.HandleCollisionState();
        }

        this.OnTriggerCollision?.Invoke(DrawableElementState.TransparentWhenSelected);
    }

    private bool TryGetColliderDrawableElement(Collider other, out DrawableElement element)
    {
        // Mesh colliders sit on the element's own object. Plain box colliders sit on the
        // box-collider child, one level down, and oriented ones one level deeper.
        Component transformPath = other is not BoxCollider ? other :
            other.CompareTag(OrientedColliderTag) ? other.transform.parent.parent
            : other.transform.parent;

        return transformPath.TryGetComponent(out element);
    }

    /// <summary>
    /// Shown elements never enter Collision. Otherwise the element is in Collision while any
    /// contact entry exists and collision checking is on. Leaving Collision goes to
    /// TransparentWhenSelected, and a recolour is requested only when the state changes.
    /// </summary>
    private void HandleCollisionState()
    {
        if (this._collisionCountTable == null) { return; }
        if (State == DrawableElementState.Show) { return; }

        bool shouldBeInCollisionState =
            this._collisionCountTable.Count > 0 && Preferences.Instance.BelleMexConfig.UseCollisionCheck;

        if (shouldBeInCollisionState)
        {
            if (State is DrawableElementState.Collision or DrawableElementState.Show) { return; }
            State = DrawableElementState.Collision;
        }
        else
        {
            if (State is not (DrawableElementState.Collision or DrawableElementState.Show)) { return; }
            State = DrawableElementState.TransparentWhenSelected;
        }

        this._receiveCollisionUpdate = shouldBeInCollisionState;
        this.HandleUpdatePartColorByState();
    }

    private void OnTriggerEnter(Collider other)
    {
        this.HandleTriggerEnter(other, false);
    }

    private void HandleBoxColliderTriggerEnter(Collider other)
    {
        // Contacts between two box colliders are not counted; only another element's mesh collider
        // can enter this element's box colliders.
        if (other is BoxCollider) { return; }
        this.HandleTriggerEnter(other, true);
    }

    private void HandleTriggerEnter(Collider other, bool isFromMyBoxCollider)
    {
        // Elements created without a rigid body ignore trigger events; divided parts hand them to
        // their parent along with the collider kind.
        if (!this._hasRigidBody)
        {
            return;
        }

        if (this._isDividedPart)
        {
            _parentElement.EnterCollision(other, isFromMyBoxCollider);
        }
        else
        {
            EnterCollision(other, isFromMyBoxCollider);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        this.HandleTriggerExit(other, false);
    }

    private void HandleBoxColliderTriggerExit(Collider other)
    {
        this.HandleTriggerExit(other, true);
    }
    
    private void HandleTriggerExit(Collider other, bool isFromMyBoxCollider)
    {
        if (!this._hasRigidBody)
        {
            return;
        }
        
        if (this._isDividedPart)
        {
            _parentElement.ExitCollision(other, isFromMyBoxCollider);
        }
        else
        {
            ExitCollision(other,isFromMyBoxCollider);
        }
      
    }

    /// <summary>
    /// Re-raises the collision event of a child element as this element's own.
    /// </summary>
    private void HandleCollisionInSubPartOrDividedPart(Collider other)
    {
        this.OnCollision?.Invoke(other);
    }

    // if this part is showed with original color, set color again
    private void UpdateWithoutCollisionEffect(int parentColorCode)
    {
        if (this.LDrawPart.Model == null)
        {
            return;
        }

        // Divided parts are skipped; their parent recolours them through
        // UpdatePartColorRecursively.
        if (this._isDividedPart)
        {
            return;
        }

        // A user-level sub-model passes the work to each child that is not hidden, resolving the
        // main colour code to the inherited colour.
        if (this.LDrawPart.Model.IsUserLevelSubModel)
        {
            foreach (LDrawPart subPart in this.SubPartToDeMap.Keys)
            {
                DrawableElement de = this.SubPartToDeMap[subPart];
                if (de.State != DrawableElementState.Hide)
                {
                    de.UpdateWithoutCollisionEffect(subPart.ColorCode == LDrawColor.MainColorCode
                        ? parentColorCode
                        : subPart.ColorCode);
                }
            }
        }
        else
        {
            if (State != DrawableElementState.Hide)
            {
                UpdatePartColorRecursively(DrawableElementState.Normal,
                    this.LDrawPart.ColorCode == LDrawColor.MainColorCode ? parentColorCode : this.LDrawPart.ColorCode);
            }
        }
    }

    /// <summary>
    /// Requests a probe render for the next frame. While a coroutine is pending, further calls only
    /// set the flag again.
    /// </summary>
    private void HandleRenderProve()
    {
        this._needsToRenderProbe = true;

        if (this._isStartedRenderProveCoRoutine)
        {
            return;
        }

        // The flag is set only when the coroutine actually starts, so an inactive object does not
        // block later calls.
        if (this.gameObject.activeInHierarchy)
        {
            this._isStartedRenderProveCoRoutine = true;
            StartCoroutine(HandleRenderProve_CO());
        }
    }

    private IEnumerator HandleRenderProve_CO()
    {
        // Waits one frame, so transform or state changes made in this frame are captured by a
        // single render.
        yield return null;

        this._isStartedRenderProveCoRoutine = false;

        if (this._needsToRenderProbe)
        {
            if (this._reflectionProbe != null && this._reflectionProbe.enabled)
            {
                this._reflectionProbe.RenderProbe();
            }

            this._needsToRenderProbe = false;
        }
    }

    private void HandleUpdatePartColorByState()
    {
        if (this.LDrawPart.Model == null)
            return;

        // Parts that inherit the main colour and are not user-level sub-models, and divided parts,
        // are skipped; their parent recolours them recursively.
        if ((!this.LDrawPart.Model.IsUserLevelSubModel && this.LDrawPart.ColorCode == LDrawColor.MainColorCode) ||
            this._isDividedPart)
            return;

        this._needsToUpdatePartColor = true;
    }

    private void LateUpdate()
    {
        if (!this._needsToUpdatePartColor)
        {
            return;
        }

        this._needsToUpdatePartColor = false;
        // In preview mode a Collision state is drawn with normal colours, while State itself keeps
        // Collision.
        var newState = IsPreviewMode && State == DrawableElementState.Collision
            ? DrawableElementState.Normal : State;

        UpdatePartColorRecursively(newState, this.LDrawPart.ColorCode);
    }

    #endregion
}
