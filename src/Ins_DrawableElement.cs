/*
 * Renders an LDraw part as a Unity object, and builds a child element for each sub part that needs
 * one, in the step editor, the step preview or the game world. Draw loads the mesh sets and
 * materials, DrawSubPart creates and registers the children, and HandlePartModelModified keeps the
 * children in step with the model's sub parts. HandleCurrentStepChanged compares the part's step
 * with the current step to pick a DrawableElementState. UpdateEnableState then switches visibility
 * and calls UpdatePartColorRecursively, which re-fetches materials through TryGetMaterials and
 * pushes them down the child tree. The child map, State and _isForStepEditor are the state these
 * paths share.
 */
using System.Collections.Generic;
using UI_Script.World;
using UnityEngine;
using UnityEngine.Serialization;
using Studio.Application.Services;
using Studio.Presentation.World;
using Studio.Presentation;
using Studio.Presentation.Services;
using Services.LDraw;

/// <summary>
/// Instrucition editor uses the DrawableElement for rendering. (before there was no such DrawableElementForStepEditor) 
/// Why?
/// 1) MeshSet and DrawableElement do not depend on the UI_Script namespace. (more freedom to develop and improve the performance)
/// 2) Unification of rendering method. -- It is perferable to use single drawing type to avoid the missing skin/dismatching color issue.
/// 
/// : It replaces the function implemented at case LDrawPart : DrawingClasses.DrawableObject
/// </summary>
public class Ins_DrawableElement : DrawableElementBase
{
	/// <summary>
	/// Child elements created by DrawSubPart, keyed by the sub part they draw. The recursive
	/// colour, highlight and enable-state passes walk this map, and HandlePartModelModified diffs
	/// it against the model.
	/// </summary>
	readonly Dictionary<LDrawPart, Ins_DrawableElement> _subPartToDeMap = new Dictionary<LDrawPart, Ins_DrawableElement>();

	/// <summary>
	/// Decides which prefab children use, whether collider meshes are set, and whether the hide
	/// flag and edge layers are applied.
	/// </summary>
	[FormerlySerializedAs("IsForStepEditor")]
	[SerializeField] bool _isForStepEditor = true;

	/// <summary>
	/// Prefabs are shared by every instance and loaded from Resources only on first use. The chosen
	/// prefab must carry an Ins_DrawableElement, because DrawSubPart reads it with GetComponent.
	/// </summary>
	static GameObject s_PartPrefabForRender;
	static GameObject s_PartPrefabForStepEditor;
	static GameObject s_PartPrefabForStepPreview;

	/// <summary>
	/// add meshcollider to make raycast works only for step editor.
	/// </summary>
	[FormerlySerializedAs("meshCollider")]
	[SerializeField] MeshCollider _meshCollider = null;

	/// <summary>
	/// High and low detail renderer/filter pairs for the plain face, colored face and edge meshes.
	/// Draw may destroy a pair and null its fields, so every later use checks for null.
	/// </summary>
	[SerializeField] MeshRenderer _faceMeshRenderer;
	[SerializeField] MeshRenderer _faceLowMeshRenderer;
	[SerializeField] MeshRenderer _edgeMeshRenderer;
	[SerializeField] MeshRenderer _edgeLowMeshRenderer;
	[SerializeField] MeshRenderer _coloredFaceMeshRenderer;
	[SerializeField] MeshRenderer _coloredFaceLowMeshRenderer;

    [SerializeField] MeshFilter _faceMeshFilter;
    [SerializeField] MeshFilter _faceLowMeshFilter;
    [SerializeField] MeshFilter _edgeMeshFilter;
    [SerializeField] MeshFilter _edgeLowMeshFilter;
    [SerializeField] MeshFilter _coloredFaceMeshFilter;
    [SerializeField] MeshFilter _coloredFaceLowMeshFilter;

    /// <summary>
    /// Read by Draw when fetching materials, and copied to each child when it is created.
    /// </summary>
    public DrawableElementState State { get; set; }
    public bool IsDestroyed { get; private set; }

    /// <summary>
    /// When adding new elements to the scene, additional frame processing is required to prevent updates.
    /// </summary>
    public int CreatedFrame { get; private set; }
    /// <summary>
    /// Children copy the flag only when DrawSubPart creates them, so changing it later does not
    /// reach children that already exist.
    /// </summary>
    public bool IsForStepEditor { get { return _isForStepEditor; } set { _isForStepEditor = value; } }

    /// <summary>
    /// Creates one child object for a sub part, registers it in the map and draws it with the
    /// already resolved colour.
    /// </summary>
    void DrawSubPart(LDrawPart subPart, int colorCode, bool addToGameWorld, bool drawEdge)
    {
        GameObject partObject;

        // GlobalFacade not recommended in DrawableElement.cs

        if (GameWorld.Current != null)
        {
            // GameWorld.Current takes priority over _isForStepEditor, so while a game world exists
            // the render prefab is used even for step editor elements.
            if (s_PartPrefabForRender == null)
            {
                s_PartPrefabForRender = Resources.Load("PartForRender") as GameObject;
            }

            partObject = Instantiate(s_PartPrefabForRender);
        }
        else if (_isForStepEditor)
        {
            if (s_PartPrefabForStepEditor == null)
            {
                s_PartPrefabForStepEditor = Resources.Load("InstructionMaker/PartForRenderStep") as GameObject;
            }
            partObject = Instantiate(s_PartPrefabForStepEditor);
        }
        else
        {
            if (s_PartPrefabForStepPreview == null)
            {
                s_PartPrefabForStepPreview = Resources.Load("InstructionMaker/PartForRenderStepPreview") as GameObject;
            }
            partObject = Instantiate(s_PartPrefabForStepPreview);
        }

        // The object name joins the part name and colour code, e.g. a sub part named X drawn with
        // colour 4 becomes "X_4".
        partObject.transform.name = $"{subPart.PartName}_{colorCode}";
        partObject.transform.SetParent(this.transform);
        partObject.layer = this.gameObject.layer;

        // Flag and State are copied before Draw, so the child's first material lookup uses the
        // parent's state.
        var dElementForStepEditor = partObject.GetComponent<Ins_DrawableElement>();
        dElementForStepEditor._isForStepEditor = this._isForStepEditor;
        dElementForStepEditor.State = this.State;

        // The child is registered before Draw, so the map already holds it while it draws.
        _subPartToDeMap[subPart] = dElementForStepEditor;

        dElementForStepEditor.Draw(subPart, colorCode, addToGameWorld, drawEdge);


        // Parenting comes first, so these values are local to this element's transform.
        partObject.transform.localScale = subPart.Scale;
        partObject.transform.localPosition = subPart.Position;
        partObject.transform.localRotation = subPart.Rotation;
    }

    protected override void HandlePartTransformChanged()
    {
        base.HandlePartTransformChanged();

        // Keeps this object's local transform equal to the part's transform after any change.
        transform.localPosition = LDrawPart.Position;
        transform.localRotation = LDrawPart.Rotation;
        transform.localScale = LDrawPart.Scale;
    }

    protected override void HandlePartVisibilityChanged()
    {
        base.HandlePartVisibilityChanged();

        // In the step editor, visibility comes from UpdateEnableState and not from the part's hide
        // flag.
        if (_isForStepEditor)
            return;

        if (LDrawPart.IsHided)
            gameObject.SetActive(false);
        else
            gameObject.SetActive(true);
    }

    /// <summary>
    /// Brings the children in line with the edited model. New sub parts are drawn and sub parts no
    /// longer in the model are destroyed. A child that already exists keeps its object and is not
    /// redrawn.
    /// </summary>
    protected override void HandlePartModelModified(LDrawPart part)
    {
        base.HandlePartModelModified(part);
        // Reset so frame-based update skipping also covers the edited element.
        CreatedFrame = Time.frameCount;

        var subPartList = new HashSet<LDrawPart>();
        foreach (var step in part.Model.Steps)
        {
            foreach (var prim in step.SubPrimitives)
            {
                if (prim is LDrawPart)
                {
                    var subPart = prim as LDrawPart;
                    // Code 16 is resolved to the parent color for drawing only, so the shared
                    // part object keeps the inherited code in the model data.
                    int subPartColorCode = subPart.ColorCode;
                    if (subPartColorCode == 16)
                        subPartColorCode = part.ColorCode;

                    subPartList.Add(subPart);

                    // Only unmapped sub parts get a new child, with edge drawing taken from the
                    // outline preference. E.g. after adding part C to a model holding A and B,
                    // only C is drawn here.
                    if (!_subPartToDeMap.ContainsKey(subPart))
                        DrawSubPart(subPart, subPartColorCode, true, Preferences.Instance.Appearance.OutlineEdge.Value);
                }
            }
        }

        // Keys are collected first and removed after the loop, because the dictionary cannot
        // change while its keys are enumerated.
        var toBeDestroyed = new HashSet<LDrawPart>();
        foreach (var subPart in _subPartToDeMap.Keys)
        {
            if (!subPartList.Contains(subPart))
            {
                // DestroyImmediate removes the child's object at once, not at the end of the
                // frame.
                DestroyImmediate(_subPartToDeMap[subPart].gameObject);
                toBeDestroyed.Add(subPart);
            }
        }
        foreach (var label in toBeDestroyed)
        {
            _subPartToDeMap.Remove(label);
        }
    }

    /// <summary>
    /// It checkes the highlighted state and
    /// updates the color of the Face's renderer.
    /// </summary>
    public void UpdateEnableState(DrawableElementState parentState = DrawableElementState.None)
    {
        // Each branch returns early when State already matches the request, so a repeated call
        // does not reapply materials. Sub parts with divided models are still reached only through
        // the loop at the end.
        if (this.LDrawPart == null) return;

        if (parentState == DrawableElementState.None)
        {
            //void 상태이면 리턴
            if (State == DrawableElementState.None)
                return;
            //기본값 normal 처리
            State = DrawableElementState.None;

            //InstrucitonMode에서 UpdateEnableState를 호출하면
            //Chnage Completed형태의 브릭이 Step#1의 단계에서는 보이지않다가
            //layout bar를 움직여야 보이는 문제가 발생함
            if (!gameObject.activeSelf)
            {
                // The object is reactivated before recolouring, so a part hidden by an earlier
                // IsHided state shows again.
                gameObject.SetActive(true);
            }

            // Divided models skip recolouring here and are handled only by the divided sub part
            // loop at the end.
            if (this.LDrawPart.Model.isDividedModel == false)
            {
                UpdatePartColorRecursively(State, this.LDrawPart.ColorCode);
            }
        }
        else if (parentState == DrawableElementState.IsHided)
        {
            //void 상태이면 리턴
            if (State == DrawableElementState.IsHided)
                return;
            // IsHided only deactivates the object and applies no new materials, so the old colours
            // return when it is shown again.
            State = DrawableElementState.IsHided;

            if (gameObject.activeSelf && this.LDrawPart.Model.isDividedModel == false)
            {
                gameObject.SetActive(false);
            }
        }
        else if (parentState == DrawableElementState.WillShow)
        {
            //void 상태이면 리턴
            if (State == DrawableElementState.WillShow)
            {
                // An element that is already WillShow returns only outside the step editor. The
                // step editor goes on and applies the WillShow materials again.
                if (_isForStepEditor == false)
                {
                    //이미 willshow 상태여도
                    //instruction mode에 진입했다면
                    //useghostmode true에서는 브릭과 엣지를 반투명처리해야함
                    //return하면 안됨.
                    return;
                }
            }

            if (gameObject.activeSelf == false && this.LDrawPart.Model.isDividedModel == false)
            {
                gameObject.SetActive(true);
            }
            State = DrawableElementState.WillShow;

            if (this.LDrawPart.Model.isDividedModel == false)
            {
                UpdatePartColorRecursively(State, this.LDrawPart.ColorCode);
            }
        }
        else
        {
            //void 상태이면 리턴
            if (State == DrawableElementState.WillHide)
                return;

            // The final branch covers WillHide and any other state value. It shows the object and
            // recolours it, leaving its look to the WillHide materials.
            if (gameObject.activeSelf == false && this.LDrawPart.Model.isDividedModel == false)
            {
                gameObject.SetActive(true);
            }
            State = DrawableElementState.WillHide;

            if (this.LDrawPart.Model.isDividedModel == false)
            {
                UpdatePartColorRecursively(State, this.LDrawPart.ColorCode);
            }
        }

        // Only children whose model is divided get the state passed down. Other children were
        // already reached through UpdatePartColorRecursively.
        foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> dElementIter in _subPartToDeMap)
        {
            if (dElementIter.Key.Model.isDividedModel == true)
            {
                dElementIter.Value.UpdateEnableState(parentState);
            }
        }
    }

    /// <summary>
    /// Asks the brick material service for face, colored face and edge materials. It returns false,
    /// with materials left at their default, when the service finds none.
    /// </summary>
    bool TryGetMaterials(DrawableElementState state, int colorCode, bool existsInWorld, out BrickMaterials materials)
    {
        // HasFace, HasColoredFace and HasEdge are each true when either of their detail levels is
        // present, checked on the renderer for high detail and on the filter for low detail.
        bool hasFaceMesh = _faceMeshRenderer != null;
        bool hasFaceLowMesh = _faceLowMeshFilter != null;
        bool hasColoredFaceMesh = _coloredFaceMeshRenderer != null;
        bool hasColoredFaceLowMesh = _coloredFaceLowMeshFilter != null;
        bool hasEdgeMesh = _edgeMeshRenderer != null;
        bool hasEdgeLowMesh = _edgeLowMeshFilter != null;

        var service = IBrickMaterialService.Instance;
        var parameters = new BrickMaterialParameters()
        {
            State = state,
            ColorCode = colorCode,
            IsString = this.LDrawPart?.Model?.IsModelForGeneratedString ?? false,
            ExistsInWorld = existsInWorld,
            HasFace = hasFaceMesh || hasFaceLowMesh,
            HasColoredFace = hasColoredFaceMesh || hasColoredFaceLowMesh,
            HasEdge = hasEdgeMesh || hasEdgeLowMesh,
        };

        materials = default(BrickMaterials);
        if (!service.TryGetBrickMaterials(in parameters, out materials))
        {
            return false;
        }

        // When the service allows textures and the model has an atlas, the face material is
        // swapped for the atlas material of this colour code.
        if (materials.MaterialForFace != null && materials.AllowTexture)
        {
            if (this.LDrawPart?.Model?.Atlas != null)
            {
                materials.MaterialForFace = this.LDrawPart.Model.Atlas.GetMaterial(colorCode, materials.MaterialForFace);
            }
        }

        return true;
    }

    /// <summary>
    /// recursively changes all sub parts` colors
    /// </summary>
    void UpdatePartColorRecursively(DrawableElementState state, int parentColor)
    {
        // State is set on every element of the tree, including children, before any early return.
        State = state;

        // Colour code 16 takes the parent's resolved code and the result is passed on, so chains
        // resolve. E.g. parent 4, child 16 and grandchild 16 all draw with 4.
        int effectiveColorCode = LDrawPart.ColorCode;
        if (effectiveColorCode == 16)
            effectiveColorCode = parentColor;
        if (this.LDrawPart == null)
            return;

        // This also finds the extra collider that Draw adds to this object for the colored face
        // mesh.
        var meshColliders = GetComponents<MeshCollider>();

        // WillHide disables the colliders. A selected part or WillShow leaves them as they are,
        // and every other case enables them.
        if (state == DrawableElementState.WillHide)
        {
            foreach (var collider in meshColliders)
                collider.enabled = false;
        }
        else if (!LDrawPart.IsSelected && state != DrawableElementState.WillShow)
        {
            foreach (var collider in meshColliders)
                collider.enabled = true;
        }

        // Edge layers follow the resolved colour, because transparency depends on it.
        UpdateEdgeLayer(effectiveColorCode);

        BrickMaterials materials;
        if (TryGetMaterials(state, effectiveColorCode, true, out materials))
        {
            // Only renderers that still exist get materials, since Draw may have destroyed unused
            // ones. When TryGetMaterials fails, the current materials stay.
            if (_faceMeshRenderer != null)
                _faceMeshRenderer.sharedMaterial = materials.MaterialForFace;
            if (_faceLowMeshRenderer != null)
                _faceLowMeshRenderer.sharedMaterial = materials.MaterialForFace;
            if (_coloredFaceMeshRenderer != null)
                _coloredFaceMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;
            if (_coloredFaceLowMeshRenderer != null)
                _coloredFaceLowMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;
            if (_edgeMeshRenderer != null)
                _edgeMeshRenderer.sharedMaterial = materials.MaterialForEdge;
            if (_edgeLowMeshRenderer != null)
                _edgeLowMeshRenderer.sharedMaterial = materials.MaterialForEdge;
        }

        foreach (var dElement in _subPartToDeMap.Values)
        {
            // Children that are destroyed or have no part are skipped, so one bad entry does not
            // stop the pass.
            if (dElement == null) continue;
            if (dElement.LDrawPart == null) continue;
            dElement.UpdatePartColorRecursively(state, effectiveColorCode);
        }
    }

    /// <summary>
    /// Used only outside the step editor. Edges of transparent colours go to the Default layer and
    /// all others to the dedicated preview edge layer. A colour unknown to the library also counts
    /// as non-transparent.
    /// </summary>
    void UpdateEdgeLayer(int colorCode)
    {
        if (_isForStepEditor == false)
        {
            var lDrawColor = IColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);

            int layerNumber = (lDrawColor != null && lDrawColor.HasTransparency) ? LayerMask.NameToLayer("Default") : LayerMask.NameToLayer("GameWorldForStepPreview_Edge");

            if (_edgeMeshRenderer)
            {
                _edgeMeshRenderer.gameObject.layer = layerNumber;
            }
            if (_edgeLowMeshRenderer)
            {
                _edgeLowMeshRenderer.gameObject.layer = layerNumber;
            }
        }
    }

    /// <summary>
    /// The shortest overload draws into the game world with edges. The middle one uses the part's
    /// own colour code.
    /// </summary>
    public void Draw(LDrawPart part)
    {
        Draw(part, true, true);
    }

    public void Draw(LDrawPart part, bool addToGameWorld, bool drawEdge)
    {
        Draw(part, part.ColorCode, addToGameWorld, drawEdge);
    }

    /// <summary>
    /// Binds the part, builds children as needed, then loads this element's own meshes and
    /// materials.
    /// </summary>
    void Draw(LDrawPart part, int colorCode, bool addToGameWorld, bool drawEdge)
    {
        SetLDrawPart(part, addToGameWorld);
        // Clearing only forgets the old children; it does not destroy their objects.
        _subPartToDeMap.Clear();

        HandleCurrentStepChanged(isForRenderPreview: false);

        // A submodel becomes one child per LDrawPart primitive in every step and returns before
        // mesh setup, so this element holds no mesh of its own.
        if (part.Model.IsRenderedAsSubModel)
        {
            foreach (var step in part.Model.Steps)
            {
                foreach (var prim in step.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        int subPartColorCode = prim.ColorCode;
                        // Same rule as for sub parts elsewhere: with colorCode 7, a primitive with
                        // code 16 is drawn with 7 and one with code 2 keeps 2.
                        if (subPartColorCode == 16)
                            subPartColorCode = colorCode;

                        DrawSubPart(prim as LDrawPart, subPartColorCode, addToGameWorld, drawEdge);
                    }
                }
            }
        }
        else
        {
            // A part with divided vertex sub parts gets a child for each, and its own meshes are
            // still loaded below.
            if (part.Model.subPartsForDividingVertex != null)
            {
                foreach (var subPart in part.Model.subPartsForDividingVertex)
                {
                    int subPartColorCode = subPart.ColorCode;
                    if (subPartColorCode == 16)
                        subPartColorCode = colorCode;

                    DrawSubPart(subPart, subPartColorCode, addToGameWorld, drawEdge);
                }
            }
        }

        if (part.Model.IsRenderedAsSubModel)
            return;

        // The meshes should be computed for every part, because they
        // may depend on the color of the part.
        var meshSet = ILDrawModelMeshService.Instance.GetMeshSetForModel(part.Model);

        // With neither face mesh nor colored face mesh there is nothing to render, so renderers,
        // colliders and materials are left untouched.
        if (meshSet.FaceMesh == null && meshSet.ColoredFaceMesh == null)
        {
            return;
        }

        if (addToGameWorld == false)
        {
            // Outside the game world, only high detail meshes are set, so the LODGroup is removed.
            DestroyImmediate(GetComponent<LODGroup>());
        }
        // The LOD1 mesh set comes from the model the library returns for the part's name, and
        // falls back to the part's own model when the library returns none.
        var modelForFileName = ModelLibrary.Instance.GetModelForFileName(part.PartName, true);
        if (modelForFileName == null) modelForFileName = part.Model;

        if (TryGetMaterials(State, colorCode, addToGameWorld, out var materials) == false)
        {
            // A failed lookup is logged and drawing goes on with whatever materials holds, so the
            // mesh setup below still runs.
            Debug.LogException(new System.Exception($"Failed to get materials for part: {part.PartName}, color code: {colorCode}"));
        }

        var lod1MeshSet = addToGameWorld ? ILDrawModelMeshService.Instance.GetMeshSetForModel(modelForFileName) : null;
        // The meshes below are read back through MeshSet and MeshSetLod1, which SetMeshSets fills.
        SetMeshSets(meshSet, lod1MeshSet);

        // The face renderers and filters are used without null checks, so a fresh prefab must have
        // them all set; edge renderers are needed only when an edge mesh is drawn.
        _faceMeshRenderer.sharedMaterial = materials.MaterialForFace;
        _faceMeshFilter.sharedMesh = MeshSet.FaceMesh;
        if (addToGameWorld)
        {
            _faceLowMeshRenderer.sharedMaterial = materials.MaterialForFace;
            _faceLowMeshFilter.sharedMesh = MeshSetLod1.FaceMesh;
        }


        _coloredFaceMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;
        _coloredFaceMeshFilter.sharedMesh = MeshSet.ColoredFaceMesh;
        if (addToGameWorld)
        {
            _coloredFaceLowMeshRenderer.sharedMaterial = materials.MaterialForColoredFace;
            _coloredFaceLowMeshFilter.sharedMesh = MeshSetLod1.ColoredFaceMesh;
        }

        if (drawEdge && meshSet.EdgeMesh != null)
        {
            _edgeMeshRenderer.sharedMaterial = materials.MaterialForEdge;
            _edgeMeshFilter.sharedMesh = MeshSet.EdgeMesh;
            if (addToGameWorld)
            {
                _edgeLowMeshRenderer.sharedMaterial = materials.MaterialForEdge;
                _edgeLowMeshFilter.sharedMesh = MeshSetLod1.EdgeMesh;
            }

            UpdateEdgeLayer(colorCode);
        }

        // Colliders are set only for step editor parts in the game world. With both meshes, the
        // face mesh goes to the serialized collider and a second collider is added on this object
        // for the colored face.
        if (addToGameWorld == true && _isForStepEditor == true && part.Model.IsRenderedAsSubModel == false)
        {
            if (_meshCollider != null)
            {
                // In step editor, raycasting should only apply to Studs.
                if (MeshSet.ColoredFaceMesh == null)
                {
                    _meshCollider.sharedMesh = MeshSet.FaceMesh;
                }
                else if (MeshSet.FaceMesh == null)
                {
                    _meshCollider.sharedMesh = MeshSet.ColoredFaceMesh;
                }
                else
                {
                    _meshCollider.sharedMesh = MeshSet.FaceMesh;
                    gameObject.AddComponent<MeshCollider>().sharedMesh = MeshSet.ColoredFaceMesh;
                }
            }
        }

        // Unused renderer objects are destroyed only in the game world. Their fields are nulled at
        // once, although Destroy takes effect at the end of the frame, so later null checks skip
        // them.
        if (addToGameWorld == true)
        {
            if (MeshSet.FaceMesh == null)
            {
                Destroy(_faceMeshRenderer.gameObject);
                Destroy(_faceLowMeshRenderer.gameObject);
                _faceMeshRenderer = null;
                _faceMeshFilter = null;
                _faceLowMeshRenderer = null;
                _faceLowMeshFilter = null;
            }
            if (MeshSet.ColoredFaceMesh == null)
            {
                Destroy(_coloredFaceMeshRenderer.gameObject);
                Destroy(_coloredFaceLowMeshRenderer.gameObject);
                _coloredFaceMeshRenderer = null;
                _coloredFaceMeshFilter = null;
                _coloredFaceLowMeshRenderer = null;
                _coloredFaceLowMeshFilter = null;
            }
        }
    }

    /// <summary>
    /// All elements that will plan to added to the scene 
    /// require additional frame processing to prevent being updated.
    /// </summary>
    void Start()
    {
        // CreatedFrame도 +1 더 프레임 더 스킵
        CreatedFrame = Time.frameCount + 1;
    }

    /// <summary>
    /// Picks a state from the position of the part's step relative to currentStep in the same
    /// model. Same index gives None and a later step gives IsHided. An earlier step gives WillShow
    /// for previews and WillHide when there is no InstructionModeUIManager or it uses ghost mode.
    /// Otherwise it gives WillShow.
    /// </summary>
    public void HandleCurrentStepChanged(LDrawStep currentStep = null, bool isForRenderPreview = false)
    {
        // DrawableElement.HandleCurrentStepChanged: step change 할 때마다 invoked -> nothing added to DrawableElements
        if (this.LDrawPart.Model.isDividedModel)
            return;

        if (currentStep == null)
            return;

        if (this.LDrawPart != null)
        {
            DrawableElementState state;
            
            if (LDrawPart.ParentStep != null)
            {
                // Steps of another model are not compared, so the element keeps its current state.
                if (LDrawPart.ParentStep.ParentModel != currentStep.ParentModel)
                    return;

                // E.g. part in step 2 with current step 5 in a preview gives WillShow; part in
                // step 7 with current step 5 gives IsHided.
                var partStepIndex = LDrawPart.ParentStep.ParentModel.Steps.IndexOf(LDrawPart.ParentStep);
                var currentStepIndex = currentStep.ParentModel.Steps.IndexOf(currentStep);

                if (partStepIndex == currentStepIndex)
                    state = DrawableElementState.None;
                else if (partStepIndex > currentStepIndex)
                    state = DrawableElementState.IsHided;
                else if (isForRenderPreview)
                    state = DrawableElementState.WillShow;
                else if (InstructionModeUIManager.Current == null
                    || InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
                    state = DrawableElementState.WillHide;
                else if (!InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
                    state = DrawableElementState.WillShow;
                else
                    state = DrawableElementState.None;
            }
            else
            {
                //case : show part that has no parent-step(outside the submodel) 
                state = DrawableElementState.IsHided;
            }
            // The chosen state goes through UpdateEnableState, which also reaches children with
            // divided models.
            UpdateEnableState(state);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Set after the base cleanup, so other code can tell this element is gone while it still
        // holds a reference.
        IsDestroyed = true;
    }

    /// <summary>
    /// It changes highlight color.
    /// </summary>
    /// <param name="boolValue"></param>
    public void SetHighlight(bool boolValue)
    {
        // Outlines are toggled only on models that are not user-level submodels, and only when the
        // renderer object carries a cakeslice.Outline, since GetComponent is read without a check.
        // Children are always visited, so their own models decide.
        if (!LDrawPart.Model.IsUserLevelSubModel)
        {
            // Assume the model part is part of a 'bigger' model
            // and isn't isolated, in which case we artificially add outlines
            // with some shaders.
            if (_faceMeshRenderer != null)
                _faceMeshRenderer.GetComponent<cakeslice.Outline>().eraseRenderer = !boolValue;
            if (_coloredFaceMeshRenderer != null)
                _coloredFaceMeshRenderer.GetComponent<cakeslice.Outline>().eraseRenderer = !boolValue;
        }

        if (_subPartToDeMap != null)
        {
            foreach (var subPartSet in _subPartToDeMap)
            {
                // Recursing through the map highlights the whole subtree with one call.
                subPartSet.Value.SetHighlight(boolValue);
            }
        }
    }
}
