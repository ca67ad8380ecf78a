/*
 * Drives a property panel that edits every selected buffer exchange at once: the activation
 * toggle, X/Y/Z displacement, arrow visibility, start and end head styles, thickness and color.
 * When the page view's selection changes, the handler moves UpdateContents from the old items'
 * data-changed events to the new items', so any data edit refreshes the widgets. Each control
 * builds a key/value model and passes it, with the whole selection list, to one of the wrapper's
 * change methods. Thickness and color preview live with a false flag, then restore the saved old
 * values and send the final value once with true.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ins_PageDesign_Properties_BufferExchange : Base_PageDesign_Property
{
#pragma warning disable 0649

    public SBButton m_Button;

    public UILabel m_Label_Button;

    public Color m_Color_Hover_Normal;
    public Color m_Color_Hover_Pressed;

    public GameObject m_GameObject_Shadow;

    public UIInput m_Input_Displacement_X;

    public UIInput m_Input_Displacement_Y;

    public UIInput m_Input_Displacement_Z;

    public SBButton m_Button_ArrowVisible_On;
    public SBButton m_Button_ArrowVisible_Off;

    public SBTabControl m_TabControl_ArrowVisible;

    public SBPopupListRoot m_PopUpRoot_StartHead;
    public UISprite m_Sprite_StartHead;

    public SBPopupListRoot m_PopUpRoot_EndHead;
    public UISprite m_Sprite_EndHead;

    public SBPopupListRoot m_PopUpRoot_Thickness;
    public UIInput m_Input_Thickness;

    public SBButton m_Button_Color;
    public UISprite m_Sprite_Color;
	
	/// <summary>
	/// Items the panel edits; only the selection handler replaces it, and that handler also moves
	/// the data-changed subscriptions.
	/// </summary>
	private List<BufferExchangeItemData> CurrentBufferExchangeDataList;
	
	/// <summary>
	/// Each selected item's thickness, captured when the thickness input gains focus and put back
	/// on deselect before the final change is sent.
	/// </summary>
	private Dictionary<BufferExchangeItemData, int> prevIntDic = new Dictionary<BufferExchangeItemData, int>();
	
	private int prevIntValue;
#pragma warning restore 0649
    #region Mono

    /// <summary>
    /// Loads the current selection and subscribes to its items before base.Start runs.
    /// </summary>
    public override void Start()
    {
        HandleOnSelectingBufferExchangeChangeCurrentBufferExchange();
        base.Start();
    }

    #endregion
    #region Init &CleanUp
    protected override void InitEventHandlers()
    {
        // Toggles activation for the whole selection and does nothing when there is no step or no
        // buffer exchange selected.
        EventDelegate.Add(m_Button.onClick, () =>
        {
            if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingStepItemMeta == null)
            {
                return;
            }
            if (CurrentBufferExchangeDataList == null || CurrentBufferExchangeDataList.Count == 0)
            {
                return;
            }

            Dictionary<string, object> newDataModel = new Dictionary<string, object>();
            // IsChecked is true when any selected item is active. With a mixed selection a click
            // therefore writes false to all items, and with none active it writes true to all.
            newDataModel.Add("IsActivated", !m_Button.IsChecked);

            _belleMexWrapper.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, newDataModel, true, useUndo: true);

            UpdateContents();

            m_Button.UpdateColor(false);
        });

        Ins_PageDesign_PageView.OnSelectingBufferExchangeChanged += HandleOnSelectingBufferExchangeChangeCurrentBufferExchange;

        // Displacement
        {
            // All three inputs share one handler, which resends every axis that parses, not only
            // the one that was edited.
            EventDelegate.Add(m_Input_Displacement_X.onSubmit, new EventDelegate.Callback(HandleTextInputChanged));
            EventDelegate.Add(m_Input_Displacement_Y.onSubmit, new EventDelegate.Callback(HandleTextInputChanged));
            EventDelegate.Add(m_Input_Displacement_Z.onSubmit, new EventDelegate.Callback(HandleTextInputChanged));
        }

        // Arrow
        {
            // The On button writes IsShowArrow = true and the Off button writes false. Keep this
            // pairing in line with the tab order chosen in UpdateContents.
            EventDelegate.Add(m_Button_ArrowVisible_On.onClick, () =>
                {

                    Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                    newDataModel.Add("IsShowArrow", true);

                    _belleMexWrapper.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, newDataModel, true, useUndo: true);

                    UpdateContents();
                });

            EventDelegate.Add(m_Button_ArrowVisible_Off.onClick, () =>
                {

                    Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                    newDataModel.Add("IsShowArrow", false);

                    _belleMexWrapper.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, newDataModel, true, useUndo: true);

                    UpdateContents();
                });

            m_PopUpRoot_StartHead.onSelectMenuItem += delegate (SBMenuItem item)
            {
                // mValue must name an ArrowStyleT member, or Enum.Parse throws.
                Ins_StyleHelper.ArrowStyleT style = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);

                Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                newDataModel.Add("StartStyle", style);

                _belleMexWrapper.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, newDataModel, true);
            };

            m_PopUpRoot_EndHead.onSelectMenuItem += delegate (SBMenuItem item)
            {
                Ins_StyleHelper.ArrowStyleT style = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);

                Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                newDataModel.Add("EndStyle", style);

                _belleMexWrapper.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, newDataModel, true);
            };

            m_PopUpRoot_Thickness.onSelectMenuItem += delegate (SBMenuItem item)
            {
                Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                // The menu item's original text is the number itself, so "4" becomes 4.
                newDataModel.Add("Thickness", int.Parse(item.OriginalText));

                _belleMexWrapper.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, newDataModel, true);
            };

            EventDelegate.Add(m_Input_Thickness.onChange, delegate ()
              {
                  int thickness;

                  // Typing that is not an integer or is below 2 sends nothing, so a partial entry
                  // such as "1" on the way to "12" is skipped.
                  if (!int.TryParse(m_Input_Thickness.value, out thickness) || thickness < 2)
                  {
                      return;
                  }

                  Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                  newDataModel.Add("Thickness", thickness);

                  // A preview step sent with false; the deselect handler sends the committed value
                  // with true.
                  _belleMexWrapper.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, newDataModel, false);
          });

            // Selecting

            EventDelegate.Add(m_Input_Thickness.onSelected, delegate ()
            {
                // Rebuilt on every focus, so it holds the thickness from before this editing
                // session.
                prevIntDic.Clear();
                
                foreach (BufferExchangeItemData itemData in CurrentBufferExchangeDataList)
                {
                    prevIntDic.Add(itemData, itemData.ArrowItemData.Thickness);
                }
            });

            EventDelegate.Add(m_Input_Thickness.onDeselected, delegate ()
            {
                // Text that does not parse leaves 0, and the clamp turns it into 2, so both "abc"
                // and "1" commit 2.
                int thickness = 0;
                try
                {
                    thickness = int.Parse(m_Input_Thickness.value);
                }
                catch
                {

                }

                thickness = Mathf.Max(thickness, 2);

                foreach (BufferExchangeItemData itemData in CurrentBufferExchangeDataList)
                {
                    // Puts back the thickness from before the previews, so the committed call goes
                    // from the old value to the final one.
                    itemData.ArrowItemData.Thickness = prevIntDic[itemData];
                }

                Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                newDataModel.Add("Thickness", thickness);

                _belleMexWrapper.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, newDataModel, true);

                // Shows the clamped value, so a typed "1" reads "2" after leaving the field.
                m_Input_Thickness.Set(thickness.ToString(), false);
            });
        }

        // Arrow color
        {
            EventDelegate.Add(m_Button_Color.onClick, delegate ()
              {
                  // Colors from before the picker opens, used to undo the live previews when the
                  // picker closes.
                  Dictionary<BufferExchangeItemData, Color> prevColorDic = new Dictionary<BufferExchangeItemData, Color>();

                  foreach (BufferExchangeItemData itemData in CurrentBufferExchangeDataList)
                  {
                      prevColorDic.Add(itemData, itemData.ArrowItemData.Color);
                  }

                  // The picker starts on the item's color for a single selection and on black for
                  // several.
                  Ins_ColorPickerDialog colorPicker = Ins_ColorPickerDialog.Instantiate(m_Button_Color.GetComponent<UIWidget>(), CurrentBufferExchangeDataList.Count == 1 ? CurrentBufferExchangeDataList[0].ArrowItemData.Color : Color.black, false);

                  bool isColorChanged = false;

                  // Each pick is applied at once as a preview with false and marks that something
                  // changed.
                  colorPicker.onColorChange = (Color newColor) =>
                  {
                      isColorChanged = true;
                      Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                      newDataModel.Add("Color", newColor);

                      _belleMexWrapper.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, newDataModel, false);
                  };

                  colorPicker.onClose = delegate
                  {
                      // Closing without any pick sends nothing.
                      if (!isColorChanged)
                      {
                          return;
                      }

                      // Read before the restore loop, so this is the last previewed color, not an
                      // old one.
                      Color prevColor = CurrentBufferExchangeDataList[0].ArrowItemData.Color;

                      foreach (BufferExchangeItemData itemData in CurrentBufferExchangeDataList)
                      {
                          itemData.ArrowItemData.Color = prevColorDic[itemData];
                      }

                      Dictionary<string, object> newDataModel = new Dictionary<string, object>();
                      newDataModel.Add("Color", prevColor);

                      // Sends the final color with true, after every item has been set back to its
                      // starting color.
                      _belleMexWrapper.Ins_PageDesign_ChangeBufferExchangeArrows(CurrentBufferExchangeDataList, newDataModel, true);
                  };
              });
        }


    }

    /// <summary>
    /// Unsubscribes from the page view and from every watched item, so a destroyed panel gets no
    /// more refresh calls.
    /// </summary>
    protected override void CleanUp()
    {
        Ins_PageDesign_PageView.OnSelectingBufferExchangeChanged -= HandleOnSelectingBufferExchangeChangeCurrentBufferExchange;
		
		if (CurrentBufferExchangeDataList != null){
	        for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
	        {
	            CurrentBufferExchangeDataList[i].OnDataChanged -= UpdateContents;
	        	CurrentBufferExchangeDataList[i].ArrowItemData.onDataChanged -= UpdateContents;
	        }
		}
    }
    #endregion
    #region Properties

    /// <summary>
    /// Parses each displacement input on its own. An axis whose text fails to parse, such as "--"
    /// for a mixed selection, is left out of the model, and nothing is sent when no axis parses.
    /// </summary>
    private void HandleTextInputChanged()
    {
        float val_x = 0f;
        float val_y = 0f;
        float val_z = 0f;


        bool isValX = false;
        bool isValY = false;
        bool isValZ = false;

        try
        {
            val_x = float.Parse(m_Input_Displacement_X.value);

            isValX = true;
        }
        catch
        {

        }
        try
        {
            val_y = float.Parse(m_Input_Displacement_Y.value);

            isValY = true;
        }
        catch
        {

        }
        try
        {
            val_z = float.Parse(m_Input_Displacement_Z.value);

            isValZ = true;
        }
        catch
        {

        }
        Dictionary<string, object> newDataModel = new Dictionary<string, object>();

        if (isValX)
        {
            newDataModel.Add("DisplacementX", val_x);
        }

        if (isValY)
        {
            // The Y field shows the stored value negated, so a typed 1.5 is stored as -1.5,
            // matching the negation in UpdateContents.
            newDataModel.Add("DisplacementY", -val_y);
        }

        if (isValZ)
        {
            newDataModel.Add("DisplacementZ", val_z);
        }

        if (isValX | isValY | isValZ)
        {
            _belleMexWrapper.Ins_PageDesign_ChangeBufferExchanges(CurrentBufferExchangeDataList, newDataModel, true, useUndo: true);
        }
    }


    /// <summary>
    /// Selection-changed handler. It unsubscribes UpdateContents from the old items before
    /// replacing the list, so items are not left with stale or doubled subscriptions.
    /// </summary>
    private void HandleOnSelectingBufferExchangeChangeCurrentBufferExchange()
    {
        if (CurrentBufferExchangeDataList != null)
        {
            for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
            {
                CurrentBufferExchangeDataList[i].OnDataChanged -= UpdateContents;
                CurrentBufferExchangeDataList[i].ArrowItemData.onDataChanged -= UpdateContents;
            }
        }

        CurrentBufferExchangeDataList = Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList;

        // Refreshes before subscribing to the new items, and also runs when the new list is null
        // or empty.
        UpdateContents();

        if (CurrentBufferExchangeDataList != null)
        {
            for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
            {
                CurrentBufferExchangeDataList[i].OnDataChanged += UpdateContents;
                CurrentBufferExchangeDataList[i].ArrowItemData.onDataChanged += UpdateContents;
            }
        }
    }
    #endregion
    /// <summary>
    /// Fills every widget from the selection. Activation and arrow visibility count as on if any
    /// item has them; displacement shows "--" unless every item matches the first; heads, thickness
    /// and color come from the first item.
    /// </summary>
    private void UpdateContents()
    {
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingBufferExchangeItemDataList.Count == 0)
        {
            return;
        }

        if (CurrentBufferExchangeDataList == null || CurrentBufferExchangeDataList.Count == 0)
        {
            return;
        }

        bool isExchanged_enough = false;
        bool isDisplacementSame = true;
        bool isArrowVisible = false;
        float displacement_x = 0f;
        float displacement_y = 0f;
        float displacement_z = 0f;
        Ins_StyleHelper.ArrowStyleT startStyle = Ins_StyleHelper.ArrowStyleT.None;
        Ins_StyleHelper.ArrowStyleT endStyle = Ins_StyleHelper.ArrowStyleT.None;
        int thickness = 4;
        Color color = Color.black;

        for (int i = 0; i < CurrentBufferExchangeDataList.Count; i++)
        {
            if (CurrentBufferExchangeDataList[i].IsActivated)
            {
                // Only ever set to true, so after the loop it means at least one item is active.
                isExchanged_enough = CurrentBufferExchangeDataList[i].IsActivated;
            }

            if (i == 0)
            {
                displacement_x = CurrentBufferExchangeDataList[i].DisplacementX;
                displacement_y = CurrentBufferExchangeDataList[i].DisplacementY;
                displacement_z = CurrentBufferExchangeDataList[i].DisplacementZ;
                startStyle = CurrentBufferExchangeDataList[i].ArrowItemData.StartStyle;
                endStyle = CurrentBufferExchangeDataList[i].ArrowItemData.EndStyle;
                thickness = CurrentBufferExchangeDataList[i].ArrowItemData.Thickness;
                color = CurrentBufferExchangeDataList[i].ArrowItemData.Color;
            }
            else
            {
                // Each item is compared with the first item's values, not with the previous
                // item's.
                if (displacement_x != CurrentBufferExchangeDataList[i].DisplacementX || displacement_y != CurrentBufferExchangeDataList[i].DisplacementY || displacement_z != CurrentBufferExchangeDataList[i].DisplacementZ)
                {
                    isDisplacementSame = false;
                }
            }

            if (CurrentBufferExchangeDataList[i].IsShowArrow)
            {
                isArrowVisible = true;
            }
        }

        // Button
        if (!isExchanged_enough)
        {
            m_Button.IsChecked = false;
            m_Label_Button.text = "Activate Buffer Exchange";
            m_Button.hover = m_Color_Hover_Normal;
            m_GameObject_Shadow.SetActive(true);
        }
        else
        {
            m_Button.IsChecked = true;
            m_Label_Button.text = "Cancel Buffer Exchange";
            m_Button.hover = m_Color_Hover_Pressed;
            m_GameObject_Shadow.SetActive(false);
        }

        // Displacement
        if (isDisplacementSame)
        {
            // Rounds to one decimal: 1.26 gives RoundToInt(12.6) = 13, shown as 1.3. Y is shown
            // negated, so a stored 2.04 shows as -2.
            m_Input_Displacement_X.value = (Mathf.RoundToInt(displacement_x * 10) / 10f).ToString();
            m_Input_Displacement_Y.value = (-Mathf.RoundToInt(displacement_y * 10) / 10f).ToString();
            m_Input_Displacement_Z.value = (Mathf.RoundToInt(displacement_z * 10) / 10f).ToString();
        }
        else
        {
            m_Input_Displacement_X.value = "--";
            m_Input_Displacement_Y.value = "--";
            m_Input_Displacement_Z.value = "--";
        }

        // Arrow
        if (isArrowVisible)
        {
            m_TabControl_ArrowVisible.SetActiveTab(0, true);
        }
        else
        {
            m_TabControl_ArrowVisible.SetActiveTab(1, true);
        }

        m_Sprite_StartHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(startStyle);
        m_Sprite_EndHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(endStyle);

        // The field is not overwritten while it has focus, so live previews that trigger a refresh
        // don't replace what the user is typing.
        if (!m_Input_Thickness.isSelected)
        {
            m_Input_Thickness.Set(thickness.ToString(), false);
        }

        m_Sprite_Color.color = color;
    }
}
