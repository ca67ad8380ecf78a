/*
 * Drives the step-number style panel for the step the page view has selected. It binds to that
 * step's cached item data, fills the typeface, weight, size, color, padding and unit controls from
 * it, and sends edits to _belleMexWrapper. InitComponents redraws the controls; it runs on
 * selection changes, on the data's onStepNumDataChanged, and on the global style events for step
 * numbers and padding units. Size, padding and color edits are written into the data while
 * editing. On deselect or close, the values saved when editing began are restored and the new
 * value is submitted through the wrapper. Padding is held in millimeters and shown in the chosen
 * unit.
 */
using UnityEngine;
using System;

/** Init, CleanUp */
public partial class Ins_PageDesign_properties_StepNumber : Base_PageDesign_Property
{
    /// <summary>
    /// Cached step item data of the selected step; InitComponents is subscribed to its
    /// onStepNumDataChanged while it is set, and every handler below reads and edits it.
    /// </summary>
    private Ins_StepItemData _currentStepItemData;

    /// <summary>
    /// Size 인풋 선택 시 이전 폰트 크기를 저장하는 용도
    /// </summary>
    private int prevStepNumberFontSize;

    /// <summary>
    /// 패딩 인풋 선택 시 이전 Padding 값을 저장하는 용도
    /// </summary>
    private Vector4 prevPadding;

    /// <summary>
    /// 편집 시작 시 글로벌 스타일 사용 여부를 저장하는 용도
    /// </summary>
    private bool prevUseGlobal;

    public override void Start()
    {
        // Binds to the current selection once here; later changes come through
        // OnSelectingComponentChanged.
        HandleOnSelectingComponentChanged();
        base.Start();
    }

    /// <summary>
    /// Most edits go through _belleMexWrapper with the item data's current values for every field
    /// except the one edited. The last argument is always true; the second is true only for Revert.
    /// </summary>
    protected override void InitEventHandlers()
    {
        // Removed again in CleanUp, as are the two style events below.
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;
        EventDelegate.Add(m_Button_Revert.onClick, () =>
        {
            // Revert and UpdateGlobal are enabled only while the item overrides the global style;
            // see InitComponents.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, true, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        });
        EventDelegate.Add(m_Button_UpdateGlobal.onClick, () =>
        {
            // Pushes the item's current step-number values into CurrentStyleData through a
            // separate wrapper call that also takes the item.
            _belleMexWrapper.Ins_PageDesign_Style_StepNumber(CurrentStyleData, _currentStepItemData, true, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        });
        // Global style changes for step numbers or padding units can change what this item shows,
        // so the controls are redrawn.
        EventDelegate.Add(Ins_StyleData.onChangedStepNumber, InitComponents);
        EventDelegate.Add(Ins_StyleData.onChangedPaddingUnit, InitComponents);

        m_PopUpRoot_Typeface.onSelectMenuItem += (SBMenuItem item) =>
        {
            // Each menu choice replaces one argument and passes the rest from the item data.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, item.OriginalText, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        };
        m_PopUpRoot_Weight.onSelectMenuItem += (SBMenuItem item) =>
        {
            // The menu text must name a FontStyle member; Enum.Parse throws otherwise.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, (FontStyle)Enum.Parse(typeof(FontStyle), item.OriginalText), _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        };
        m_PopUpRoot_Size.onSelectMenuItem += (SBMenuItem item) =>
        {
            // The menu text must be an integer; int.Parse throws otherwise.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, int.Parse(item.OriginalText), _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        };

        EventDelegate.Add(m_Input_Size.onChange, () =>
        {
            // Only changes made while the field has focus are applied; changes arriving while it
            // is unfocused are ignored.
            if (!m_Input_Size.isSelected)
            {
                return;
            }
            int fontSize;
            // Text that does not parse, such as an empty field, leaves the stored size unchanged.
            // Valid text goes straight into the data with no wrapper call.
            if (int.TryParse(m_Input_Size.value, out fontSize))
            {
                _currentStepItemData.StepNumberFontSize = fontSize;
            }
        });
        EventDelegate.Add(m_Input_Size.onSelected, () =>
        {
            // Saves the flag and the size from before editing, for the deselect handler to
            // restore.
            prevUseGlobal = _currentStepItemData.IsStepNumberUseGlobalStyle;
            prevStepNumberFontSize = _currentStepItemData.StepNumberFontSize;
        });
        EventDelegate.Add(m_Input_Size.onDeselected, () =>
        {
            // Takes the typed size, puts the saved size and flag back on the data, then submits
            // the typed size. The wrapper therefore starts from the state before editing. Example:
            // size 12 at focus, 18 typed; the data returns to 12 and 18 is passed as the size
            // argument.
            int newFontSize = _currentStepItemData.StepNumberFontSize;
            _currentStepItemData.StepNumberFontSize = prevStepNumberFontSize;
            _currentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, newFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        });

        EventDelegate.Add(m_Button_Color.onClick, () =>
        {
            // prevColor is held in this closure for this dialog, while the flag goes into the
            // shared prevUseGlobal field.
            Color prevColor = _currentStepItemData.StepNumberFontColor;
            prevUseGlobal = _currentStepItemData.IsStepNumberUseGlobalStyle;
            Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), prevColor, true);
            // Picked colors go straight into the data while the dialog is open.
            colorPicker.onColorChange = (Color newColor) =>
            {
                _currentStepItemData.StepNumberFontColor = newColor;
            };
            // On close, the data gets the original color and flag back and the last picked color
            // is submitted; closing without a change submits the original color.
            colorPicker.onClose = () =>
            {
                Color newColor = _currentStepItemData.StepNumberFontColor;
                _currentStepItemData.StepNumberFontColor = prevColor;
                _currentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;
                _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, newColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
            };
        });

        EventDelegate.Add(m_Input_PaddingLeft.onChange, () =>
        {
            // Text that fails to parse, including an empty field, is caught and leaves value at 0,
            // so that padding side becomes 0.
            float value = 0f;
            try
            {
                value = float.Parse(m_Input_PaddingLeft.value);
            }
            catch
            {
            }
            // Converts the entry from the display unit into millimeters, the unit the data stores.
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // x holds left padding, and only that component changes. Left and bottom also submit
            // through the wrapper on every change, while right and top only write the data until
            // deselect.
            _currentStepItemData.StepNumberPaddingInMili = new Vector4(value, _currentStepItemData.StepNumberPaddingInMili.y, _currentStepItemData.StepNumberPaddingInMili.z, _currentStepItemData.StepNumberPaddingInMili.w);
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        });
        EventDelegate.Add(m_Input_PaddingLeft.onSelected, () =>
        {
            // Saves all four padding values and the flag from before editing.
            prevPadding = _currentStepItemData.StepNumberPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsStepNumberUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_PaddingLeft.onDeselected, () =>
        {
            // Same restore-then-submit order as size: newPadding carries the edited Vector4 while
            // the data returns to prevPadding.
            Vector4 newPadding = _currentStepItemData.StepNumberPaddingInMili;
            _currentStepItemData.StepNumberPaddingInMili = prevPadding;
            _currentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, newPadding, _currentStepItemData.PaddingUnit, true);
        });

        EventDelegate.Add(m_Input_PaddingRight.onChange, () =>
        {
            float value = 0f;
            try
            {
                value = float.Parse(m_Input_PaddingRight.value);
            }
            catch
            {
            }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // y holds right padding; there is no wrapper call here, so the change is submitted on
            // deselect.
            _currentStepItemData.StepNumberPaddingInMili = new Vector4(_currentStepItemData.StepNumberPaddingInMili.x, value, _currentStepItemData.StepNumberPaddingInMili.z, _currentStepItemData.StepNumberPaddingInMili.w);
        });
        EventDelegate.Add(m_Input_PaddingRight.onSelected, () =>
        {
            // Each padding input saves the whole Vector4, so the restore on deselect also undoes
            // any other side written since focus.
            prevPadding = _currentStepItemData.StepNumberPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsStepNumberUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_PaddingRight.onDeselected, () =>
        {
            Vector4 newPadding = _currentStepItemData.StepNumberPaddingInMili;
            _currentStepItemData.StepNumberPaddingInMili = prevPadding;
            _currentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, newPadding, _currentStepItemData.PaddingUnit, true);
        });

        EventDelegate.Add(m_Input_PaddingBottom.onChange, () =>
        {
            float value = 0f;
            try
            {
                value = float.Parse(m_Input_PaddingBottom.value);
            }
            catch
            {
            }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // z holds bottom padding.
            _currentStepItemData.StepNumberPaddingInMili = new Vector4(_currentStepItemData.StepNumberPaddingInMili.x, _currentStepItemData.StepNumberPaddingInMili.y, value, _currentStepItemData.StepNumberPaddingInMili.w);
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, _currentStepItemData.PaddingUnit, true);
        });
        EventDelegate.Add(m_Input_PaddingBottom.onSelected, () =>
        {
            prevPadding = _currentStepItemData.StepNumberPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsStepNumberUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_PaddingBottom.onDeselected, () =>
        {
            Vector4 newPadding = _currentStepItemData.StepNumberPaddingInMili;
            _currentStepItemData.StepNumberPaddingInMili = prevPadding;
            _currentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, newPadding, _currentStepItemData.PaddingUnit, true);
        });

        EventDelegate.Add(m_Input_PaddingTop.onChange, () =>
        {
            float value = 0f;
            try
            {
                value = float.Parse(m_Input_PaddingTop.value);
            }
            catch
            {
            }
            value = Ins_StyleHelper.LengthUnit.ConvertUnits(value, _currentStepItemData.PaddingUnit, Ins_StyleHelper.LengthUnitT.Millimeters, -1);
            // w holds top padding; like right, it is submitted only on deselect.
            _currentStepItemData.StepNumberPaddingInMili = new Vector4(_currentStepItemData.StepNumberPaddingInMili.x, _currentStepItemData.StepNumberPaddingInMili.y, _currentStepItemData.StepNumberPaddingInMili.z, value);
        });
        EventDelegate.Add(m_Input_PaddingTop.onSelected, () =>
        {
            prevPadding = _currentStepItemData.StepNumberPaddingInMili;
            prevUseGlobal = _currentStepItemData.IsStepNumberUseGlobalStyle;
        });
        EventDelegate.Add(m_Input_PaddingTop.onDeselected, () =>
        {
            Vector4 newPadding = _currentStepItemData.StepNumberPaddingInMili;
            _currentStepItemData.StepNumberPaddingInMili = prevPadding;
            _currentStepItemData.IsStepNumberUseGlobalStyle = prevUseGlobal;
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, newPadding, _currentStepItemData.PaddingUnit, true);
        });

        m_PopUpRoot_Unit.onSelectMenuItem += (SBMenuItem item) =>
        {
            // Only PaddingUnit changes: the millimeter padding is passed as it is, so the
            // displayed numbers are recomputed in the new unit. The menu text must name a
            // LengthUnitT member.
            _belleMexWrapper.Ins_PageDesign_StepItem_ChangeStepNumber(_currentStepItemData, false, _currentStepItemData.StepNumberFontFamily, _currentStepItemData.StepNumberFontStyle, _currentStepItemData.StepNumberFontSize, _currentStepItemData.StepNumberFontColor, _currentStepItemData.StepNumberPaddingInMili, (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), item.OriginalText), true);
        };
    }

    protected override void InitComponents()
    {
        if (_currentStepItemData == null)
        {
            return;
        }
        // Revert and UpdateGlobal apply only to an item that overrides the global style, so they
        // are enabled just then.
        if (!_currentStepItemData.IsStepNumberUseGlobalStyle)
        {
            m_Button_Revert.isEnabled = true;
            m_Button_UpdateGlobal.isEnabled = true;
        }
        else
        {
            m_Button_Revert.isEnabled = false;
            m_Button_UpdateGlobal.isEnabled = false;
        }
        m_PopUpRoot_Typeface.valueLabel.text = _currentStepItemData.StepNumberFontFamily;
        m_PopUpRoot_Weight.valueLabel.text = _currentStepItemData.StepNumberFontStyle.ToString();
        // Focused inputs are skipped so that a redraw during editing does not overwrite the text
        // being typed.
        if (!m_Input_Size.isSelected)
        {
            m_Input_Size.Set(_currentStepItemData.StepNumberFontSize.ToString(), false);
        }
        m_Sprite_Color.color = _currentStepItemData.StepNumberFontColor;
        if (!m_Input_PaddingLeft.isSelected)
        {
            // Padding is converted from millimeters into PaddingUnit for display; the components
            // map x to left, y right, z bottom, w top.
            m_Input_PaddingLeft.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.StepNumberPaddingInMili.x, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString(), false);
        }
        if (!m_Input_PaddingRight.isSelected)
        {
            m_Input_PaddingRight.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.StepNumberPaddingInMili.y, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString(), false);
        }
        if (!m_Input_PaddingBottom.isSelected)
        {
            m_Input_PaddingBottom.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.StepNumberPaddingInMili.z, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString(), false);
        }
        if (!m_Input_PaddingTop.isSelected)
        {
            m_Input_PaddingTop.Set(Ins_StyleHelper.LengthUnit.ConvertUnits(_currentStepItemData.StepNumberPaddingInMili.w, Ins_StyleHelper.LengthUnitT.Millimeters, _currentStepItemData.PaddingUnit, 3).ToString(), false);
        }
        // Shows the current unit, which the padding fields above are expressed in.
        m_PopUpRoot_Unit.valueLabel.text = _currentStepItemData.PaddingUnit.ToString();
    }

    protected override void CleanUp()
    {
        // Removes the style, selection and data subscriptions so these sources no longer call back
        // into this panel.
        EventDelegate.Remove(Ins_StyleData.onChangedStepNumber, InitComponents);
        EventDelegate.Remove(Ins_StyleData.onChangedPaddingUnit, InitComponents);
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;
        if (_currentStepItemData != null)
        {
            _currentStepItemData.onStepNumDataChanged -= InitComponents;
        }
    }

    /// <summary>
    /// Reacts only when the selected component is a step number. Reselecting the same data object
    /// (by reference) returns early, so the subscription is not duplicated and the controls are not
    /// redrawn. Otherwise the onStepNumDataChanged subscription moves to the new data and the
    /// controls are refilled.
    /// </summary>
    private void HandleOnSelectingComponentChanged()
    {
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.StepNumber)
        {
            return;
        }
        if (ReferenceEquals(_currentStepItemData, Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData))
        {
            return;
        }
        if (_currentStepItemData != null)
        {
            _currentStepItemData.onStepNumDataChanged -= InitComponents;
        }
        _currentStepItemData = Ins_PageDesign_PageView.Current.SelectingStepItemMeta.CachedStepItemData;
        if (_currentStepItemData != null)
        {
            _currentStepItemData.onStepNumDataChanged += InitComponents;
        }
        InitComponents();
    }
}

public partial class Ins_PageDesign_properties_StepNumber
{
#region UI Componenets

    /// <summary>
    /// StepNumber 초기화 버튼
    /// </summary>
    public SBButton m_Button_Revert;

    /// <summary>
    /// StepNumber 글로벌 스타일 변경 버튼
    /// </summary>
    public SBButton m_Button_UpdateGlobal;

    /// <summary>
    /// Typeface 변경 드롭다운 메뉴
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Typeface;

    /// <summary>
    /// Weight 변경 드롭다운 메뉴
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Weight;

    /// <summary>
    /// Size 변경 드롭다운 메뉴
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Size;

    /// <summary>
    /// Size 인풋
    /// </summary>
    public UIInput m_Input_Size;

    /// <summary>
    /// Color 변경을 위한 버튼
    /// </summary>
    public SBButton m_Button_Color;

    /// <summary>
    /// 컬러 표시
    /// </summary>
    public UISprite m_Sprite_Color;

    /// <summary>
    /// 패딩 Left 인풋
    /// </summary>
    public UIInput m_Input_PaddingLeft;

    /// <summary>
    /// 패딩 Right 인풋
    /// </summary>
    public UIInput m_Input_PaddingRight;

    /// <summary>
    /// 패딩 Bottom 인풋
    /// </summary>
    public UIInput m_Input_PaddingBottom;

    /// <summary>
    /// 패딩 Top 인풋
    /// </summary>
    public UIInput m_Input_PaddingTop;

    /// <summary>
    /// 단위 변경 드롭다운 메뉴
    /// </summary>
    public SBPopupListRoot m_PopUpRoot_Unit;

#endregion
}
