/*
 * Shows a dialog that asks for a custom layout name and reports the user's choice through
 * onSubmit. Unity runs Awake inside the prefab instantiation, so the child controls and click
 * handlers are ready before Instantiate fills in the name and the check box state. Start adds the
 * pop-up tag filter and the overlay shadow, and OnDestroy removes them again. Save, Cancel and the
 * title's close button each end by destroying the dialog. Save is the exception when the name is
 * empty: it leaves the dialog open.
 */
using UnityEngine;

public class Ins_CustomLayoutSaveDialog : MonoBehaviour
{
    public delegate void OnSubmitDelegate(bool isYes, bool isChecked, string title);

    public OnSubmitDelegate onSubmit;

    SBButton m_checkBoxButton;
    bool isChecked;

    UIInput m_customLayoutNameInput;
    UIButton m_saveButton;
    SBButton m_cancelButton;

    /// <summary>
    /// Keeps the field, the check box visual and the stored preference in step. The preference is
    /// written at once, so a toggle persists even if the dialog is then cancelled.
    /// </summary>
    void setCheckBoxValue(bool value){
        isChecked = value;
        m_checkBoxButton.IsChecked = isChecked;
        Preferences.Instance.InstructionMakerPref.IsSaveCompPositionWithCustomLayout = isChecked;
    }

    void toggleCheckBox(){
        setCheckBoxValue(!isChecked);
    }


    /// <summary>
    /// Awake has already found the child references when the check box and name are set here. The
    /// check box starts from the stored preference. If no PanelForOverlay object exists, the dialog
    /// stays unparented but is still reset to unit scale at the local origin.
    /// </summary>
    public static Ins_CustomLayoutSaveDialog Instantiate(string layoutName)
    {
        GameObject dialogObject = Instantiate(Resources.Load("UI Elements/InstructionMaker/Ins_CustomLayoutSaveDialog")) as GameObject;
        Ins_CustomLayoutSaveDialog dialog = dialogObject.GetComponent<Ins_CustomLayoutSaveDialog>();
        dialog.setCheckBoxValue(Preferences.Instance.InstructionMakerPref.IsSaveCompPositionWithCustomLayout);
        dialog.m_customLayoutNameInput.value = layoutName;
        GameObject toParent = GameObject.Find("PanelForOverlay");
        if(toParent != null)
        {
            dialogObject.transform.SetParent(toParent.transform);
        }
        
        dialogObject.transform.localScale = Vector3.one;
        dialogObject.transform.localPosition = Vector3.zero;

        return dialog;
    }

    void getChildComponents()
    {
        Transform panel = transform.Find("Panel");
        m_checkBoxButton = panel.Find("CheckBox").GetComponent<SBButton>();
        m_customLayoutNameInput = panel.Find("Input").GetComponent<UIInput>();
        m_saveButton = panel.Find("Save").GetComponent<UIButton>();
        m_cancelButton = panel.Find("Cancel").GetComponent<SBButton>();
    }
    void initEventHandler()
    {
        // The title's close button is wired through UIEventListener rather than EventDelegate, and
        // it acts as a cancel.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
        {
            OnClickCancel();
        };

        EventDelegate.Set(m_checkBoxButton.onClick, toggleCheckBox);
        EventDelegate.Set(m_saveButton.onClick, OnClickSave);
        EventDelegate.Set(m_cancelButton.onClick, OnClickCancel);
    }

    

    void OnClickSave()
    {
        // An empty name leaves the dialog open and fires no callback.
        if(string.IsNullOrEmpty(m_customLayoutNameInput.value)) return;

        if (onSubmit != null)
        {
            onSubmit(true, isChecked, m_customLayoutNameInput.value);
        }

        Destroy(gameObject);
    }

    void OnClickCancel()
    {
        if (onSubmit != null)
        {
            // Cancel reports the current check box state but a null title.
            onSubmit(false, isChecked, null);
        }
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        // Undoes the tag filter and shadow added in Start.
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }


    void Awake()
    {
        getChildComponents();
        initEventHandler();
    }

    // Use this for initialization
    void Start()
    {
        //set tag filter to responding only this widget
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");

        PanelForOverlay.ShowShadow();

    }
   
}
