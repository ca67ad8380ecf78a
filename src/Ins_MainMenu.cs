/*
 * Connects the main menu's exit, undo and redo buttons and its mode tab control to their handlers,
 * and keeps the tab and the active model in line with the instruction mode. The services arrive
 * through Init by injection. Start then wires the buttons and subscribes HandleModeChanged to the
 * mode-change event, and OnDestroy removes that subscription along with the static Current
 * reference. When the mode goes back from page design to the step editor, the step shown in the
 * page view is opened in the step editor.
 */
using Script.Services;
using Studio.PreferencesFramework;
using System.Collections.Generic;
using UndoRedo;
using UnityEngine;
using Zenject;

public class Ins_MainMenu : MonoBehaviour
{
    private Preferences _preferences;
    private ILoadedFileService _loadFileService;
    private IUndoRedoService _undoRedoService;

    /// <summary>
    /// Set at the end of Start and cleared in OnDestroy, so it is null before Start runs and after
    /// the object is destroyed.
    /// </summary>
    public static Ins_MainMenu Current;

    [SerializeField] SBButton button_Exit;
    [SerializeField] SBTabControl m_TabControlForMode;
    [SerializeField] SBButton button_Undo;
    [SerializeField] SBButton button_Redo;

    private Ins_PageDesign_PageItem m_pageItem;
    [SerializeField] private Ins_PageDesign_ToolBar _pageDesignToolBar;

    /// <summary>
    /// Called by Zenject. The button handlers and HandleModeChanged use the services stored here,
    /// so injection has to happen before any of them fire.
    /// </summary>
    [Inject]
    public void Init(ILoadedFileService loadFileService, IUndoRedoService undoRedoService)
    {
        _loadFileService = loadFileService;
        _undoRedoService = undoRedoService;
    }

    private void HandleModeChanged()
    {
        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            // Tab index 0 stands for the step editor and 1 for page design, the same mapping the
            // tab handler in Start uses.
            m_TabControlForMode.SetActiveTab(0, false);
            if (InstructionModeUIManager.Current.PrevMode == InstructionModeUIManager.ModeT.PageDesign)
            {
                if (Ins_StepEditor.Current != null)
                {
                    LDrawStep step = null;
                    Ins_SerializedLDrawStep serializedStep = null;
                    // With no step item selected, the first template slot that holds step data
                    // supplies the step. If no slot does, step stays null and the editor is left
                    // unchanged.
                    if (Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
                    {
                        for (int i = 0; i < Ins_PageDesign_PageView.Current.CurrentPageMeta.PageItemData.GetNumSlotsOfTemplate; ++i)
                        {
                            if (Ins_PageDesign_PageView.Current.CurrentPageMeta.PageItemData.SlotDataList[i].StepItemData != null)
                            {
                                serializedStep = Ins_PageDesign_PageView.Current.CurrentPageMeta.PageItemData.SlotDataList[i].StepItemData.SerializedStep;
                                step = serializedStep.LDrawStep;
                                break;
                            }
                        }
                    }
                    else
                    {
                        step = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.LDrawStep;
                        // The serialized step is read only when the selected item actually has a
                        // step.
                        if (step != null)
                        {
                            serializedStep = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData.SerializedStep;
                        }
                    }

                    if (step != null)
                    {
                        // For a step outside the main model, the sub-model chain for the step
                        // editor's drop-down is rebuilt from the step's access path.
                        if (step.ParentModel != _loadFileService.LoadedFile.SubModels[0]) //SubModels[0] = mainModel
                        {
                            // The root entry has depth -1, and each part on the access path adds
                            // one level. A path of two parts yields depths 0 and then 1, and the
                            // last entry becomes the current one.
                            SubModelInfo subModelInfo = new SubModelInfo(null, null, _loadFileService.LoadedFile.SubModels[0], -1);
                            foreach (LDrawPart accessPart in serializedStep.AccessPath)
                            {
                                subModelInfo = new SubModelInfo(subModelInfo, accessPart.ParentStep, accessPart.Model, subModelInfo.depth + 1);
                            }
                            Ins_StepEditor_SubModelSelectionDropDown.Current.m_CurrentSubModelInfo = subModelInfo;
                        }
                        // The step's own model is made active first, and only then is the step
                        // itself set.
                        Ins_StepEditor.Current.ActiveModel = step.ParentModel;
                        Ins_StepEditor.Current.CurrentStep = step;
                        return;
                    }
                }
            }
            else
            {
                // Coming from any mode other than page design, the step editor starts on the main
                // model, but only when a file is loaded.
                if (_loadFileService.LoadedFile != null)
                {
                    _loadFileService.LoadedFile.ActiveModel = _loadFileService.LoadedFile.SubModels[0]; //SubModels[0] = mainModel
                }
            }
        }
        else if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
        {
            m_TabControlForMode.SetActiveTab(1, false);
            if (_loadFileService.LoadedFile != null)
            {
                _loadFileService.LoadedFile.ActiveModel = _loadFileService.LoadedFile.SubModels[0]; //SubModels[0] = mainModel
            }
        }
    }

    private void Start()
    {
        if (button_Exit != null)
        {
            EventDelegate.Add(button_Exit.onClick, delegate ()
            {
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleExitInstMaker();
                }
            });
        }

        // Maps a tab index to a mode. Any index other than 0 or 1 leaves the mode unchanged.
        m_TabControlForMode.onActived += delegate (int index)
        {
            if (index == 0)
            {
                InstructionModeUIManager.Current.Mode = InstructionModeUIManager.ModeT.StepEditor;
            }
            else if (index == 1)
            {
                InstructionModeUIManager.Current.Mode = InstructionModeUIManager.ModeT.PageDesign;
            }
        };

        if (button_Undo != null)
        {
            EventDelegate.Add(button_Undo.onClick, delegate ()
            {
                _undoRedoService.Undo();
            });
        }

        if (button_Redo != null)
        {
            EventDelegate.Add(button_Redo.onClick, delegate ()
            {
                _undoRedoService.Redo();
            });
        }

        // Subscribed after the tab handler is in place, and removed again in OnDestroy.
        EventDelegate.Add(InstructionModeUIManager.onModeChanged, this.HandleModeChanged);
        Current = this;
    }

    private void OnDestroy()
    {
        EventDelegate.Remove(InstructionModeUIManager.onModeChanged, this.HandleModeChanged);
        Current = null;
    }

    /// <summary>
    /// Export is handed to the page design toolbar.
    /// </summary>
    public void OnClickExport()
    {
        _pageDesignToolBar.HandleClickExport();
    }
}
