/*
 * Shows a modal prompt for naming a new palette and choosing its type from a tab control.
 * Instantiate loads the prefab, fills in whatever labels were given, places the window under the
 * overlay panel if one exists, and keeps dragging inside the root UI panel. Start wires the
 * buttons, shows the overlay shadow and adds the "PopUpDialog" event filter tag; OnDestroy undoes
 * both. OnClickOkay checks the typed name with the optional textChecker, then either reports the
 * name and type through onSubmit and destroys the window, or leaves it open with an error message.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class CreateNewPaletteWindow : MonoBehaviour {
  /// <summary>
  /// The cast in OnClickOkay turns the active tab index straight into this enum, so tab 0 gives
  /// Brick and tab 1 gives Submodel.
  /// </summary>
  public enum PaletteTypeT : int {
    Brick = 0,
    Submodel = 1,
  }
  public UIInput inputText;
  public delegate void StringPaletteTypeTDelegate(string text, PaletteTypeT type);
  /// <summary>
  /// Returns true when the text is accepted; OnClickOkay shows the failure message when it returns
  /// false.
  /// </summary>
  public delegate bool StringBoolDelegate(string text);
  public StringPaletteTypeTDelegate onSubmit;
  public StringBoolDelegate textChecker;
  /// <summary>
  /// The {0} placeholder receives the typed text in String.Format; if this is null or empty,
  /// OnClickOkay builds the same wording by concatenation.
  /// </summary>
  public string textCheckerFailureMessageFormat = "{0} is already used.";

  [SerializeField] UIButton _learnMoreButton;
  [SerializeField] string _learnMoreHelpArticleURL;

  public SBTabControl type_tabControl;
  private Studio.UI.Handler.ILinkHandler _linkHandler;

  /// <summary>
  /// Null hides the error label and any other value shows it, so setting null clears a previous
  /// error.
  /// </summary>
  public string ErrorMsg {
    set {
      UILabel errMsgLabel = transform.Find ("Panel").Find ("ErrorMsg").GetComponent<UILabel> ();
      if (value != null) errMsgLabel.enabled = true;
      else errMsgLabel.enabled = false;
      errMsgLabel.text = value;
    }
  }

  /// <summary>
  /// Sets both the fallback text and the current value. Instantiate calls this before Start runs,
  /// so it writes through the serialized inputText reference and not the one Start looks up later.
  /// </summary>
  public string DefaultText {
    set {
      this.inputText.defaultText = value;
      this.inputText.value = value;
    }
  }

  public string Title {
    set { 
      transform.Find ("Panel").Find ("Title").Find ("Label").GetComponent<UILabel> ().text = value;
    }
  }
  public string Message {
    set {
      transform.Find ("Panel").Find ("Label").GetComponent<UILabel> ().text = value;
    }
  }

  /// <summary>
  /// Only non-empty arguments are applied, so an empty label, title or default text leaves the
  /// prefab's own text in place.
  /// </summary>
  public static CreateNewPaletteWindow Instantiate (string label = "", string title = "", string defaultText = "") {
    GameObject panel;
    panel = UnityEngine.Object.Instantiate (Resources.Load ("UI Elements/CreateNewPaletteWindow")) as GameObject;
    CreateNewPaletteWindow script = panel.GetComponent<CreateNewPaletteWindow> ();
    if (!String.IsNullOrEmpty(label)) {
      script.Message = label;
    }
    if (!String.IsNullOrEmpty(title)) {
      script.Title = title;
    }
    if (!String.IsNullOrEmpty(defaultText)) {
      script.DefaultText = defaultText;
    }

    // Without a "PanelForOverlay" object the window stays at the scene root, but it is still reset
    // to unit scale and the local origin.
    GameObject panelForOverlay = GameObject.Find ("PanelForOverlay");
    if (panelForOverlay != null)
      panel.transform.SetParent (panelForOverlay.transform);

    panel.transform.localScale = Vector3.one;
    panel.transform.localPosition = Vector3.zero;

    UIDragObject dragObject = panel.GetComponent<UIDragObject> ();
    dragObject.restrictWithinPanel = true;
    dragObject.contentRect = panel.GetComponent<UIWidget> ();
    // Dragging is limited to the first UIRoot's panel, so at least one UIRoot must exist when this
    // runs.
    dragObject.panelRegion = UIRoot.list [0].GetComponent<UIPanel> ();

    return script;
  }

  void OnClickOkay () {
    if (textChecker != null) {
      // The name is accepted if the checker passes or if it matches the default text, ignoring
      // case and surrounding whitespace. For example, with default "Palette", the input " palette
      // " is accepted even when the checker rejects it.
      if (textChecker (this.inputText.value) || this.inputText.value.Trim ().ToLower ().Equals (this.inputText.defaultText.Trim ().ToLower ())) {
        if (onSubmit != null) {
          onSubmit (this.inputText.value, (PaletteTypeT)this.type_tabControl.ActivedTabIndex);
        }
        Destroy (this.gameObject);
      } else {
        if (String.IsNullOrEmpty (this.textCheckerFailureMessageFormat))
          this.ErrorMsg = this.inputText.value + " is already used.";
        else
          this.ErrorMsg = String.Format (this.textCheckerFailureMessageFormat, this.inputText.value);
      }
    } else {

      if (onSubmit != null) {
        onSubmit (this.inputText.value, (PaletteTypeT)this.type_tabControl.ActivedTabIndex);
      }
      Destroy (this.gameObject);
    }
  }

  private void OnDestroy () {
    UICamera.filterEventNotifyByTag.Remove ("PopUpDialog");
    PanelForOverlay.HideShadow ();
  }

  private void Start () {
    // The link handler is resolved from the project-wide Zenject container, so the Learn More
    // button needs that binding to exist.
    _linkHandler = Zenject.ProjectContext.Instance.Container.Resolve<Studio.UI.Handler.ILinkHandler>();

    UICamera.filterEventNotifyByTag.Add ("PopUpDialog");

    // Replaces any inspector-assigned inputText with the field found in the hierarchy. OnClickOkay
    // then reads this instance.
    inputText = transform.Find ("Panel").Find ("textInputField").GetComponent<UIInput> ();
    inputText.selectAllTextOnFocus = true;
    inputText.isSelected = true;

    EventDelegate.Add (transform.Find ("Panel").Find ("Okay").GetComponent<UIButton> ().onClick, OnClickOkay);
    // Pressing Enter in the field goes through the same validation as the Okay button.
    EventDelegate.Add (inputText.onSubmit, OnClickOkay);
    // The close button destroys the window without calling onSubmit, so callers receive nothing on
    // cancel.
    transform.Find ("Panel").Find ("Title").Find ("Close").GetComponent<UIEventListener> ().onClick += gameObj => { Destroy (this.gameObject);
    };

    EventDelegate.Add (_learnMoreButton.onClick, () => { _linkHandler.OpenLink (_learnMoreHelpArticleURL); });

    PanelForOverlay.ShowShadow ();
  }
}
