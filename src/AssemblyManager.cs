/*
 * Tracks the one part being edited in assembly mode and makes sure that edits land on a model only
 * that part uses. Setting EditingPart first ends any current edit: it clears drag state and marks
 * the old model modified. If the new part's model is not yet a modified assembly brick, or is
 * shared by more than one placed part, the part gets a fresh sub-model copy registered in the
 * loaded file. SubModelEditingManager is told of every change, and clearing the part ends the edit
 * in BelleMexWrapper. A change of active model clears the editing part through the event
 * subscribed in Initialize.
 */
using System;
using Script.FlexibleElement;
using Script.Services;
using Services.LDraw;
using Zenject;

public class AssemblyManager : IInitializable, IDisposable, IAssemblyManager
{
    private readonly ILoadedFileService _loadedFileService;
    private readonly ILDrawCopier _ldrawCopier;
    private BelleMexWrapper _belleMexWrapper;
    private SubModelEditingManager _subModelEditingManager;

    /// <summary>
    /// Set by the constructor and reset to null in Dispose, so it points at the live
    /// container-created manager only between those calls.
    /// </summary>
    public static AssemblyManager Instance { get; private set; }

    public AssemblyManager(ILoadedFileService loadedFileService, ILDrawCopier ldrawCopier)
    {
        _loadedFileService = loadedFileService;
        _ldrawCopier = ldrawCopier;
        Instance = this;
    }

    private LDrawPart m_editingAssemblyBrick;

    public LDrawPart EditingPart
    {
        get => m_editingAssemblyBrick;

        set
        {
            // Reassigning the same part returns early, so the current edit is not torn down and
            // the notifications do not fire again.
            if (m_editingAssemblyBrick == value)
            {
                return;
            }

            UnityEngine.Debug.Log("EditingAssemblyBrick: " + (value == null ? "null" : value.PartName));

            // Must run before the field is reassigned, because DeactiveAssemblyMode reads
            // EditingPart to find the model to mark and then nulls the field.
            DeactiveAssemblyMode();

            if (value != null)
            {
                // Editing a shared model in place would change every part that uses it, so the
                // part is moved onto its own copy first; a model already modified and used by one
                // part is edited directly.
                if (!value.Model.IsModifiedAssemblyBrick || value.Model.IsHaveMoreThanOneAssignedPartInWorld)
                {
                    m_editingAssemblyBrick = generateNewAssemblyLDrawPart(value);
                }
                else
                {
                    m_editingAssemblyBrick = value;
                }
            }

            // Both notifications fire on every real change, including when editing is cleared to
            // null.
            _subModelEditingManager.NotifyEditingSubModelChanged();
            _subModelEditingManager.NotifyPostEditingSubModelChanged();

            if (m_editingAssemblyBrick == null)
            {
                // Runs only when editing ends, whether the value was null or the deactivation left
                // no part.
                _belleMexWrapper.EndEditAssemblyBrick(true);
            }
        }
    }

    /// <summary>
    /// Mutates and returns the same part object, not a new one. It is removed from
    /// GlobalConnectivityManager before its model is swapped and added back after, so connectivity
    /// is rebuilt from the copied model.
    /// </summary>
    public LDrawPart generateNewAssemblyLDrawPart(LDrawPart part)
    {
        UnityEngine.Debug.Log("generateNewAssemblyLDrawPart");
        GlobalConnectivityManager.Instance.removePart(part.ParentStep, part);

        // create new model

        LDrawModel model = generateNewAssemblyLDrawModel(part.Model);

        // PartName is pointed at the copy's file name so the part references the new sub-model by
        // name as well as by object.
        part.PartName = model.FileName;
        part.Model = model;
        _loadedFileService.LoadedFile.AddSubModel(model);
        part.Model.notifyModified(); // 이걸 해줘야 새로 생긴 모델이 저장됨

        GlobalConnectivityManager.Instance.addPart(part);
        return part;
    }

    /// <summary>
    /// Copies the model into the loaded file and carries over its description and model name.
    /// OriginalFilename is set to the source's FileName only when the copy has none, so a copy of a
    /// copy keeps the first origin.
    /// </summary>
    public LDrawModel generateNewAssemblyLDrawModel(LDrawModel model)
    {
        // make new model which is a copy of the model
        LDrawModel newModel = _ldrawCopier.CopyLDrawModel(model, _loadedFileService.LoadedFile, false);

        newModel.IsSubModel = true;
        if (string.IsNullOrEmpty(newModel.OriginalFilename))
            newModel.OriginalFilename = model.FileName;
        newModel.Description = model.Description;
        newModel.ModelName = model.ModelName;

        return newModel;
    }

    /// <summary>
    /// Does nothing when no part is being edited.
    /// </summary>
    private void DeactiveAssemblyMode()
    {
        if (EditingPart == null)
        {
            return;
        }

        // Disable build- related caches
        SelectionManager.Instance.IsOnDraggingBrick = false;
        SelectionManager.Instance.DraggingBrick = null;

        EditingPart.Model.notifyModified();

        m_editingAssemblyBrick = null;
    }

    private void OnPreparingActiveModelChanged()
    {
        EditingPart = null;
    }

    /// <summary>
    /// Zenject method injection fills these after construction, and the EditingPart setter
    /// dereferences both, so it must not run before Init.
    /// </summary>
    [Inject]
    public void Init(BelleMexWrapper belleMexWrapper, SubModelEditingManager subModelEditingManager)
    {
        _belleMexWrapper = belleMexWrapper;
        _subModelEditingManager = subModelEditingManager;
    }

    public void Initialize()
    {
        _loadedFileService.PrepareActiveModelChangedComplete += OnPreparingActiveModelChanged;
    }

    /// <summary>
    /// Unsubscribes the handler added in Initialize so a disposed manager no longer reacts to
    /// active-model changes.
    /// </summary>
    public void Dispose()
    {
        Instance = null;
        _loadedFileService.PrepareActiveModelChangedComplete -= OnPreparingActiveModelChanged;
    }
}
