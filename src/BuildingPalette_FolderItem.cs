/*
 * Drives one row in the building palette folder list: it shows a palette's name, draws the row
 * pressed when that palette is active, and reveals rename, delete and export buttons on hover.
 * Start resolves the child components and wires the input field, the three buttons and the
 * active-palette change event, and OnDestroy unhooks the config event and the key handler.
 * Renaming runs through the label's UIInput: OnClickRename selects it, OnKey swallows keys until
 * Escape, and deselection validates the new name and commits it to PaletteDataBase.
 */
using System;
using Studio.Application.Services;
using UnityEngine;
using UnityEngine.UI;

public class BuildingPalette_FolderItem : MonoBehaviour
{
    private BrickPalette _brickPalette;

    private SBButtonColor buttonColor;
    public GameObject RenameGo;
    public GameObject DeleteGo;
    public GameObject ExportGo;
    private UILabel textLabel;
    private UIInput uiInput_Text;
    public event Action<BrickPalette> OnExportClicked;

    /// <summary>
    /// Child components are fetched on demand because the BrickPalette setter can assign the name
    /// before Start has run.
    /// </summary>
    public string Text
    {
        get
        {
            if (textLabel == null)
            {
                getChildComponents();
            }
            return this.textLabel.text;
        }
        set
        {
            if (textLabel == null)
            {
                getChildComponents();
            }
            this.textLabel.text = value;
        }
    }

    /// <summary>
    /// Setting a non-null palette refreshes the label and the pressed or normal colour; a null
    /// value only clears the field and leaves the label as it was.
    /// </summary>
    public BrickPalette BrickPalette
    {
        get
        {
            return _brickPalette;
        }
        set
        {
            _brickPalette = value;
            if (_brickPalette != null)
            {
                Text = _brickPalette.Name;
                textLabel.text = BrickPalette.Name;
                OnCurrentBucketChanged();
            }
        }
    }
    /// <summary>
    /// Double-clicking an inactive row stores its name as the default palette in the config, then
    /// redraws the hover buttons; the active row ignores the double-click.
    /// </summary>
    private void OnDoubleClick()
    {
        if (PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette)
        {
            return;
        }
        Preferences.Instance.BelleMexConfig.DefaultPalette = _brickPalette.Name;
        OnHover(true);
    }
    /// <summary>
    /// For the active palette, hovering shows Rename and, unless it is a submodel palette, Export,
    /// but keeps Delete hidden and leaves the colour alone; for any other palette it also sets the
    /// hover colour and shows Delete.
    /// </summary>
    private void OnHover(bool isOver)
    {
        if (PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette && _brickPalette!=null)
        {
            if (isOver)
            {
                if (_brickPalette.IsASubmodelPalette != true)
                {
                    ExportGo.SetActive(true);
                }
                RenameGo.SetActive(true);
                DeleteGo.SetActive(false);
            }
            else
            {
                // Leaving the row hides the buttons only when the current touch is not over the
                // row or one of its buttons, so moving the pointer from the row onto a button
                // keeps them visible.
                if(UICamera.currentTouch == null || (UICamera.currentTouch.current != this && UICamera.currentTouch.current != RenameGo && UICamera.currentTouch.current != DeleteGo&& UICamera.currentTouch.current != ExportGo))
                {
                    ExportGo.SetActive(false);
                    RenameGo.SetActive(false);
                    DeleteGo.SetActive(false);
                }
            }
        }
        else
        {
            if (isOver)
            {
                buttonColor.SetState( SBButtonColor.State.Hover);
                RenameGo.SetActive(true);
                DeleteGo.SetActive(true);
                if (_brickPalette.IsASubmodelPalette != true)
                {
                    ExportGo.SetActive(true);
                }
            }
            else
            {
                if (UICamera.currentTouch == null || (UICamera.currentTouch.current != this && UICamera.currentTouch.current != RenameGo && UICamera.currentTouch.current != DeleteGo&& UICamera.currentTouch.current != ExportGo))
                {
                    buttonColor.SetState(SBButtonColor.State.Normal);
                    RenameGo.SetActive(false);
                    DeleteGo.SetActive(false);
                    ExportGo.SetActive(false);
                }
            }
        }
    }
    public void OnClickRename()
    {
        uiInput_Text.value = _brickPalette.Name;
        uiInput_Text.isSelected = true;

        // The handler stays subscribed until the rename ends, Escape is pressed or the row is destroyed.
        KeyboardShortCutManager.onKey -= OnKey;
        KeyboardShortCutManager.onKey += OnKey;
    }
    private void OnKey(KeyCode keycode)
    {
        // Every key is marked handled while this subscription lasts, so global shortcuts don't
        // fire while the name is being typed.
        KeyboardShortCutManager.IsKeyHandled = true;
        // Escape restores the stored name, drops focus and ends the key subscription.
        if (keycode == KeyCode.Escape)
        {
            uiInput_Text.value = _brickPalette.Name;
            uiInput_Text.isSelected = false;

            KeyboardShortCutManager.onKey -= OnKey;
        }
    }
    private void OnClickDelete()
    {
        DeleteCancelMessageDialog dialog = DeleteCancelMessageDialog.Instantiate();

        dialog.Text = "Are you sure you want to delete this palette and its contents?";
        var uiWidget = dialog.GetComponent<UIWidget>();
        // The dialog is widened by 60 so the longer question fits; the palette is removed only
        // when the user confirms.
        uiWidget.width = uiWidget.width + 60;
        dialog.onSubmit = delegate(bool isYes, string strValue)
        {
            if (isYes)
            {
                PaletteDataBase.Instance.RemovePalette(_brickPalette);
            }
        };
    }
    private void OnClickExport()
    {
        OnExportClicked?.Invoke(_brickPalette);
    }
    private void OnSubmitRename()
    {
        uiInput_Text.isSelected = false;
    }
    private void OnOnDeselectRename()
    {
        KeyboardShortCutManager.onKey -= OnKey;
        // A changed name that already exists is rejected: an OK window explains this, and closing
        // it reopens the rename so the user can try again.
        if (!uiInput_Text.value.Equals(_brickPalette.Name) && !PaletteDataBase.Instance.IsNewPaletteName(uiInput_Text.value))
        {
            OkayWindow.Instantiate("This name already exists.\r\nPlease choose a different name.", "My Folders", true).OnSubmit = delegate(bool isCancel)
            {
                OnClickRename();
            };
            return;
        }
        // If no palette is registered under the current name, the new name is set directly and the
        // palette is added; otherwise RenamePalette does the rename.
        if (PaletteDataBase.Instance.GetPalette(_brickPalette.Name, false) == null)
        {
            _brickPalette.Name = uiInput_Text.value;
            PaletteDataBase.Instance.AddPalette(_brickPalette, true);
        }
        else
        {
            // Whether the palette was active is captured before renaming, and if it was, it is
            // assigned as the active palette again afterwards.
            bool isCurrent = PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette;
            PaletteDataBase.Instance.RenamePalette(_brickPalette, uiInput_Text.value);
            if (isCurrent)
            {
                PaletteDataBase.Instance.ActiveBuildingPalette = _brickPalette;
            }
        }

        uiInput_Text.isSelected = false;
    }
    private void OnCurrentBucketChanged()
    {
        if (buttonColor == null)
        {
            getChildComponents();
        }

        // The active palette's row is drawn pressed; every other row, and a row with no palette,
        // is drawn normal.
        if (PaletteDataBase.Instance.ActiveBuildingPalette == _brickPalette && _brickPalette!=null)
        {
            buttonColor.SetState( SBButtonColor.State.Pressed);
        }
        else
        {
            buttonColor.SetState( SBButtonColor.State.Normal);
        }
    }

    private void getChildComponents ()
    {
        buttonColor = GetComponent<SBButtonColor>();
        // Requires a child named "Label" carrying both a UILabel and a UIInput.
        textLabel = this.transform.Find("Label").GetComponent<UILabel>();
        uiInput_Text = textLabel.GetComponent<UIInput>();
    }
    /// <summary>
    /// A change of active palette runs the hover-out branch, which resets the buttons and the
    /// colour to match the new state.
    /// </summary>
    private void HandleCurrentPaletteChanged()
    {
        this.OnHover(false);
    }

    private void OnDestroy()
    {
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert -= HandleCurrentPaletteChanged;

        KeyboardShortCutManager.onKey -= OnKey;
    }

    private void Start()
    {
        getChildComponents();
        EventDelegate.Add(uiInput_Text.onDeselected, OnOnDeselectRename);
        EventDelegate.Add(uiInput_Text.onSubmit, OnSubmitRename);

        EventDelegate.Add(RenameGo.GetComponent<UIButton>().onClick, OnClickRename);
        EventDelegate.Add(DeleteGo.GetComponent<UIButton>().onClick, OnClickDelete);
        EventDelegate.Add(ExportGo.GetComponent<UIButton>().onClick, OnClickExport);
        // Hover events from the buttons are forwarded to the row, so moving between the row and
        // its buttons keeps a single visibility state.
        RenameGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver)
        {
            OnHover(isOver);
        };
        DeleteGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver)
        {
            OnHover(isOver);
        };
        ExportGo.GetComponent<UIEventListener>().onHover += delegate(GameObject obj, bool isOver)
        {
            OnHover(isOver);
        };
        Preferences.Instance.BelleMexConfig.onChangedActiveBuildingPaletteForInsert += HandleCurrentPaletteChanged;
    }
}
