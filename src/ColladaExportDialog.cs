/*
 * Shows a draggable dialog where the user picks COLLADA export options (stud logo on or off,
 * clockwise or counter-clockwise winding, right- or left-handed axes) and returns the choice
 * through onSubmit. Instantiate returns the instance in current if there is one; otherwise it
 * loads the prefab once, parents a copy under the overlay panel and limits dragging to the root
 * panel. Start loads the config from preferences, syncs each button pair, then wires the clicks,
 * and each option click writes the config and re-syncs its pair. Export, cancel and close all
 * report through onSubmit and destroy the object, and OnDestroy saves the config.
 */
using UnityEngine;


using Studio.Presentation;
using Studio.Presentation.UI.Views;
using Zenject;
using Script.UI_Script.Exporter;

public class ColladaExportDialog : MonoBehaviour
{

    /// <summary>
    /// export is true only from the export button and false from cancel or close, and the config is
    /// passed in both cases.
    /// </summary>
    public delegate void ReturnDelegate(bool export, ColladaExportConfig config);
    public ReturnDelegate onSubmit;

    /// <summary>
    /// Edited in place by the option buttons. It is loaded in Start and saved in OnDestroy, so
    /// choices made before a cancel are kept too.
    /// </summary>
    public ColladaExportConfig colladaExportConfig;

    /// <summary>
    /// Static, so Resources.Load runs only on the first Instantiate call and later calls reuse the
    /// loaded prefab.
    /// </summary>
    static private GameObject _prefab;
    static private string _defaultPrefabPath = "Dialogs/Collada_ExportDialog";

    static public ColladaExportDialog current = null;

    public SBButton includeStudLogoButton;
    public SBButton notIncludeStudLogoButton;
    public SBButton CWButton;
    public SBButton CCWButton;
    public SBButton RightHandedButton;
    public SBButton LeftHandedButton;
    public SBButton exportButton;
    public SBButton cancelButton;
    public SBButton closeButton;

    static public ColladaExportDialog Instantiate()
    {
        // When a dialog is already recorded, it is handed back as is and no second copy is made.
        if (current != null)
        {
            return current;
        }

        // Found by name, so the call throws at overlayObj.transform if no object with this name
        // exists.
        var overlayObj = GameObject.Find("PanelForOverlayDepth1");

        if (_prefab == null)
        {
            _prefab = Resources.Load(_defaultPrefabPath) as GameObject;
        }

        GameObject tmp = GameObject.Instantiate(_prefab, Vector3.zero, Quaternion.identity, overlayObj.transform);
        // Scale is reset after parenting so the dialog is not scaled by the overlay panel's
        // transform.
        tmp.transform.localScale = Vector3.one;

        var dialog = tmp.GetComponent<ColladaExportDialog>();

        // Drag bounds come from the dialog's own widget, kept inside the first UIRoot's panel.
        UIDragObject dragObj = tmp.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = tmp.GetComponent<UIWidget>();
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();

        current = dialog;
 
        return dialog;
    }

    void OnDestroy()
    {
        // On teardown the PopUpDialog tag is taken out of the camera's event filter and the
        // overlay shadow is hidden.
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");

        PanelForOverlay.HideShadow();
        
        // Saving here covers every exit path at once: export, cancel, close, or any other
        // destruction.
        colladaExportConfig.SaveToPreference();
    }

    // Use this for initialization
    void Start()
    {
        // Loading must come before the three Update calls, or the buttons would show the
        // serialized defaults instead of the stored values.
        colladaExportConfig.LoadFromPreference();

        UpdateStudLogoRadioButtons();
        UpdateWindingOrderButtons();
        UpdateCoordinationButtons();

        
        // Handlers are added after the initial sync, so the sync itself fires no option change.
        initEventListener();

    }
    
    private void initEventListener()
    {
        EventDelegate.Add(includeStudLogoButton.onClick, () =>
        {
            colladaExportConfig.includeStudLogo = true;
            UpdateStudLogoRadioButtons();
        });
        
        EventDelegate.Add(notIncludeStudLogoButton.onClick, () =>
        {
            colladaExportConfig.includeStudLogo = false;
            UpdateStudLogoRadioButtons();
        });
        
        EventDelegate.Add(CWButton.onClick, () =>
        {
            colladaExportConfig.CW = true;
            UpdateWindingOrderButtons();
        });
        
        EventDelegate.Add(CCWButton.onClick, () =>
        {
            colladaExportConfig.CW = false;
            UpdateWindingOrderButtons();
        });
        
        EventDelegate.Add(RightHandedButton.onClick, () =>
        {
            colladaExportConfig.rightHanded = true;
            UpdateCoordinationButtons();
        });
        
        EventDelegate.Add(LeftHandedButton.onClick, () =>
        {
            colladaExportConfig.rightHanded = false;
            UpdateCoordinationButtons();
        });
        
        EventDelegate.Add(exportButton.onClick, OnClickExport);
        EventDelegate.Add(cancelButton.onClick, OnClickCancel);
        EventDelegate.Add(closeButton.onClick, OnClickCancel);
    }

    #region UI Event Handler
    /// <summary>
    /// Each pair acts as a radio group: one button is checked from the flag and its partner from
    /// the negation, so exactly one of the two is checked.
    /// </summary>
    void UpdateStudLogoRadioButtons()
    {
        includeStudLogoButton.IsChecked = colladaExportConfig.includeStudLogo;
        notIncludeStudLogoButton.IsChecked = !colladaExportConfig.includeStudLogo;
    }    
    
    void UpdateWindingOrderButtons()
    {
        CWButton.IsChecked = colladaExportConfig.CW;
        CCWButton.IsChecked = !colladaExportConfig.CW;
    }
    
    void UpdateCoordinationButtons()
    {
        RightHandedButton.IsChecked = colladaExportConfig.rightHanded;
        LeftHandedButton.IsChecked = !colladaExportConfig.rightHanded ;
    }
    
    void OnClickExport()
    {

        // With no subscriber the dialog simply closes and the config is still saved by OnDestroy.
        if (onSubmit != null)
        {
            onSubmit(true, colladaExportConfig);
        }

        // Destroying the object triggers OnDestroy, which writes the config to preferences.
        Destroy(gameObject);
    }

    void OnClickCancel()
    {
        if (onSubmit != null)
        {
            onSubmit(false, colladaExportConfig);
        }

        Destroy(gameObject);
    }

    #endregion
}
