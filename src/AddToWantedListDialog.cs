/*
 * A modal dialog that lets the user pick one of three wanted-list modes and report it through
 * OnProceed, or back out through OnCancel. The Zenject factory creates it with InitializationData.
 * Init is injected before Start, which matters because loading the saved choice reads _initData.
 * Start parents the dialog under PanelForOverlay, creates an overlay shadow behind it and limits
 * dragging. It then restores the last choice, wires the buttons and keys, and refreshes the check
 * marks. Proceeding or cancelling destroys the object. OnDestroy disposes the shadow, unhooks the
 * key handler and saves the current choice to PlayerPrefs as JSON.
 */
using Studio.DataModel.BackendData;
using Studio.View.Overlay;
using System;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

public class AddToWantedListDialog : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key for the JSON-serialized last chosen mode. It is written on destroy and read
    /// on start.
    /// </summary>
    private const string PlayerPrefKeyName = "AddToWantedListDialogConfig";

    public struct InitializationData
    {
        public bool SelectedPartsEnabled { get; set; }
        public bool PartsNotInSelectedPaletteEnabled { get; set; }
    }

    public class Factory : PlaceholderFactory<InitializationData, AddToWantedListDialog>
    {

    }

    public Action<AddToWantedListMode> OnProceed;
    public Action OnCancel;

    private InitializationData _initData;

    // For internal use only; these are for GUI
    [SerializeField] private UIPanel _panelMain;
    [SerializeField] private UIWidget _widgetMain;
    [SerializeField] private SBButton _buttonProceed;
    [SerializeField] private SBButton _buttonCancel;
    [SerializeField] private SBButton _buttonAllParts;
    [SerializeField] private SBButton _buttonSelectedPartsOnly;
    [SerializeField] private SBButton _buttonPartsNotInSelectedPalette;
    [SerializeField] private UIEventListener _eventListenerClose;

    /// <summary>
    /// Default mode, kept when nothing is saved, the saved data cannot be read, or the saved mode
    /// is disabled for this opening.
    /// </summary>
    private AddToWantedListMode _selectedOption = AddToWantedListMode.AllParts;

    // Overlay that acts as shadow; this allows the dialog to block input to parent window
    IOverlayShadowRoot _overlayShadowRoot;
    IOverlayShadow _overlayShadow;

    [Inject]
    public void Init(IOverlayShadowRoot overlayShadowPanelRoot ,InitializationData initData)
    {
        _overlayShadowRoot = overlayShadowPanelRoot;
        _initData = initData;

        // The two optional modes are enabled per opening from the factory data. AllParts is never
        // disabled here.
        _buttonSelectedPartsOnly.isEnabled = _initData.SelectedPartsEnabled;
        _buttonPartsNotInSelectedPalette.isEnabled = _initData.PartsNotInSelectedPaletteEnabled;
    }

    private void Start()
    {
        var panelForOverlay = GameObject.Find("PanelForOverlay");
        // SetParent keeps world position, so the local scale and position are reset to put the
        // dialog at the overlay panel's origin at unit scale.
        transform.SetParent(panelForOverlay.transform);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;

        this.BlockUIInput(panelForOverlay);

        var uiDrag = GetComponent<UIDragObject>();
        uiDrag.restrictWithinPanel = true;
        uiDrag.contentRect = GetComponent<UIWidget>();

        //Drag the window only within the first UIRoot.
        //This is because if the window has the ShareContentPanel() script, the UIRoot-layered order changes.
        uiDrag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>(); ;
        // Puts the dialog's panel two depth steps above the overlay panel, so it draws above the
        // shadow created just before.
        _panelMain.depth = panelForOverlay.GetComponent<UIPanel>().depth + 2;

        LoadFromPlayerPrefs();
        InitEventHandler();
        UpdateComponent();
    }

    // Block other windows from receiving input
    private void BlockUIInput(GameObject gameObjectForOverlay)
    {
        int depthPanelForOverlay = 0;
        if (gameObjectForOverlay != null)
        {
            depthPanelForOverlay = gameObjectForOverlay.GetComponent<UIPanel>().depth;
        }

        // this is the depth of the overlay BEHIND this window
        int overlayDepth = _widgetMain.depth + depthPanelForOverlay - 1;

        // The shadow handle is kept so OnDestroy can dispose it; the dialog's tag is passed along.
        _overlayShadow = _overlayShadowRoot.Create(overlayDepth, tag, true);
    }

    private void OnClickOkay()
    {
        OnProceed?.Invoke(_selectedOption);
        // Destroying the object triggers OnDestroy, which releases the shadow and saves the chosen
        // mode.
        Destroy(gameObject);
    }

    private void OnClickCancel()
    {
        OnCancel?.Invoke();
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Null-conditional because the shadow exists only if Start ran.
        _overlayShadow?.Dispose();

        // Both managers are unhooked because InitEventHandler subscribed to only one of them.
        // Removing a handler that was never added changes nothing.
        KeyboardShortCutManager.onKey -= HandleOnKey;
        Ins_KeyboardShortCutManager.onKey -= HandleOnKey;
        SaveToPlayerPrefs();
    }

    //Init Event Handler
    private void InitEventHandler()
    {
        EventDelegate.Add(_buttonProceed.onClick, new EventDelegate.Callback(OnClickOkay));
        EventDelegate.Add(_buttonCancel.onClick, new EventDelegate.Callback(OnClickCancel));

        // The close control behaves exactly like Cancel.
        _eventListenerClose.onClick += delegate (GameObject obj)
        {
            OnClickCancel();
        };

        // Subscribes to the first manager that exists. If neither exists, the dialog has no
        // keyboard shortcuts.
        if (KeyboardShortCutManager.current != null)
        {
            KeyboardShortCutManager.onKey += HandleOnKey;
        }
        else if (Ins_KeyboardShortCutManager.current != null)
        {
            Ins_KeyboardShortCutManager.onKey += HandleOnKey;
        }

        // The three buttons act as a radio group: each sets the mode and refreshes, so only one
        // stays checked.
        EventDelegate.Add(_buttonAllParts.onClick, new EventDelegate.Callback(() => { _selectedOption = AddToWantedListMode.AllParts;            UpdateComponent(); }));
        EventDelegate.Add(_buttonSelectedPartsOnly.onClick, new EventDelegate.Callback(() => { _selectedOption = AddToWantedListMode.SelectedParts;  UpdateComponent(); }));
        EventDelegate.Add(_buttonPartsNotInSelectedPalette.onClick, new EventDelegate.Callback(() => { _selectedOption = AddToWantedListMode.PartsNotInASelectedPalette; UpdateComponent(); }));
    }

    /// <summary>
    /// Exactly one of the three buttons ends up checked, the one matching _selectedOption.
    /// </summary>
    private void UpdateComponent()
    {
        this._buttonAllParts.IsChecked = this._selectedOption == AddToWantedListMode.AllParts;
        this._buttonSelectedPartsOnly.IsChecked = this._selectedOption == AddToWantedListMode.SelectedParts;
        this._buttonPartsNotInSelectedPalette.IsChecked = this._selectedOption == AddToWantedListMode.PartsNotInASelectedPalette;
    }

    //Handle OnKey
    private void HandleOnKey(KeyCode keyCode)
    {
        // This is set before the modifier check, so a key pressed with Shift, Command, Ctrl or Alt
        // is also marked handled while the dialog ignores it.
        KeyboardShortCutManager.IsKeyHandled = true;
        if (KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsAlt)
            return;

        switch (keyCode)
        {
            case KeyCode.Escape:
            case KeyCode.C:
            case KeyCode.N:
                OnClickCancel();
                break;

            case KeyCode.Y:
                OnClickOkay();
                break;

            default:
                break;
        }
    }

    private void SaveToPlayerPrefs()
    {
        AddToWantedListDialogConfigData data = new AddToWantedListDialogConfigData();
        data.SelectedOption = this._selectedOption;
        PlayerPrefs.SetString(PlayerPrefKeyName, JsonConvert.SerializeObject(data));
    }

    private void LoadFromPlayerPrefs()
    {
        var jsonStr = PlayerPrefs.GetString(PlayerPrefKeyName);
        // A missing key yields an empty string, so a first-time user keeps AllParts.
        if(String.IsNullOrEmpty(jsonStr))
        {
            return;
        }

        try
        {
            var data = JsonConvert.DeserializeObject<AddToWantedListDialogConfigData>(jsonStr);
            // JSON text "null" deserializes to null and is ignored.
            if(data == null)
            {
                return;
            }

            this._selectedOption = data.SelectedOption;

            // In case the selected option is disabled, override it with default option
            if ((this._selectedOption == AddToWantedListMode.SelectedParts && !this._initData.SelectedPartsEnabled)
                || (this._selectedOption == AddToWantedListMode.PartsNotInASelectedPalette && !this._initData.PartsNotInSelectedPaletteEnabled))
            {
                this._selectedOption = AddToWantedListMode.AllParts;
            }
        }
        catch (Exception ex)
        {
            // Malformed JSON is only logged; the dialog still opens with the default mode.
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Wrapper so the saved JSON is an object with one field. Newtonsoft writes the enum as its
    /// number by default.
    /// </summary>
    private class AddToWantedListDialogConfigData
    {
        public AddToWantedListMode SelectedOption;
    }
}
