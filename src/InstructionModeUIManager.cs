/*
 * Switches the instruction editor between step editing and page design by toggling two panel
 * roots, and exposes itself as the static Current. Zenject fills the services through Init, and
 * Start uses them to subscribe to FileFullyLoadedSignal and to save and then turn off the
 * outline-edge preference. OnDestroy unsubscribes and restores that preference. Setting Mode
 * records PrevMode, updates the panels, clears undo history and runs onModeChanged.
 */
using PriviNex.Studio.Common.Runtime;
using Studio.Application.Signals.FileState;
using UndoRedo;
using UnityEngine;
using Zenject;

public class InstructionModeUIManager : MonoBehaviour
{
    public static InstructionModeUIManager Current;

    Script.Services.ILoadedFileService _loadedFileService;
    IUndoRedoService _undoRedoService;
    Preferences _preferences;
    SignalBus _signalBus;

    /// <summary>
    /// Keeps the user's outline-edge preference read in Start so OnDestroy can write it back.
    /// </summary>
    public bool m_useOutlineEdgeOnBuildMode = false;
    public GameObject PageDesign;
    public SBTabControl PageDesignTabControl;

    public GameObject StepEdit;

    bool m_IsUsingGhostModeInBuildingSteps = true;
    public bool UseGhostModeInBuildingSteps
    {
        get { return m_IsUsingGhostModeInBuildingSteps; }
        set { m_IsUsingGhostModeInBuildingSteps = value; }
    }

    public ModeT PrevMode { get; set; }
    ModeT m_Mode = ModeT.StepEditor;
    public ModeT Mode
    {
        get { return m_Mode; }
        set
        {
            // Setting the current mode again does nothing, so undo history is kept.
            if (m_Mode != value)
            {
                this.PrevMode = m_Mode;
                m_Mode = value;
                UpdatePanels();

                _undoRedoService.Clear();

                EventDelegate.Execute(onModeChanged);
            }
        }
    }

    /// <summary>
    /// StandBy matches no case, so the panels keep their current state.
    /// </summary>
    void UpdatePanels()
    {
        switch (m_Mode)
        {
            case ModeT.StepEditor:
                StepEdit.SetActive(true);
                PageDesign.SetActive(false);
                break;
            case ModeT.PageDesign:
                StepEdit.SetActive(false);
                PageDesign.SetActive(true);
                if (Ins_PageDesign_PageCardList.Current != null)
                {
                    Ins_PageDesign_PageCardList.Current.SetIsNeedRebuildAll(false);
                }
                break;
        }
    }

    void HandleOnActiveModelChanged()
    {
        // Runs on every fully loaded file: it hands the file's active model to the step editor and
        // resets a visible page design to its first tab.
        Ins_StepEditor.Current.ActiveModel = _loadedFileService.LoadedFile.ActiveModel;
        if (PageDesign.activeSelf)
        {
            PageDesignTabControl.SetActiveTab(0, true);
        }
    }

    /// <summary>
    /// Static and shared by every instance; nothing here clears it.
    /// </summary>
    public static System.Collections.Generic.List<EventDelegate> onModeChanged = new System.Collections.Generic.List<EventDelegate>();
    public enum ModeT
    {
        StandBy, StepEditor, PageDesign
    }

	void Start ()
    {
        // Current is assigned in Start, so code running before Start sees the earlier value.
        Current = this;
        UpdatePanels();

        _signalBus.Subscribe<FileFullyLoadedSignal>(HandleOnActiveModelChanged);

        // The value is read before it is overwritten, so the user's choice survives until
        // OnDestroy.
        m_useOutlineEdgeOnBuildMode = _preferences.Appearance.OutlineEdge.Value;
        _preferences.Appearance.OutlineEdge.Value = false;

        // Forces the step editor view after UpdatePanels, whatever Mode holds.
        StepEdit.SetActive(true);
        PageDesign.SetActive(false);
	}

    void OnDestroy()
    {
        // signal subscribing
        _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleOnActiveModelChanged);

        _preferences.Appearance.OutlineEdge.Value = m_useOutlineEdgeOnBuildMode;
    }

    /// <summary>
    /// Zenject calls this with the bound services, and Start and OnDestroy use them, so injection
    /// must come before Start.
    /// </summary>
    [Inject]
    public void Init(Script.Services.ILoadedFileService loadedFileService, IUndoRedoService undoRedoService, Preferences preferences, SignalBus signalBus)
    {
        _loadedFileService = loadedFileService;
        _undoRedoService = undoRedoService;
        _preferences = preferences;
        _signalBus = signalBus;
    }
}
