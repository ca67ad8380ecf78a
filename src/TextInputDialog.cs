/*
 * A draggable dialog that asks for one line of text. Submitting through the okay button or the
 * input's own submit event passes the label text to the optional textChecker. If the checker
 * accepts it, or no checker is set, onSubmit gets the text and the dialog is destroyed. Otherwise
 * the text is marked as already used and the dialog stays open. Cancel calls onCancel and closes
 * the dialog.
 */
using UnityEngine;

public class TextInputDialog : MonoBehaviour
{

    /// <summary>
    /// Returns true to accept the text; false keeps the dialog open with the rejection note.
    /// </summary>
    public delegate bool StringBoolDelegate(string text);
    public StringBoolDelegate textChecker;

    public delegate void StringDelegate(string text);
    public StringDelegate onSubmit;

    public delegate void VoidDelegate();
    public VoidDelegate onCancel;

    UILabel description;
    UIInput textInput;
    UIButton okayButton;
    UIButton cancelButton;
    /// <summary>
    /// The last text the checker rejected; it is used to strip the note the dialog appended to it.
    /// </summary>
    string rejectedText;

    public static TextInputDialog Instantiate()
    {
        GameObject instance = Instantiate(Resources.Load("UI Elements/TextInputDialog")) as GameObject;
        TextInputDialog textInputDialog = instance.GetComponent<TextInputDialog>();
        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        if (panelForOverlay != null)
        {
            instance.transform.SetParent(panelForOverlay.transform);
        }
        instance.transform.localScale = Vector3.one;
        instance.transform.localPosition = Vector3.zero;

        UIDragObject dragObject = textInputDialog.GetComponent<UIDragObject>();
        dragObject.restrictWithinPanel = true;
        dragObject.contentRect = textInputDialog.GetComponent<UIWidget>();
        dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        return textInputDialog;
    }

    public string DefaultText
    {
        set
        {
            // Components are looked up on demand, so this setter also works before Start has run,
            // such as right after Instantiate.
            if (textInput == null) getComponents();

            textInput.defaultText = value;
        }
    }

    public string Description
    {
        set
        {
            if (description == null) getComponents();

            description.text = value;
        }
        get
        {
            if (description == null) getComponents();

            return description.text;
        }
    }

    void OnSubmit()
    {
        if (textChecker != null)
        {
            string text = textInput.label.text;
            // For example, after "Base" is rejected the label reads "Base is already used.";
            // submitting it unchanged sends "Base" to the checker again, while edited text is
            // checked as typed.
            if (rejectedText != null && text == rejectedText + " is already used.") text = rejectedText;
            if (textChecker(text))
            {
                if (onSubmit != null) onSubmit(text);
                Destroy(gameObject);
            }
            else
            {
                // The note is appended to the visible label; a resubmit without editing checks
                // the rejected text without the note.
                rejectedText = text;
                textInput.label.text = text + " is already used.";
            }
        }
        else
        {
            // Without a checker, any text is accepted, including empty text.
            if (onSubmit != null) onSubmit(textInput.label.text);
            Destroy(gameObject);
        }
    }

    void OnCancel()
    {
        if (onCancel != null) onCancel();
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    void getComponents()
    {
        description = transform.Find("descriptionLabel").GetComponent<UILabel>();
        textInput = transform.Find("textInputField").GetComponent<UIInput>();
        okayButton = transform.Find("okay").GetComponent<UIButton>();
        cancelButton = transform.Find("cancel").GetComponent<UIButton>();
    }

    void initEventHandler()
    {
        EventDelegate.Add(okayButton.onClick, OnSubmit);
        EventDelegate.Add(cancelButton.onClick, OnCancel);
        EventDelegate.Add(textInput.onSubmit, OnSubmit);
    }

    void Start()
    {
        getComponents();
        initEventHandler();
        // Puts focus in the input so the user can type at once.
        textInput.isSelected = true;

        //add filtering tag
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }
}
