/*
 * Popup that collects a model name, description, tags and a draft flag for a Sketchfab upload.
 * Start finds the child widgets by hierarchy path, wires their events, fills defaults from the
 * active model and preferences, adds the PopUpDialog event-filter tag and shows the overlay
 * shadow; OnDestroy removes both. Upload checks the trimmed name, passes the values to
 * MenuHandler.ExportModelToSketchfab and destroys the dialog. The description field scrolls to
 * keep its caret visible while typing, moving with the arrow keys or dragging out.
 */
using Script.Services;
using UnityEngine;
using Zenject;

public class SketchfabExporterDialog : MonoBehaviour
{
    private ILoadedFileService _loadFileService;
    private Preferences _preferences;
    private SketchfabManager _sketchfabManager;
    // LogIn Info
    private UILabel m_loggedInMessage;
    private UIButton m_logOut;

    //ModelNameAndDesc
    private UIInput m_modelName;
    private UIInput m_desc;
    private UILabel m_descLabel;
    private UIFlow m_descFlow;
    private UIScrollView m_descScrollView;
    private UIPanel m_descPanel;

    //SketchfabTags
    private UIInput m_tags;

    //Draft
    private SBButton m_draftCheckBox;
    //button
    private UIButton m_upload;

    private UILabel m_errorMsg;

    /// <summary>
    /// Set while a drag that began in the selected description field leaves it, and cleared on drag
    /// end; Update uses it to keep scrolling toward the caret.
    /// </summary>
    private bool m_descDraggingOut;
    /// <summary>
    /// Seconds left before the next drag-driven caret scroll; Update counts it down.
    /// </summary>
    private float m_descDraggingNext;

    [Inject]
    public void Init(ILoadedFileService loadedFileService, Preferences preferences, SketchfabManager sketchfabManager)
    {
        _loadFileService = loadedFileService;
        _preferences = preferences;
        _sketchfabManager = sketchfabManager;
    }
    /// <summary>
    /// Order matters: widgets must be found before the handlers and defaults use them. Each close
    /// path destroys the GameObject, so OnDestroy always undoes the tag and shadow added here.
    /// </summary>
    void Start()
    {
        getComponents();

        initEventHandler();

        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        init();
        PanelForOverlay.ShowShadow();
    }
    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }

    /// <summary>
    /// Finds children by exact name path; if a child is renamed or moved, Find returns null and the
    /// next GetComponent call throws.
    /// </summary>
    private void getComponents()
    {
        Transform loginInfo = transform.Find("LoggedInAs");
        m_loggedInMessage = loginInfo.Find("Label").GetComponent<UILabel>();
        m_logOut = loginInfo.Find("LogOut").GetComponent<UIButton>();

        m_modelName = transform.Find("ModelNameInputField").GetComponent<UIInput>();

        Transform descInput = transform.Find("DescInput").Find("Input");
        m_desc = descInput.GetComponent<UIInput>();
        m_descLabel = descInput.Find("ScrollView").Find("FlowLayout").Find("Label").GetComponent<UILabel>();
        m_descFlow = descInput.Find("ScrollView").Find("FlowLayout").GetComponent<UIFlow>();
        m_descScrollView = descInput.Find("ScrollView").GetComponent<UIScrollView>();
        m_descPanel = descInput.Find("ScrollView").GetComponent<UIPanel>();

        m_tags = transform.Find("TagsInputField").GetComponent<UIInput>();

        m_draftCheckBox = transform.Find("DraftCheckBox").GetComponent<SBButton>();

        m_upload = transform.Find("Upload").GetComponent<UIButton>();

        m_errorMsg = transform.Find("ErrorMsg").GetComponent<UILabel>();

    }
    private void initEventHandler()
    {
        EventDelegate.Add(m_logOut.onClick, OnClickLogOut);
        EventDelegate.Add(m_upload.onClick, OnClickUpload);
        EventDelegate.Add(m_draftCheckBox.onClick, OnClickDraftCheckBox);
        UIEventListener uIEventListener = m_desc.GetComponent<UIEventListener>();
        // Arrow keys move the caret without changing the text, so onChange does not fire; this
        // handler keeps the caret in view instead.
        uIEventListener.onKey += (go, key) =>
        {
            if (key == KeyCode.DownArrow || key == KeyCode.UpArrow)
            {
                OnDescCursorMove(m_desc.selectionEnd);
            }
        };
        uIEventListener.onDragOut += (go) =>
        {
            if (m_desc.isSelected)
            {
                m_descDraggingOut = true;
            }
        };
        uIEventListener.onDragEnd += (go) =>
        {
            m_descDraggingOut = false;
        };
        uIEventListener.onScroll += (go, delta) =>
        {
            m_descScrollView.Scroll(delta);
        };
        // After each edit the label is laid out again and the scrollbars refreshed before the
        // caret scroll, so the scroll measures the new text.
        EventDelegate.Add(m_desc.onChange, delegate
        {
            m_descFlow.Reposition();
            m_descScrollView.UpdateScrollbars();
            OnDescCursorMove(m_desc.selectionEnd);
        });
        transform.Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            Object.Destroy(base.gameObject);
        };
    }
    private void init()
    {
        LDrawModel loadedModel = _loadFileService.LoadedFile.ActiveModel;
        // Falls back to "Untitled" when the loaded file has no active model; LoadedFile itself
        // must not be null.
        m_modelName.value = loadedModel == null ? "Untitled" : loadedModel.ModelName;
        m_modelName.isSelected = true;
        m_modelName.characterLimit = 48;
        m_desc.characterLimit = 1024;
        m_loggedInMessage.text = _preferences.SketchfabPref.UserId;
        m_loggedInMessage.UpdateNGUIText();
        // Very large widths stop wrapping, so the measured size is the user id on one line.
        NGUIText.rectWidth = 1000000;
        NGUIText.regionWidth = 1000000;
        NGUIText.Update();
        float textWidth = NGUIText.CalculatePrintedSize(m_loggedInMessage.text).x;
        // Widens the label leftward from its right anchor by the text width; for example, a right
        // anchor of -10 and a width of 120 give a left anchor of -130.
        m_loggedInMessage.leftAnchor.absolute = m_loggedInMessage.rightAnchor.absolute - (int)textWidth;
        m_loggedInMessage.UpdateAnchors();
        m_descDraggingOut = false;
        m_descDraggingNext = 0f;

        if (_preferences.SketchfabPref.IsDraft == true)
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Pressed);
        }
        else
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Normal);
        }

        m_errorMsg.enabled = false;
    }
    /// <summary>
    /// Each click toggles the checkbox and writes the preference at once, not at upload time.
    /// </summary>
    void OnClickDraftCheckBox()
    {
        if (m_draftCheckBox.state == SBButtonColor.State.Normal)
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Pressed);
            _preferences.SketchfabPref.IsDraft = true;
        }
        else
        {
            m_draftCheckBox.SetState(SBButtonColor.State.Normal);
            _preferences.SketchfabPref.IsDraft = false;
        }
    }

    private void OnClickLogOut()
    {
        // After logging out, the menu's Sketchfab export action runs again, and then this dialog
        // closes.
        _sketchfabManager.Logout();
        MenuHandler.Current.handleMenuSelection("Export to Sketchfab");
        Object.Destroy(base.gameObject);
    }
    void OnClickUpload()
    {
        // A name of only whitespace counts as empty. Only the name is trimmed; description and
        // tags pass as typed.
        string modelName = m_modelName.value.Trim();
        if (modelName.Length == 0)
        {
            m_modelName.isSelected = true;
            m_errorMsg.text = "Please enter a model name.";
            m_errorMsg.enabled = true;
            return;
        }
        m_errorMsg.enabled = false;
        string description = m_desc.value;
        string tags = m_tags.value;
        bool isDraft = m_draftCheckBox.state == SBButtonColor.State.Pressed;

        MenuHandler.Current.ExportModelToSketchfab(modelName, description, tags, isDraft);

        UnityEngine.Object.Destroy(gameObject);
    }
    private void OnDescCursorMove(int targetIndex)
    {
        float viewHeight = m_descPanel.GetViewSize().y;
        string textBeforeCaret = m_desc.value.Substring(0, targetIndex);
        int caretLine = 1;
        string countedText = textBeforeCaret;
        foreach (char c in countedText)
        {
            if (c == '\n')
            {
                caretLine++;
            }
        }
        float y = m_descPanel.clipOffset.y;
        float lineHeight = m_descLabel.fontSize + m_descLabel.effectiveSpacingY;
        float caretBottom = caretLine * lineHeight;
        // When the caret is at the end of text shorter than the view, the scroll simply resets.
        if (targetIndex == m_descLabel.text.Length && m_descLabel.height < viewHeight)
        {
            m_descScrollView.ResetPosition();
            return;
        }
        int lineCount = 1;
        countedText = m_descLabel.text;
        foreach (char c2 in countedText)
        {
            if (c2 == '\n')
            {
                lineCount++;
            }
        }
        float contentHeight = lineCount * lineHeight;
        // If the content ends above the view bottom, it scrolls back so the content fills the
        // view.
        if (y + contentHeight < viewHeight)
        {
            m_descScrollView.MoveRelative(new Vector3(0f, y + contentHeight - viewHeight, 0f));
            return;
        }
        // A caret below the view moves by the overflow; for example, view 100, offset 0 and caret
        // bottom 120 move by 20.
        if (y + caretBottom > viewHeight)
        {
            m_descScrollView.MoveRelative(new Vector3(0f, y + caretBottom - viewHeight, 0f));
            return;
        }
        // A caret above the view top moves so its line becomes the first visible one.
        if (y + caretBottom < lineHeight)
        {
            m_descScrollView.MoveRelative(new Vector3(0f, y + caretBottom - lineHeight, 0f));
        }
    }
    void Update()
    {
        if (m_descDraggingNext > 0f)
        {
            // Mathf.Min keeps the countdown from dropping below zero.
            m_descDraggingNext -= Mathf.Min(m_descDraggingNext, Time.deltaTime);
            return;
        }
        if (m_descDraggingOut)
        {
            OnDescCursorMove(m_desc.selectionEnd);
            // While dragging out, the caret scroll repeats at most every 0.3 seconds.
            m_descDraggingNext = 0.3f;
        }
    }
}

/// <summary>
/// Zenject factory, so callers can create the dialog with its dependencies injected.
/// </summary>
public class SketchfabExporterDialog_Factory : PlaceholderFactory<SketchfabExporterDialog> { }
