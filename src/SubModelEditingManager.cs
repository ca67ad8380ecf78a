/*
 * Tracks, for each active model of the loaded file, which part instance is being edited as a
 * submodel, the chain of parts entered to reach it, and the product of that chain's transforms.
 * Setting EditingPart updates three per-model dictionaries. It then raises EditingSubModelChanged,
 * marks the previously edited part's model modified, raises PostEditingSubModelChanged, and
 * finally tells BelleMexWrapper to start or end submodel editing. ParentCombinedTransformMatrix
 * reads the stored product and multiplies in the assembly manager's editing part when there is
 * one. The assembly manager only arrives through the injected Init method after construction, so
 * members that read it need Init to have run.
 */
using System;
using System.Collections.Generic;
using Script.FlexibleElement;
using Script.Services;
using Services;
using Studio.Application.Services;
using UnityEngine;
using Zenject;

public class SubModelEditingManager : ISubmodelEditingServiceWithLDraw, ISubmodelEditingService
{
    /// <summary>
    /// Set in the constructor, so Instance refers to the most recently constructed manager.
    /// </summary>
    static private SubModelEditingManager _instance;
    private readonly SelectionManager _selectionManager;
    private readonly BelleMexWrapper _belleMexWrapper;
    private readonly ILoadedFileService _loadedFileService;
    private IAssemblyManager _assemblyManager;
    /// <summary>
    /// Parts entered in order for each model, outermost first; this list is cleared when editing
    /// ends and is passed as a whole to BelleMexWrapper.
    /// </summary>
    private Dictionary<LDrawModel, List<LDrawPart>> modelToEditingPartHistoryMap;
    /// <summary>
    /// Product of the transforms of the history parts for each model, without the assembly
    /// transform, which ParentCombinedTransformMatrix multiplies in on read.
    /// </summary>
    private Dictionary<LDrawModel, Matrix4x4> modelToParentCombinedTransformMatrixMap;
    /// <summary>
    /// Current editing part per model; ending editing stores null here rather than removing the
    /// key.
    /// </summary>
    private Dictionary<LDrawModel, LDrawPart> modelToPartMap;

    public SubModelEditingManager(ILoadedFileService loadedFileService, SelectionManager selectionManager,
        BelleMexWrapper belleMexWrapper)
    {
        modelToPartMap = new Dictionary<LDrawModel, LDrawPart>();
        modelToParentCombinedTransformMatrixMap = new Dictionary<LDrawModel, Matrix4x4>();
        modelToEditingPartHistoryMap = new Dictionary<LDrawModel, List<LDrawPart>>();
        _loadedFileService = loadedFileService;
        _selectionManager = selectionManager;
        _belleMexWrapper = belleMexWrapper;
        _instance = this;
    }

    public bool IsEditingPart
    {
        get { return EditingPart != null; }
    }

    public bool IsEditingSubmodelOrAssembly
    {
        // Reads _assemblyManager, so this needs Init to have run first.
        get { return EditingPart != null || _assemblyManager.EditingPart != null; }
    }

    // subModel part edit mode이면 part instance를, 아니면 null을 돌려줍니다.
    public LDrawPart EditingPart
    {
        get
        {
            if (_loadedFileService.LoadedFile == null)
            {
                return null;
            }

            // Keying by ActiveModel gives each model its own editing state, so switching the
            // active model switches which part counts as being edited.
            if (!modelToPartMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel))
            {
                return null;
            }

            return modelToPartMap[_loadedFileService.LoadedFile.ActiveModel];
        }

        // Unlike the getter, the setter does not check LoadedFile for null, so it assumes a file
        // is loaded.
        set
        {
            LDrawPart prevSelectedPartInstance = null;
            if (modelToPartMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel))
            {
                prevSelectedPartInstance = modelToPartMap[_loadedFileService.LoadedFile.ActiveModel];
            }

            // Assigning the part already being edited returns here, before the selection is
            // cleared or any event is raised.
            if (prevSelectedPartInstance == value)
            {
                return;
            }

            _selectionManager.clearSelection();
            Matrix4x4 prevParentTransformMatrix;
            List<LDrawPart> editingPartHistory = null;
            if (!modelToEditingPartHistoryMap.TryGetValue(_loadedFileService.LoadedFile.ActiveModel,
                    out editingPartHistory))
            {
                editingPartHistory = new List<LDrawPart>();
                modelToEditingPartHistoryMap.Add(_loadedFileService.LoadedFile.ActiveModel, editingPartHistory);
            }

            // prevEditingPart keeps the old part for the notifyModified call below; from here on,
            // prevSelectedPartInstance holds the new value.
            var prevEditingPart = prevSelectedPartInstance;
            prevSelectedPartInstance = value;
            if (prevSelectedPartInstance == null)
            {
                // Ending editing resets the product to identity and empties the history, so the
                // next part entered starts a fresh chain.
                modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] = Matrix4x4.identity;
                editingPartHistory.Clear();
            }
            else
            {
                // Each non-null assignment multiplies the new part's transform on the right of the
                // stored product. Entering A gives A.T, because there is no entry yet; then
                // entering B inside it gives A.T * B.T, the same as UpdateParentCombinedTransfom
                // rebuilds from the history [A, B].
                if (modelToParentCombinedTransformMatrixMap.TryGetValue(_loadedFileService.LoadedFile.ActiveModel,
                        out prevParentTransformMatrix))
                {
                    modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] =
                        prevParentTransformMatrix * value.TransformMatrix;
                }
                else
                {
                    modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] =
                        value.TransformMatrix;
                }

                // The new part is appended only when it differs from the last entry, so the
                // history never holds the same part twice in a row.
                if (editingPartHistory.Count != 0)
                {
                    var activeModelLastPart = editingPartHistory[editingPartHistory.Count - 1];
                    if (activeModelLastPart != prevSelectedPartInstance)
                    {
                        editingPartHistory.Add(prevSelectedPartInstance);
                    }
                }
                else
                {
                    editingPartHistory.Add(prevSelectedPartInstance);
                }
            }

            // Writes null as well, so the key stays and the getter then returns null from the
            // stored value.
            modelToPartMap[_loadedFileService.LoadedFile.ActiveModel] = prevSelectedPartInstance;

            // Listeners of the first event already see the new EditingPart, and the old model is
            // marked modified before the post event fires.
            NotifyEditingSubModelChanged();
            if (prevEditingPart != null)
            {
                prevEditingPart.Model.notifyModified();
            }

            NotifyPostEditingSubModelChanged();
            if (prevSelectedPartInstance == null)
            {
                _belleMexWrapper.endEditingSubmodel();
            }
            else
            {
                // Passes the same list object that is held in the map, so later changes to the
                // history are visible through it.
                _belleMexWrapper.editSubmodel(editingPartHistory);
            }
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy; it is null when no file is loaded or when editing
    /// was never set for the active model.
    /// </summary>
    public List<LDrawPart> EditingPartHistoryList
    {
        get
        {
            if ((_loadedFileService.LoadedFile != null) &&
                (modelToEditingPartHistoryMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel)))
            {
                return modelToEditingPartHistoryMap[_loadedFileService.LoadedFile.ActiveModel];
            }

            return null;
        }
    }

    public bool IsEditingNestedSubmodel
    {
        // EditingPartHistoryList can be null, so this returns false when no history exists for the
        // active model.
        get { return EditingPartHistoryList != null && EditingPartHistoryList.Count > 1; }
    }

    /// <summary>
    /// With history [A, B] and an assembly editing part P, this returns A.T * B.T * P.T; without
    /// submodel editing it is P.T alone, or identity when neither applies.
    /// </summary>
    public Matrix4x4 ParentCombinedTransformMatrix
    {
        get
        {
            if (EditingPart == null)
            {
                if (_assemblyManager.EditingPart != null)
                {
                    return _assemblyManager.EditingPart.TransformMatrix;
                }

                return Matrix4x4.identity;
            }

            if (!modelToParentCombinedTransformMatrixMap.ContainsKey(_loadedFileService.LoadedFile.ActiveModel))
            {
                if (_assemblyManager.EditingPart != null)
                {
                    return _assemblyManager.EditingPart.TransformMatrix;
                }

                return Matrix4x4.identity;
            }

            if (_assemblyManager.EditingPart != null)
            {
                return modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] *
                       _assemblyManager.EditingPart.TransformMatrix;
            }

            return modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel];
        }
    }

    static public SubModelEditingManager Instance => _instance;

    public event Action EditingSubModelChanged;
    public event Action PostEditingSubModelChanged;

    /// <summary>
    /// Rebuilds the combined matrix from scratch, starting from identity and then multiplying each
    /// history part in order. The assembly transform is left out of the stored value, since
    /// ParentCombinedTransformMatrix puts it on the right of the stored value.
    /// </summary>
    public void UpdateParentCombinedTransfom()
    {
        var matrix = Matrix4x4.identity;
        if (EditingPartHistoryList != null)
        {
            foreach (var part in EditingPartHistoryList)
            {
                matrix = matrix * part.TransformMatrix;
            }
        }

        // Needs a loaded file; with no history for the active model, identity is stored.
        modelToParentCombinedTransformMatrixMap[_loadedFileService.LoadedFile.ActiveModel] = matrix;
    }

    public void NotifyEditingSubModelChanged()
    {
        if (EditingSubModelChanged != null)
        {
            EditingSubModelChanged();
        }
    }

    public void NotifyPostEditingSubModelChanged()
    {
        if (PostEditingSubModelChanged != null)
        {
            PostEditingSubModelChanged();
        }
    }

    /// <summary>
    /// Zenject calls this method after the constructor, which supplies the assembly manager that
    /// the constructor does not receive.
    /// </summary>
    [Inject]
    public void Init(IAssemblyManager assemblyManager)
    {
        _assemblyManager = assemblyManager;
    }
}
