/*
 * Login popup for Sketchfab. Start finds the widgets by child name and wires the login button,
 * Enter on the password field and the keep-logged-in checkbox. It also shows the overlay shadow
 * and adds the PopUpDialog event-filter tag. OnLogin checks that both fields are filled and calls
 * SketchfabManager.Login with the stored keep-logged-in preference. On success it invokes
 * onSuccessLogIn and destroys itself; on failure it shows a message chosen by the HTTP status.
 * Cancel invokes onCancel and destroys the dialog, and OnDestroy undoes the tag and shadow.
 */
using System.Net;
using UnityEngine;
using Zenject;

public class SketchfabLoginDialog : MonoBehaviour
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Optional callbacks set by whoever opens the dialog; each is null-checked before use.
    /// </summary>
    public VoidDelegate onCancel;
    public VoidDelegate onSuccessLogIn;

    private UIInput usernameTextInput;
    private UIInput passworldTextInput;
    private UIButton logInButton;
    private SBButton keepMeLoggedInCheckBox;
    private UILabel errorMsgText;
    private UISprite errorSprite;

    private Preferences _preferences;
    private SketchfabManager _sketchfabManager;

    [Inject]
    public void Init(Preferences preferences, SketchfabManager sketchfabManager)
    {
        _sketchfabManager = sketchfabManager;
        _preferences = preferences;
    }

    private void OnLogin()
    {
        // Hides any earlier error before checking the fields, so only the latest outcome shows.
        errorMsgText.enabled = false;
        errorSprite.enabled = false;
        if (usernameTextInput.value.Length == 0 || passworldTextInput.value.Length == 0)
        {
            errorMsgText.text = "      Please enter your username and password.";
            errorMsgText.enabled = true;
            errorSprite.enabled = true;
            return;
        }
        HttpStatusCode loginResponseCode;
        bool isKeepLoggedIn = _preferences.SketchfabPref.IsKeepLoggedIn;

        // Login returns success directly and reports the HTTP status through loginResponseCode,
        // which then picks the failure message.
        if (_sketchfabManager.Login(usernameTextInput.value, passworldTextInput.value, isKeepLoggedIn,
                out loginResponseCode))
        {
            // The callback runs before Destroy, while the dialog still exists.
            if (onSuccessLogIn != null)
            {
                onSuccessLogIn();
            }
            Destroy(gameObject);
            return;
        }
        else if (loginResponseCode == HttpStatusCode.Unauthorized)
        {
            errorMsgText.text = "      Failed to log in. Please check your username and password.";
        }

        else
        {
            // Other failures show the numeric status, for example "(status code: 500)".
            errorMsgText.text = "      Login failed. Please try again. (status code: " + (int)loginResponseCode + ")";
        }
        errorMsgText.enabled = true;
        errorSprite.enabled = true;
    }
    private void OnCancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
        Destroy(gameObject);
    }
    private void OnClickRememberUsernameCheckBox()
    {
        if (keepMeLoggedInCheckBox.state == SBButtonColor.State.Normal)
        {
            keepMeLoggedInCheckBox.SetState(SBButtonColor.State.Pressed);
            _preferences.SketchfabPref.IsKeepLoggedIn = true;
        }
        else
        {
            keepMeLoggedInCheckBox.SetState(SBButtonColor.State.Normal);
            _preferences.SketchfabPref.IsKeepLoggedIn = false;
        }
    }
    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    private void getComponents()
    {
        usernameTextInput = transform.Find("UsernameInputField").GetComponent<UIInput>();
        passworldTextInput = transform.Find("PasswordInputField").GetComponent<UIInput>();
        logInButton = transform.Find("Login").GetComponent<UIButton>();
        keepMeLoggedInCheckBox = transform.Find("KeepMeLoggedInCheckBox").GetComponent<SBButton>();
        errorMsgText = transform.Find("ErrorMsg").GetComponent<UILabel>();
        errorSprite = errorMsgText.transform.GetComponentInChildren<UISprite>();
    }
    private void initEventHandler()
    {
        EventDelegate.Add(logInButton.onClick, OnLogin);
        // Submitting the password field runs the same login as the button.
        EventDelegate.Add(passworldTextInput.onSubmit, OnLogin);
        EventDelegate.Add(keepMeLoggedInCheckBox.onClick, OnClickRememberUsernameCheckBox);
        transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            OnCancel();
        };
    }
    private void init()
    {
        // Only the pressed state is set here; otherwise the checkbox keeps its state from the
        // prefab.
        if (_preferences.SketchfabPref.IsKeepLoggedIn == true)
        {
            keepMeLoggedInCheckBox.SetState(SBButtonColor.State.Pressed);
        }
        usernameTextInput.isSelected = true;
        errorMsgText.enabled = false;
        errorSprite.enabled = false;
    }

    void Start()
    {
        getComponents();

        initEventHandler();

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        init();
        PanelForOverlay.ShowShadow();
    }
}

public class SketchfabLoginDialog_Factory : PlaceholderFactory<SketchfabLoginDialog> { }
