/*
 * Keeps a clipboard of LDraw parts for build mode and pastes, clones or mirrors them into the
 * loaded file. Copy snapshots the sorted selection as part copies in the outer coordinate space
 * and stores their average position in CenterPos. Cut, ClonePaste and the Paste overloads all work
 * from that cached list. Paste picks a target step before clearing the selection, moves the copies
 * toward the hovered point, maps them back into the edited submodel's space and hands them to the
 * brick wrapper. Pasting into a different file also copies every reachable saved submodel and
 * renames references whose file names changed.
 */
using System.Collections.Generic;
using NUnit.Framework;
using Script.Services;
using Services.LDraw;
using Studio.Presentation.Camera;
using Studio.Connectivity;
using Zenject;

using PartnerTool.LxfmlSupport;
using Script.Supports;
using Script.UI_Script;
using Script.UI_Script.Viewport;
using Script.FlexibleElement;
using UI_Script;
using UI_Script.Viewport;
using UnityEngine;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class BuildModeCopyNPasteService : IBuildModeCopyNPasteService, ICopyNPasteService
{
    /// <summary>
    /// Raised at the end of a paste that added parts and after a mirrored paste; early returns skip
    /// it.
    /// </summary>
    public event System.Action OnPasted;
    /// <summary>
    /// Raised at the start of every core paste, before the self-reference check, so listeners see
    /// it even when the paste is then refused.
    /// </summary>
    public event System.Action OnPreparePasted;

    private readonly ILoadedFileService _loadedFileService;
    private readonly ISelectionManager _selectionManager;
    private readonly SubModelEditingManager _subModelEditingManager;
    private readonly IAssemblyManager _assemblyManager;
    private readonly BelleMexWrapper _belleMexWrapper;
    private readonly ViewportsManager _viewportsManager;
    private readonly BelleMex _belleMex;
    private readonly FlexibleBrickManager _flexibleBrickManager;
    private readonly ILDrawCopier _ldrawCopier;

    /// <summary>
    /// File that was loaded when Copy ran; Paste compares it by reference with the current file to
    /// decide whether submodels must be copied across.
    /// </summary>
    private LDrawFile _originalFile;

    /// <summary>
    /// Clipboard contents; Copy only ever adds LDrawPart copies, which the cast in
    /// DisposeCachedPrimitives relies on.
    /// </summary>
    private List<LDrawPrimitive> _primitiveList = new List<LDrawPrimitive>();
    /// <summary>
    /// Mean position of the clipboard parts, in the same outer space as the cached copies; Paste
    /// subtracts it so the group's center lands on the hovered point.
    /// </summary>
    public Vector3 CenterPos { get; private set; } = Vector3.zero;

    [Inject]
    public BuildModeCopyNPasteService(ISelectionManager selectionManager, ILoadedFileService loadedFileService, SubModelEditingManager subModelEditingManager,
        IAssemblyManager assemblyManager, BelleMexWrapper belleMexWrapper, ViewportsManager viewportsManager, BelleMex belleMex,
        FlexibleBrickManager flexibleBrickManager, IModelLibrary modelLibrary, ILDrawCopier ldrawCopier)
    {
        _selectionManager = selectionManager;
        _loadedFileService = loadedFileService;
        _subModelEditingManager = subModelEditingManager;
        _assemblyManager = assemblyManager;
        _belleMexWrapper = belleMexWrapper;
        _viewportsManager = viewportsManager;
        _belleMex = belleMex;
        _flexibleBrickManager = flexibleBrickManager;
        _ldrawCopier = ldrawCopier;

        Assert.IsTrue(_loadedFileService != null);

        // Publishes this object through the interface's static Instance; a later construction
        // replaces it.
        IBuildModeCopyNPasteService.Instance = this;
    }

    public bool IsEmpty
    {
        get { return _primitiveList.Count == 0; }
    }


    /// <summary>
    /// we are not copy flexible matrix. we copy generated object.
    /// instead of copying LDrawPart, copy bricks via matrix with transform index.
    /// since generateFlexibleTransformMatrices will be generated from flexTransformIndex
    /// </summary>
    public void Copy()
    {
        // Releases the generated meshes of the previous clipboard parts before the list is
        // refilled.
        DisposeCachedPrimitives();

        LDrawPart part;
        float centerX = 0f;
        float centerY = 0f;
        float centerZ = 0f;

        _originalFile = _loadedFileService.LoadedFile;
        var selectedParts = _selectionManager.SortedSelectingList;

        foreach (var parts in selectedParts)
        {
            part = _ldrawCopier.CopyLDrawPart(parts, null, parts.Model.IsFlexedFlexibleBrick);

            if (_subModelEditingManager.IsEditingSubmodelOrAssembly)
            {
                // Inside a submodel or assembly the part matrix is local to it; prefixing the
                // parent's combined matrix stores the copy in the outer space, so it can be pasted
                // at any editing depth.
                part.TransformMatrix = _subModelEditingManager.ParentCombinedTransformMatrix * part.TransformMatrix;
            }

            // Colour 16 is LDraw's inherited colour; while an assembly is edited, such parts take
            // the edited part's colour so they keep their look once copied out of it.
            if (_assemblyManager.EditingPart != null && part.ColorCode == 16)
            {
                part.ColorCode = _assemblyManager.EditingPart.ColorCode;
            }

            centerX += part.Position.x;
            centerY += part.Position.y;
            centerZ += part.Position.z;
            
            _primitiveList.Add(part);
        }

        // Example: parts at x 0, 40 and 80 give CenterPos.x 40; y and z are averaged the same way.
        CenterPos = new Vector3(centerX / _primitiveList.Count, centerY / _primitiveList.Count, centerZ / _primitiveList.Count);
    }

    private void DisposeCachedPrimitives()
    {
        foreach (var primitive in _primitiveList)
        {
            ((LDrawPart)primitive).Model.DisposeGeneratedMesh();
        }
        _primitiveList.Clear();
    }

    public void Cut()
    {
        // Copy runs first so the clipboard holds the parts before removeBricks deletes the
        // selected ones.
        Copy();
        _belleMexWrapper.removeBricks(_selectionManager.SelectingList);
    }

    public bool Paste()
    {
        // Public pastes check for self-referencing submodels; ClonePaste passes false because it
        // has already checked.
        return Paste(true);
    }
    
    private bool Paste(bool checkSelfReferenceV)
    {
        // Stays true unless the paste lands on a hovered point; it becomes the pasteWithYOffset
        // argument.
        var centerPanningDetect = true;
        Vector3 offset = Vector3.zero;
        Viewport currentViewport = _viewportsManager.CurrentViewport;
        if (currentViewport == null)
        {
            // With no viewport the parts paste at their copied positions, shifted only by one
            // module along Y.
            return Paste(offset, checkSelfReferenceV);
        }


        Viewport_BrickControl viewport_BrickControl = currentViewport.ViewportBrickControl;
        if (viewport_BrickControl != null && viewport_BrickControl.IsHover)
        {
            // Example: LastHitPos (40, 24, 0) and CenterPos (10, 8, 20) give offset (30, 16, -20);
            // a front or back ortho view then zeroes z, giving (30, 16, 0), so parts keep their
            // depth along the viewing axis.
            offset = viewport_BrickControl.LastHitPos - CenterPos;
            switch (_viewportsManager.CurrentViewportCameraOrientation)
            {
                case CameraOrientation.EditOrtho_Front:
                case CameraOrientation.EditOrtho_Back:
                    offset.z = 0;
                    break;
                case CameraOrientation.EditOrtho_Left:
                case CameraOrientation.EditOrtho_Right:
                    offset.x = 0;
                    break;
                case CameraOrientation.EditOrtho_Up:
                case CameraOrientation.EditOrtho_Down:
                    offset.y = 0;
                    break;
            }

            // The hit point already fixes the height, so the one-module Y shift is skipped.
            centerPanningDetect = false;
        }

        return Paste(offset, checkSelfReferenceV, centerPanningDetect);
    }

    public bool Paste(Vector3 posOffset)
    {
        return Paste(posOffset, true);
    }
    
    private bool Paste(Vector3 posOffset, bool checkSelfReferenceV, bool pasteWithYOffset = true)
    {
        OnPreparePasted?.Invoke();

        if (checkSelfReferenceV && CheckSelfReferencingPaste(_primitiveList))
        {
            OkayWindow.Instantiate("Self referencing violation error. Don't copy a submodel to its submodel.", "Paste");
            return false;
        }

        // Must run before clearSelection, because its fallback reads the steps of the currently
        // selected parts.
        var stepToPasteInto = GetStepToPasteInto();

        _selectionManager.clearSelection();
        var pastedParts = new List<LDrawPart>();
        // One module height along Y, subtracted from each pasted position; zero when pasting onto
        // a hovered point.
        var shiftY = pasteWithYOffset ? (Vector3.up * GridExtensions.UnitValueY(GridType.OneModule)) : Vector3.zero;
        // Same file as the copy source: its submodels already exist, so only the parts are copied.
        if (_originalFile == _loadedFileService.LoadedFile)
        {
            foreach (var primitive in _primitiveList)
            {
                var part = primitive as LDrawPart;
                if (part != null)
                {
                    var copiedPart = _ldrawCopier.CopyLDrawPart(part, _loadedFileService.LoadedFile);
                    if (copiedPart.Model.IsFlexedFlexibleBrick)
                    {
                        // Flexed flexible bricks get a newly generated part instead of a plain
                        // copy.
                        copiedPart = _flexibleBrickManager.GenerateNewFlexibleLDrawPart(copiedPart);
                    }

                    // The offset is applied in the outer space the clipboard uses; the inverse of
                    // the parent's combined matrix then maps the part into the space of the model
                    // being edited, undoing the product taken in Copy.
                    copiedPart.Position = copiedPart.Position - shiftY + posOffset;
                    copiedPart.TransformMatrix = _subModelEditingManager.ParentCombinedTransformMatrix.inverse * copiedPart.TransformMatrix;
                    pastedParts.Add(copiedPart);
                }
            }
        }
        else
        {
            // key: original file name, value: re-generated file name.
            var duplicatedSubmodelMap = new Dictionary<string, string>();
            // visitedSubmodels1 is the set of saved submodels found so far and visitedSubmodels2
            // the breadth-first work queue; a model is enqueued only when it is first added to the
            // set, so shared or nested submodels are walked once.
            var visitedSubmodels1 = new HashSet<LDrawModel>();
            var visitedSubmodels2 = new Queue<LDrawModel>();

            // submodel copy
            foreach (var primitive in _primitiveList)
            {
                var part = primitive as LDrawPart;
                if (part != null)
                {
                    if (part.Model.IsSavedAsSubModel)
                    {
                        if (visitedSubmodels1.Add(part.Model))
                        {
                            visitedSubmodels2.Enqueue(part.Model);
                        }
                    }

                    // Custom models used directly by clipboard parts are registered in the target
                    // file.
                    if (part.Model.IsCustomModelInIO)
                    {
                        _loadedFileService.LoadedFile.AddCustomModel(part.Model);
                    }
                }
            }

            // Breadth-first walk collects every saved submodel nested under the clipboard parts,
            // registering custom models met on the way.
            while (visitedSubmodels2.Count != 0)
            {
                var submodel = visitedSubmodels2.Dequeue();
                var subLDrawPartsList = submodel.SubLDrawPartsList;
                
                foreach (var part in subLDrawPartsList)
                {
                    if (part.Model.IsSavedAsSubModel)
                    {
                        if (visitedSubmodels1.Add(part.Model))
                        {
                            visitedSubmodels2.Enqueue(part.Model);
                        }
                    }
                    else if (part.Model.IsCustomModelInIO)
                    {
                        _loadedFileService.LoadedFile.AddCustomModel(part.Model);
                    }
                }
            }

            // Each collected submodel is copied into the target file once.
            foreach (var primitive in visitedSubmodels1)
            {
                // String Dictionary 에 저장되어있는 모델이라면 복사하지 않는다.
                if (primitive.IsModelForGeneratedMesh)
                    continue;
                if (primitive.IsModelForGeneratedString)
                    continue;
                
                LDrawModel linkedPart = null;
                
                // Models with an OriginalFilename are regenerated through the flexible brick
                // manager; the rest are copied into the loaded file by the copier.
                if (!string.IsNullOrEmpty(primitive.OriginalFilename))
                {
                    linkedPart = _flexibleBrickManager.generateNewFlexibleLDrawModel(primitive);
                }
                else
                {
                    linkedPart =_ldrawCopier.CopyLDrawModel(primitive, _loadedFileService.LoadedFile);
                }

                // Names are compared case-insensitively; only copies that got a different name are
                // recorded, keyed by the lowercased source name.
                if (linkedPart.FileName.ToLower() != primitive.FileName.ToLower())
                {
                    duplicatedSubmodelMap.Add(primitive.FileName.ToLower(), linkedPart.FileName);
                }

                _loadedFileService.LoadedFile.AddSubModel(linkedPart);
            }

            foreach (var primitive in _primitiveList)
            {
                var part = primitive as LDrawPart;
                
                if (part != null)
                {
                    // The copy lives in the new file, but its PartName still names the submodel as
                    // it was in the source file.
                    var copiedPart = _ldrawCopier.CopyLDrawPart(part, _loadedFileService.LoadedFile);

                    //새로운 파일로 복사할때 현재 파일의 서브모델 이름이 Regenerated되어 있다면 바꿔줌
                    LDrawModel model = copiedPart.Model;
                    // The lowercased lookup matches the keys written above, and a renamed
                    // submodel's new file name is put on the part.
                    if (model != null && model.IsSavedAsSubModel &&
                        duplicatedSubmodelMap.ContainsKey(copiedPart.PartName.ToLower()))
                    {
                        copiedPart.PartName = duplicatedSubmodelMap[copiedPart.PartName.ToLower()];
                    }


                    //sub의 inner named들을 바꾸어준다
                    if (copiedPart.Model.IsSavedAsSubModel)
                    {
                        copiedPart.Model = null;

                        visitedSubmodels2.Clear();
                        visitedSubmodels2.Enqueue(copiedPart.Model);

                        // Walks the copied submodel's nested parts and points each nested submodel
                        // reference at its renamed file when there is one, otherwise keeping its
                        // name.
                        while (visitedSubmodels2.Count != 0)
                        {
                            var subModel = visitedSubmodels2.Dequeue();
                            var subLDrawPartsList = subModel.SubLDrawPartsList;
                            
                            foreach (var partInModel in subLDrawPartsList)
                            {
                                if (partInModel.Model.IsSavedAsSubModel)
                                {
                                    if (!duplicatedSubmodelMap.TryGetValue(partInModel.PartName.ToLower(),
                                            out string submodelName))
                                    {
                                        submodelName = partInModel.PartName;
                                    }

                                    partInModel.PartName = submodelName;
                                    partInModel.Model = null;
                                    // IsValidAssignPart acts as the visited mark here, so a
                                    // submodel reached from several parents is queued only once.
                                    if (!partInModel.Model.IsValidAssignPart)
                                    {
                                        partInModel.Model.IsValidAssignPart = true;
                                        visitedSubmodels2.Enqueue(partInModel.Model);
                                    }
                                    
                                }
                            }
                        }
                    }

                    // This branch applies the one-module shift only when pasteWithYOffset is set.
                    copiedPart.Position = copiedPart.Position - shiftY + posOffset;
                    copiedPart.TransformMatrix = _subModelEditingManager.ParentCombinedTransformMatrix.inverse * copiedPart.TransformMatrix;
                    pastedParts.Add(copiedPart);
                }
            }
        }

        // A chosen step receives the parts; otherwise the overload without a step is used.
        if (stepToPasteInto != null)
        {
            _belleMexWrapper.addBricks(stepToPasteInto, pastedParts);
        }
        else
        {
            _belleMexWrapper.addBricks(pastedParts);
        }

        // The pasted parts become the new selection and are added to the recent list.
        _selectionManager.addToSelection(pastedParts, false);
        MenuHandler.HandleAddSelectedBricksToRecent();

        // When the paste did not target a hovered point, the pointing position follows the center
        // of the new selection.
        if (_viewportsManager.CurrentViewport == null || _viewportsManager.CurrentViewport.ViewportBrickControl.IsHover == false)
        {
            _selectionManager.PointingPosInWorld = _selectionManager.CenterOfSelectingList;
        }

        OnPasted?.Invoke();
        return true;
    }

    public bool ClonePaste()
    {
        // Nothing selected counts as success with no change.
        if (_selectionManager.SelectingCount == 0)
            return true;

        // Checked on the live selection before Copy replaces the clipboard, so a refused clone
        // leaves the clipboard as it was.
        if (CheckSelfReferencingPaste(
            new List<LDrawPrimitive>(_selectionManager.SelectingList)))
        {
            return false;
        }

        Copy();
        // false skips a second self-reference check; the clipboard now holds the clone, so later
        // Paste calls repeat it.
        return Paste(false);
    }

    /// <summary>
    /// Picks the step that receives pasted parts: among steps selected in the step list that belong
    /// to the current step's model, the highest Index; failing that, the highest-indexed step
    /// owning a selected part in that model; otherwise null. Example: selected steps 2 and 5 give
    /// 5.
    /// </summary>
    private LDrawStep GetStepToPasteInto()
    {
        var modelToPasteInto = _belleMex.CurrentStep.ParentModel;
        LDrawStep stepToPasteInto = null;
        var stepList = StepList.current;
        if (stepList != null)
        {
            foreach (var stepItem in stepList.SelectedStepItemSet)
            {
                if (stepItem.ParentModel == modelToPasteInto)
                {
                    if (stepToPasteInto == null || stepItem.Index > stepToPasteInto.Index)
                    {
                        stepToPasteInto = stepItem;
                    }
                }
            }
        }
        if (stepToPasteInto != null)
        {
            return stepToPasteInto;
        }
        foreach (var part in _selectionManager.SelectingList)
        {
            var step = part.ParentStep;
            if (step.ParentModel == modelToPasteInto)
            {
                if (stepToPasteInto == null || step.Index > stepToPasteInto.Index)
                {
                    stepToPasteInto = step;
                }
            }
        }

        return stepToPasteInto;
    }

    public void MirroredPaste()
    {
        Transform cameraTransform = _viewportsManager.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
        // The up-arrow axis relative to the camera decides which placement branch below applies.
        Vector3 relativeAxisForRotation = KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow, cameraTransform);
        if (_selectionManager.SelectingCount == 0)
            return;

        // Always refresh the mirror information when running in the macOS editor
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            MirroringInfoManager.Instacne.loadMirroredPartInfoFromLocal();
        }
        
        // The selection list and its bounds are both read before clearSelection empties the
        // selection.
        var selectedBricksCopy = new List<LDrawPart>(_selectionManager.SelectingList);
        var mirroredBricks = new List<LDrawPart>();

        var OriginalBoundBox = _selectionManager.GetBoundsOfSelectingBricks();
        
        _selectionManager.clearSelection();


        for (int i = 0; i < selectedBricksCopy.Count; i++)
        {
            // Each part is mirrored about the selection's max x; the branches below then
            // reposition it by camera axis, and any other axis keeps the mirrored result
            // unchanged.
            LDrawPart mirroredPart = MirroringInfoManager.Instacne.GetMirroredPart(selectedBricksCopy[i], OriginalBoundBox.max.x, Matrix4x4.identity, Matrix4x4.identity);
            Vector3 mirroredBrickPos; 
            // Axis x of -1 moves the mirrored part twice the selection width toward -x.
            if (relativeAxisForRotation.x == -1)
            {
                mirroredBrickPos = mirroredPart.Position;
                mirroredPart.Position = new Vector3(mirroredBrickPos.x - OriginalBoundBox.size.x *2, mirroredBrickPos.y, mirroredBrickPos.z);
            }
            else if (relativeAxisForRotation.z == 1)
            {
                mirroredBrickPos = mirroredPart.Position;
                // Rotates 180 degrees about Y around the pivot (max.x, min.z): with pivot (10, 0),
                // a point (12, y, 5) becomes (2, y, 5), then (-2, y, -5), then (8, y, -5) after
                // adding the pivot back, plus size.z * 2 in z.
                mirroredBrickPos = Quaternion.Euler(0f, 180f, 0f) * new Vector3(mirroredBrickPos.x - OriginalBoundBox.max.x, mirroredBrickPos.y, mirroredBrickPos.z - OriginalBoundBox.min.z);
                
                Quaternion modifiedRot = Quaternion.Euler(0f, 180f, 0f) * mirroredPart.Rotation;
                mirroredPart.TransformMatrix = Matrix4x4.TRS(new Vector3(mirroredBrickPos.x + OriginalBoundBox.max.x, mirroredBrickPos.y, mirroredBrickPos.z + OriginalBoundBox.min.z + OriginalBoundBox.size.z*2 ), modifiedRot, Vector3.one);
            }
            else if (relativeAxisForRotation.z == -1)
            {
                mirroredBrickPos = mirroredPart.Position;
                // Same pivot rotation as the z = 1 case, but with no extra z shift.
                mirroredBrickPos = Quaternion.Euler(0f, 180f, 0f) * new Vector3(mirroredBrickPos.x - OriginalBoundBox.max.x, mirroredBrickPos.y, mirroredBrickPos.z - OriginalBoundBox.min.z);
                
                Quaternion modifiedRot = Quaternion.Euler(0f, 180f, 0f) * mirroredPart.Rotation;
                mirroredPart.TransformMatrix = Matrix4x4.TRS(new Vector3(mirroredBrickPos.x + OriginalBoundBox.max.x, mirroredBrickPos.y, mirroredBrickPos.z + OriginalBoundBox.min.z), modifiedRot, Vector3.one);
            }
            
            mirroredBricks.Add(mirroredPart);
        }
        
        // Mirrored parts are added without a step and become the selection.
        _belleMexWrapper.addBricks(mirroredBricks);
        _selectionManager.addToSelection(mirroredBricks, false);

        OnPasted?.Invoke();
    }
    
    /// <summary>
    /// Returns true when a copied part's user-level submodel, directly or nested, is one of the
    /// models on the current editing path, because the paste would put a submodel inside itself;
    /// outside part editing nothing is checked.
    /// </summary>
    private bool CheckSelfReferencingPaste(List<LDrawPrimitive> primitiveList)
    {
        if (_subModelEditingManager.IsEditingPart == false)
            return false;

        var copyingSubmodels = new HashSet<LDrawModel>();
        foreach (var primitive in primitiveList)
        {
            if (primitive is LDrawPart)
            {
                var part = primitive as LDrawPart;

                //파츠가 로컬업로드서브모델일 경우에만 BelongsSubmodels에 넣어준다.
                if (part.Model != null && part.Model.IsUserLevelSubModel)
                {
                    ExtractSubmodels(copyingSubmodels, part.Model);
                }
            }
        }

        if (_assemblyManager.EditingPart != null)
        {
            if (copyingSubmodels.Contains(_assemblyManager.EditingPart.Model))
            {
                return false;
            }
        }

        foreach (var part in _subModelEditingManager.EditingPartHistoryList)
        {
            if (part.Model.IsUserLevelSubModel && copyingSubmodels.Contains(part.Model))
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Extract all user-level submodels used in the LDrawModel.
    /// Perform a pre-order traversal of LDrawPart in the LDrawModel.
    /// We don't need to check for cyclic reference because this code is called after LDrawPart constructor is called and
    /// cyclic reference check is done by that time.
    /// </summary>
    /// <param name="retSet"></param>
    /// <param name="model"></param>
    private void ExtractSubmodels(HashSet<LDrawModel> retSet, LDrawModel model)
    {
        // The set doubles as the visited set, so models already present are not descended into
        // again, and children that aren't user-level submodels are not followed.
        retSet.Add(model);
        foreach (var part in model.SubLDrawPartsList)
        {
            if(part.Model == null || !part.Model.IsUserLevelSubModel)
                continue;
            if (retSet.Contains(part.Model))
                continue;

            ExtractSubmodels(retSet, part.Model);
        }
    }
}
