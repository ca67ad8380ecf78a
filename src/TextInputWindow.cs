/*
 * Builds a modal single-line text prompt from a prefab, checks what the user typed and hands
 * accepted text to a caller-supplied callback before closing. The static Instantiate loads the
 * prefab, fills in optional texts, parents it under an overlay panel and keeps dragging inside the
 * root panel. Start then routes the Okay button and the input's submit to OnClickOkay, and makes
 * the title Close button destroy the window. OnClickOkay checks for forbidden characters first and
 * then runs the optional textChecker; a failure is shown through ErrorMsg and the window stays
 * open. Start and OnDestroy pair the popup tag registration and the overlay shadow.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


public class TextInputWindow : MonoBehaviour
{
    public delegate bool StringBoolDelegate(string text);
    /// <summary>
    /// Acceptance test for the typed text: true lets OnClickOkay submit and close, and false shows
    /// the failure message. When null, any text free of InvalidCharacters is submitted, including
    /// empty text.
    /// </summary>
    public StringBoolDelegate textChecker;
    /// <summary>
    /// Characters rejected before textChecker runs; null skips this check entirely.
    /// </summary>
    public ICollection<char> InvalidCharacters { get; set; }

    /// <summary>
    /// Format for the textChecker failure message, with {0} replaced by the input; a null or empty
    /// value falls back to a fixed sentence built from the input.
    /// </summary>
    public string textCheckerFailureMessageFormat = "{0} is already used.";
    [SerializeField]
    private string _invalidCharacterMessageFormat = "Input contains invalid characters: {0}";

    public delegate void StringDelegate(string text);
    public StringDelegate onSubmit;

    public UIInput inputText;


    /// <summary>
    /// Empty arguments leave the prefab's own texts in place. overlayIndex 0 parents the window
    /// under PanelForOverlay and any other value under PanelForOverlayDepth1; if that object is not
    /// found, the window stays unparented but is still reset to unit scale at the local origin.
    /// </summary>
    public static TextInputWindow Instantiate(string label = "", string title = "", string defaultText = "", int overlayIndex = 0)
    {
        GameObject uiPrefab = Instantiate(Resources.Load("UI Elements/TextInputWindow")) as GameObject;
        TextInputWindow window = uiPrefab.GetComponent<TextInputWindow>();

        if (!string.IsNullOrEmpty(label))
        {
            window.Message = label;
        }
        if (!string.IsNullOrEmpty(title))
        {
            window.Title = title;
        }
        if (!string.IsNullOrEmpty(defaultText))
        {
            window.DefaultText = defaultText;
        }

        GameObject gameObjectForOverlay = null;
        if (overlayIndex == 0)
        {
            gameObjectForOverlay = GameObject.Find("PanelForOverlay");

        }
        else
        {
            gameObjectForOverlay = GameObject.Find("PanelForOverlayDepth1");


        }
        if (gameObjectForOverlay != null)
        {
            uiPrefab.transform.parent = gameObjectForOverlay.transform;
        }
        uiPrefab.transform.localScale = Vector3.one;
        uiPrefab.transform.localPosition = Vector3.zero;

        UIDragObject drag = uiPrefab.GetComponent<UIDragObject>();
        drag.restrictWithinPanel = true;
        drag.contentRect = uiPrefab.GetComponent<UIWidget>();
        // Requires at least one UIRoot; dragging is kept within the first root's panel.
        drag.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        return window;
    }

    /// <summary>
    /// A null value hides the error label; any other value, including an empty string, shows it.
    /// </summary>
    public string ErrorMsg
    {
        set
        {
            UILabel label = transform.Find("Panel").Find("ErrorMsg").GetComponent<UILabel>();
            if (value != null)
            {
                label.enabled = true;
            }
            else
            {
                label.enabled = false;
            }
            label.text = value;
        }
    }
    public string DefaultText
    {
        set
        {
            // Sets both the field's default and its current value, so the prompt opens prefilled;
            // OnClickOkay also compares the input against this default.
            inputText.defaultText = value;
            inputText.value = value;
        }
    }

    public string Title
    {
        set
        {
            transform.Find("Panel").Find("Title").Find("Label").GetComponent<UILabel>().text = value;
        }
    }
    public string Message
    {
        set
        {
            transform.Find("Panel").Find("Label").GetComponent<UILabel>().text = value;
        }
    }




    void OnClickOkay()
    {
        if (InvalidCharacters != null)
        {
            // Collects each forbidden character present in the input, in the collection's order;
            // for example {'/', '*'} with input "a/b" yields "Input contains invalid characters:
            // /".
            var invalidCharacters = InvalidCharacters.Where(c => inputText.value.Contains(c)).ToList();
            if (invalidCharacters.Count > 0)
            {
                ErrorMsg = string.Format(_invalidCharacterMessageFormat, string.Join(" ", invalidCharacters));
                return;
            }
        }
        if (textChecker != null)
        {
            // Text equal to the default after trimming and lowercasing is accepted even if
            // textChecker rejects it, so " Part " passes when the default is "part".
            if (textChecker(inputText.value) ||
                inputText.value.Trim().ToLower().Equals(inputText.defaultText.Trim().ToLower()))
            {
                if (onSubmit != null)
                {
                    onSubmit(inputText.value);
                }
                // Destroying the window runs OnDestroy, which removes the popup tag and hides the
                // shadow.
                Destroy(gameObject);
            }
            else
            {
                if (string.IsNullOrEmpty(textCheckerFailureMessageFormat))
                {
                    ErrorMsg = inputText.value + " is already used.";
                }
                else
                {
                    ErrorMsg = string.Format(textCheckerFailureMessageFormat, inputText.value);
                }
            }
        }
        else
        {
            if (onSubmit != null)
            {
                onSubmit(inputText.value);
            }
            Destroy(gameObject);
        }

    }

    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }
    
    void Start()
    {

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        // Looks up the input field again in the hierarchy, replacing any value already held in
        // inputText.
        inputText = transform.Find("Panel").Find("textInputField").GetComponent<UIInput>();
        inputText.selectAllTextOnFocus = true;
        inputText.isSelected = true;
        EventDelegate.Add(transform.Find("Panel").Find("Okay").GetComponent<UIButton>().onClick, OnClickOkay);
        // Submitting from the field goes through the same validation as clicking Okay.
        EventDelegate.Add(inputText.onSubmit, OnClickOkay);
        // Closing from the title bar destroys the window without calling onSubmit.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate(GameObject obj)
        {
            Destroy(gameObject);
        };
        PanelForOverlay.ShowShadow();

    }
}
