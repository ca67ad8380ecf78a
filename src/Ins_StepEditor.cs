/*
 * Holds the step editor's active model and current step and announces their changes through static
 * EventDelegate lists. The two property setters call each other: a step also sets its parent
 * model, and a model change moves the current step to the new model's first step when it belonged
 * elsewhere. Changes to the current step's sub-primitives are forwarded as onCurrentStepModified.
 * The class also shows a box highlight and moves selected parts into a submodel through an
 * injected service, with undo tracking.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

using Script.Services;
using Script.UndoRedo.InstMaker;
using Services;
using Studio.Application.Actions;
using UndoRedo;
using Zenject;

public class Ins_StepEditor : MonoBehaviour
{
    public static Ins_StepEditor Current;

    [SerializeField] 
    private UIWidget _boxHighlight;

    private ISubmodelInteractionService _submodelInteractionService;

    private LDrawModel m_ActiveModel ;
    private LDrawStep m_CurrentStep ;
    private ILoadedFileService _loadedFileService;
    private IActionTrackingService _actionTrackingService;

    public LDrawModel ActiveModel
    {
        get 
        {
            return m_ActiveModel;
        }

        set 
        {
            // The loaded file's active model is written on every assignment, even when the value
            // is already active.
            _loadedFileService.LoadedFile.ActiveModel = value;

            if (m_ActiveModel == value)
                return;

            // showAllBricks and onPreActiveModelChanged run before the field changes, so listeners
            // still see the old model.
            BelleMex.Instance.showAllBricks();

            EventDelegate.Execute(onPreActiveModelChanged);

            if (m_ActiveModel != value) {
                m_ActiveModel = value;

                // Expects the new model to have at least one step. Switching to B while the step
                // is in A sets m_ActiveModel to B first, so the nested ActiveModel = B returns
                // early and onCurrentStepChanged fires before onActiveModelChanged.
                if (CurrentStep == null || CurrentStep.ParentModel != value)
                    CurrentStep = m_ActiveModel.Steps[0];

                EventDelegate.Execute(onActiveModelChanged);
            }
        }
    }

    public LDrawStep CurrentStep
    {
        get
        {
            return m_CurrentStep;
        }

        set
        {
            if (m_CurrentStep == value)
                return;

            // The data-change handler moves from the old step to the new one, so only the current
            // step raises onCurrentStepModified.
            if (m_CurrentStep != null)
                m_CurrentStep.onChangedSubPrimitive -= HandleCurrentStepDataChanged;

            m_CurrentStep = value;
            // Choosing a step from another model updates m_CurrentStep first; the ActiveModel
            // setter then fires its two events and keeps the step, since its parent is the new
            // model, and onCurrentStepChanged runs last.
            ActiveModel = value.ParentModel;

            if (m_CurrentStep != null)
                m_CurrentStep.onChangedSubPrimitive += HandleCurrentStepDataChanged;

            NotifyCurrentStepChanged();
        }
    }

    private void HandleCurrentStepDataChanged (LDrawPrimitive p)
    {
        NotifyCurrentStepModified();
    }

    public void NotifyCurrentStepChanged()
    {
        EventDelegate.Execute(onCurrentStepChanged);
    }

    public void NotifyCurrentStepModified()
    {
        EventDelegate.Execute(onCurrentStepModified);
    }

    /// <summary>
    /// Static, so subscriptions are shared by every instance and outlive them unless removed.
    /// </summary>
    public static List<EventDelegate> onCurrentStepChanged = new List<EventDelegate>();
    public static List<EventDelegate> onCurrentStepModified = new List<EventDelegate>();
    public static List<EventDelegate> onActiveModelChanged = new List<EventDelegate>();
    public static List<EventDelegate> onPreActiveModelChanged = new List<EventDelegate>();

    void Awake ()
    {
        Current = this;
    }

    private void Start()
    {
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, HandleInstructionModeChanged);
    }

    private void OnDestroy()
    {
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, HandleInstructionModeChanged);
    }

    private void HandleInstructionModeChanged ()
    {
        // Outside StepEditor mode nothing happens; on entering it with no model chosen, the loaded
        // file's first submodel becomes active.
        if (InstructionModeUIManager.Current.Mode != InstructionModeUIManager.ModeT.StepEditor)
            return;
        if (ActiveModel == null)
            ActiveModel = _loadedFileService.LoadedFile.SubModels[0];
    }

    public void ShowBoxHighlight (Vector2 position, Vector2 size)
    {
        _boxHighlight.transform.position = position;
        // Sizes are cast to int, so 120.7 by 40.2 becomes 120 by 40.
        _boxHighlight.width = (int)size.x;
        _boxHighlight.height = (int)size.y;
        _boxHighlight.gameObject.SetActive(true);
    }

    public void HideHighlight ()
    {
        _boxHighlight.gameObject.SetActive(false);
    }
    
    public void MoveSelectedPartsIntoSubmodel(LDrawPart submodel)
    {
        // Fire-and-forget: the move runs asynchronously and records a new undo action.
        UniTaskExtensions.Forget(DoMovePartsIntoSubmodel(SelectionManager.Instance.SelectingList, submodel, UndoType.NewAction));
    }
            
    private async UniTask DoMovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType)
    {
        // If the dialog or move returns false, selection, texture cache and step state are left
        // untouched.
        if (!await _submodelInteractionService.MovePartsIntoSubmodelWithDialog(parts, submodel, undoType))
            return;

        SelectionManager.Instance.clearSelection();
        RenderTextureGenerator.ClearTextureCache(submodel);
        NotifyCurrentStepModified();
        // Only undoable moves record the dummy page-design action, flagged as a sub-action.
        if (undoType != UndoType.None)
        {
            var action = new Ins_PageDesign_UpdatePartDummyAction(submodel);
            action.IsSubAction = true;
            _actionTrackingService.AddAction(action);
        }
    }
    
    [Inject]
    public void Init(ILoadedFileService loadedFileService, ISubmodelInteractionService submodelInteractionService, IActionTrackingService actionTrackingService)
    {
        _loadedFileService = loadedFileService;
        _submodelInteractionService = submodelInteractionService;
        _actionTrackingService = actionTrackingService;
    }
}
