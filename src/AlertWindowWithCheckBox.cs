/*
 * A prefab-based alert with a message, a title, a checkbox and an OK button. The static
 * Instantiate loads the prefab, whose Awake runs during instantiation, caching child widgets and
 * wiring handlers. That is why the setters called right after instantiation already have their
 * labels. Start registers the "PopUpMessage" event filter tag and shows the overlay shadow;
 * OnDestroy removes and hides them again. OK and the title's close button both call onSubmit, with
 * true or false plus the checkbox state, and then destroy the window.
 */
using UnityEngine;

public class AlertWindowWithCheckBox : MonoBehaviour
{
    public BoolBoolDelegate onSubmit;
    private UILabel uiTitle;
    private UILabel uiMessage;
    private UILabel uiCheckBoxMessage;
    private UISprite uiCheckBoxValue;
    private bool isChecked;
    private UIEventListener uiCheckBoxEventListener;
    private UIButton uiOkay;

    /// <summary>
    /// The first argument is true for OK and false for the close button. The second is the checkbox
    /// state at that moment.
    /// </summary>
    public delegate void BoolBoolDelegate(bool isYes, bool isChecked);

    private void setTitle(string value)
    {
        this.uiTitle.text = value;
    }

    private void setMessage(string value)
    {
        this.uiMessage.text = value;
        this.adjustHeight();
    }

    private void setCheckBoxMessage(string value)
    {
        this.uiCheckBoxMessage.text = value;
        this.adjustHeight();
    }

    private void setCheckBoxValue(bool value)
    {
        this.isChecked = value;
        if (this.isChecked)
        {
            this.uiCheckBoxValue.spriteName = "checkbox-checked";
        }
        else
        {
            this.uiCheckBoxValue.spriteName = "checkbox-unchecked";
        }
    }

    private void toggleCheckBox()
    {
        this.setCheckBoxValue(!this.isChecked);
    }

    public static AlertWindowWithCheckBox Instantiate(string msg = "", string title = "", string checkBoxMsg = "", bool checkBoxValue = false)
    {
        // The prefab is loaded from Resources on each call, and the window is a fresh instance
        // every time.
        GameObject windowObject = Instantiate(Resources.Load("UI Elements/AlertWindowWithCheckBox")) as GameObject;
        AlertWindowWithCheckBox alertWindow = windowObject.GetComponent<AlertWindowWithCheckBox>();
        // Empty or omitted strings leave the prefab's own text in place.
        if (!string.IsNullOrEmpty(msg))
        {
            alertWindow.setMessage(msg);
        }
        if (!string.IsNullOrEmpty(title))
        {
            alertWindow.setTitle(title);
        }
        if (!string.IsNullOrEmpty(checkBoxMsg))
        {
            alertWindow.setCheckBoxMessage(checkBoxMsg);
        }
        // Always applied, so isChecked and the shown sprite agree from the start.
        alertWindow.setCheckBoxValue(checkBoxValue);

        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        // Without PanelForOverlay, the window stays at the scene root but is still reset to unit
        // scale and zero position.
        if (panelForOverlay != null)
        {
            windowObject.transform.SetParent(panelForOverlay.transform);
        }

        windowObject.transform.localScale = Vector3.one;
        windowObject.transform.localPosition = Vector3.zero;

        return alertWindow;
    }

    private void getChildComponents()
    {
        this.uiTitle = this.transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>();
        this.uiMessage = this.transform.Find("Panel").Find("Msg").GetComponent<UILabel>();
        // This local variable hides the component's transform property; here it refers to the
        // CheckBox child.
        Transform transform = this.transform.Find("Panel").Find("CheckBox");
        this.uiCheckBoxMessage = transform.Find("Label").GetComponent<UILabel>();
        this.uiCheckBoxValue = transform.Find("Value").GetComponent<UISprite>();
        this.uiCheckBoxEventListener = transform.Find("Value").GetComponent<UIEventListener>();
        this.uiOkay = this.transform.Find("Panel").Find("Okay").GetComponent<UIButton>();
    }

    private void initEventHandler()
    {
        EventDelegate.Add(this.uiOkay.onClick, new EventDelegate.Callback(this.OnClickOkay));
        this.uiCheckBoxEventListener.onClick += delegate (GameObject obj)
        {
            this.toggleCheckBox();
        };
        // The close button in the title bar counts as a "no" answer.
        this.transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            this.OnClickCancel();
        };
    }

    private void adjustHeight()
    {
        // Height depends only on the message length, at 14 units per 45 characters, rounded up.
        // Example: a 100-character message gives ceil(100/45) = 3, so the height is 140 + 42 =
        // 182.
        base.GetComponent<UIWidget>().height = 140 + (int)Mathf.Ceil(this.uiMessage.text.Length / 45f) * 14;
    }

    private void OnClickOkay()
    {
        if (this.onSubmit != null)
        {
            this.onSubmit(true, this.isChecked);
        }
        Destroy(gameObject);
    }

    private void OnClickCancel()
    {
        if (this.onSubmit != null)
        {
            this.onSubmit(false, this.isChecked);
        }
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Undoes the tag added in Start, so the filter does not outlive the window.
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
    }

    private void Awake()
    {
        this.getChildComponents();
        this.initEventHandler();
    }

    // Start is called before the first frame update
    private void Start()
    {
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        PanelForOverlay.ShowShadow();
    }
}
