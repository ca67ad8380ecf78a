// Stand-in for the NGUI asset's UIInput, written from the program's calls: a text field that shows its value in a
// label. Selecting it (UICamera.selectedObject) starts editing; typed text (Input.inputString) is validated and
// inserted; Return submits. onChange, onSubmit, onSelected and onDeselected run with UIInput.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum Validation
    {
        None,
        Integer,
        Float,
        Alphanumeric,
        Username,
        Name,
        Filename,
    }

    public enum OnReturnKey
    {
        Default,
        Submit,
        NewLine,
    }

    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public static UIInput current;
    public static UIInput selection;

    public UILabel label;
    public Validation validation = Validation.None;
    public OnReturnKey onReturnKey = OnReturnKey.Default;
    public int characterLimit;
    public bool selectAllTextOnFocus = true;
    public Color activeTextColor = Color.white;
    public Color caretColor = new Color(1f, 1f, 1f, 0.8f);
    public OnValidate onValidate;

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSelected = new List<EventDelegate>();
    public List<EventDelegate> onDeselected = new List<EventDelegate>();

    [SerializeField] protected string mValue;
    [System.NonSerialized] protected string mDefaultText = "";
    [System.NonSerialized] protected Color mDefaultColor = Color.white;
    [System.NonSerialized] protected bool mStarted;
    [System.NonSerialized] protected int mSelectionStart;
    [System.NonSerialized] protected int mSelectionEnd;

    public string value
    {
        get => mValue ?? "";
        set => Set(value, true);
    }

    /// <summary>Older name of value.</summary>
    public string text
    {
        get => value;
        set => this.value = value;
    }

    public string defaultText
    {
        get => mDefaultText;
        set
        {
            mDefaultText = value ?? "";
            UpdateLabel();
        }
    }

    public Color defaultColor
    {
        get => mDefaultColor;
        set
        {
            mDefaultColor = value;
            UpdateLabel();
        }
    }

    public bool isSelected
    {
        get => selection == this;
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (selection == this) UICamera.selectedObject = null;
        }
    }

    public int cursorPosition
    {
        get => isSelected ? mSelectionEnd : value.Length;
        set
        {
            mSelectionStart = mSelectionEnd = Mathf.Clamp(value, 0, this.value.Length);
        }
    }

    public int selectionStart
    {
        get => isSelected ? mSelectionStart : value.Length;
        set => mSelectionStart = Mathf.Clamp(value, 0, this.value.Length);
    }

    public int selectionEnd
    {
        get => isSelected ? mSelectionEnd : value.Length;
        set => mSelectionEnd = Mathf.Clamp(value, 0, this.value.Length);
    }

    /// <summary>Takes the label's text as the default text and shows the value.</summary>
    public void Start()
    {
        if (mStarted) return;
        mStarted = true;
        if (label == null) label = GetComponentInChildren<UILabel>();
        if (label != null)
        {
            if (string.IsNullOrEmpty(mDefaultText)) mDefaultText = label.text;
            mDefaultColor = label.color;
        }
        UpdateLabel();
    }

    /// <summary>Sets the value; onChange runs when it changed and doNotify is set. A selected field then has the new
    /// text selected when selectOnFocus (and selectAllTextOnFocus) are set, else the caret at its end.</summary>
    public void Set(string text, bool doNotify = true, bool selectOnFocus = true)
    {
        if (text == null) text = "";
        if (characterLimit > 0 && text.Length > characterLimit) text = text.Substring(0, characterLimit);
        if (mValue == text) return;
        mValue = text;
        mSelectionStart = selectOnFocus && selectAllTextOnFocus && isSelected ? 0 : text.Length;
        mSelectionEnd = text.Length;
        UpdateLabel();
        if (doNotify) ExecuteOnChange();
    }

    protected void ExecuteOnChange()
    {
        if (!EventDelegate.IsValid(onChange)) return;
        var previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(onChange);
        }
        finally
        {
            current = previous;
        }
    }

    /// <summary>Shows the value in the label, or the default text when the value is empty and the field not selected.</summary>
    public void UpdateLabel()
    {
        if (label == null) return;
        var empty = string.IsNullOrEmpty(mValue);
        if (empty && !isSelected)
        {
            label.text = mDefaultText;
            label.color = mDefaultColor;
        }
        else
        {
            label.text = mValue ?? "";
            label.color = isSelected ? activeTextColor : mDefaultColor;
        }
    }

    protected virtual void OnSelect(bool isSelected)
    {
        if (isSelected)
        {
            if (!mStarted) Start();
            selection = this;
            mSelectionStart = selectAllTextOnFocus ? 0 : value.Length;
            mSelectionEnd = value.Length;
            UpdateLabel();
            Execute(onSelected);
        }
        else if (selection == this)
        {
            selection = null;
            UpdateLabel();
            Execute(onDeselected);
        }
    }

    private void Execute(List<EventDelegate> list)
    {
        var previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(list);
        }
        finally
        {
            current = previous;
        }
    }

    /// <summary>Runs onSubmit with UIInput.current set.</summary>
    public void Submit() => Execute(onSubmit);

    /// <summary>Takes the focus away from the field.</summary>
    public void RemoveFocus() => isSelected = false;

    /// <summary>Types the text of this frame into the selected field; Return submits, backspace deletes.</summary>
    protected virtual void Update()
    {
        if (selection != this) return;
        // Only backspace, Return and printable characters from Input.inputString are handled,
        // while NGUI's field also answers keys such as the arrows, Delete, Home and End, and copy,
        // cut and paste.
        var typed = Input.inputString;
        if (string.IsNullOrEmpty(typed)) return;
        foreach (var ch in typed)
        {
            if (ch == '\b')
            {
                DeleteBack();
            }
            else if (ch == '\n' || ch == '\r')
            {
                // Default always submits in this stub, whatever the label, while in NGUI Default
                // gives a new line instead under conditions such as a multi-line label with Ctrl
                // not held.
                if (onReturnKey == OnReturnKey.NewLine) Insert("\n");
                else
                {
                    Submit();
                    if (selection != this) return;
                }
            }
            else if (ch >= ' ')
            {
                Insert(ch.ToString());
            }
        }
    }

    private void DeleteBack()
    {
        var v = value;
        var start = Mathf.Min(mSelectionStart, mSelectionEnd);
        var end = Mathf.Max(mSelectionStart, mSelectionEnd);
        if (start == end && start > 0) start--;
        if (start == end) return;
        Set(v.Substring(0, start) + v.Substring(end), true, false);
        mSelectionStart = mSelectionEnd = start;
    }

    /// <summary>Inserts text at the cursor (replacing the selection), each character checked by the validation.</summary>
    public void Insert(string text)
    {
        var v = value;
        var start = Mathf.Clamp(Mathf.Min(mSelectionStart, mSelectionEnd), 0, v.Length);
        var end = Mathf.Clamp(Mathf.Max(mSelectionStart, mSelectionEnd), 0, v.Length);
        var sb = new System.Text.StringBuilder(v.Substring(0, start));
        foreach (var c in text)
        {
            if (characterLimit > 0 && sb.Length + v.Length - end >= characterLimit) break;
            var ch = onValidate != null ? onValidate(sb.ToString() + v.Substring(end), sb.Length, c) : Validate(sb.ToString() + v.Substring(end), sb.Length, c);
            if (ch != 0) sb.Append(ch);
        }
        var caret = sb.Length;
        sb.Append(v.Substring(end));
        Set(sb.ToString(), true, false);
        mSelectionStart = mSelectionEnd = caret;
    }

    /// <summary>The character to insert at pos, or 0 when the validation refuses it.</summary>
    protected char Validate(string text, int pos, char ch)
    {
        switch (validation)
        {
            case Validation.Integer:
                if (ch >= '0' && ch <= '9') return ch;
                if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                return (char)0;
            case Validation.Float:
                if (ch >= '0' && ch <= '9') return ch;
                if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                if (ch == '.' && !text.Contains(".")) return ch;
                return (char)0;
            case Validation.Alphanumeric:
                return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
            case Validation.Username:
                if (ch >= 'A' && ch <= 'Z') return (char)(ch - 'A' + 'a');
                return (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') ? ch : (char)0;
            case Validation.Name:
                // char.IsLetter lets letters outside A to Z through, and an apostrophe passes
                // anywhere, while NGUI's Name validation keeps to the Latin letters a to z and A
                // to Z and limits where an apostrophe may go.
                if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpperInvariant(ch) : char.ToLowerInvariant(ch);
                return ch == ' ' && pos > 0 && text[pos - 1] != ' ' ? ch : ch == '\'' ? ch : (char)0;
            case Validation.Filename:
                return ch == ':' || ch == '*' || ch == '?' || ch == '"' || ch == '<' || ch == '>' || ch == '|' || ch == '/' || ch == '\\' ? (char)0 : ch;
            default:
                return ch;
        }
    }
}
