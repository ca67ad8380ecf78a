/*
 * Binds the arrow property panel to whichever arrow item the page view has selected. It follows
 * selection through the static OnSelectingComponentChanged event and subscribes InitComponents to
 * that item's onDataChanged, so the widgets refresh whenever the item changes. Head style,
 * thickness and color each send every arrow property to ChangeArrowItem, with only one value
 * replaced. Thickness typing and color picking first change the item directly as a live preview.
 * Once the edit ends, the old value is put back and the new one is committed through the wrapper.
 */
using System;
using UnityEngine;

public class Ins_PageDesign_Properties_Arrow : Base_PageDesign_Property
{
    /// <summary>
    /// The arrow whose onDataChanged this panel is subscribed to; null until an arrow has been
    /// selected.
    /// </summary>
    private Ins_ArrowItemData _currentItemData;
    /// <summary>
    /// Thickness saved when the thickness box gains focus, restored before the final thickness is
    /// committed.
    /// </summary>
    private int prevIntValue;

    public SBPopupListRoot m_PopUpRoot_StartHead;
    public UISprite m_Sprite_StartHead;

    public SBPopupListRoot m_PopUpRoot_EndHead;
    public UISprite m_Sprite_EndHead;

    public SBPopupListRoot m_PopUpRoot_Thickness;
    public UIInput m_Input_Thickness;

    public SBButton m_Button_Color;
    public UISprite m_Sprite_Color;

    public override void Start()
    {
        // Picks up the current arrow selection before the base Start logic runs.
        this.HandleOnSelectingComponentChanged();
        base.Start();
    }

    protected override void InitEventHandlers()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged += new Action(this.HandleOnSelectingComponentChanged);
        this.m_PopUpRoot_StartHead.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The menu item's mValue must be the name of an ArrowStyleT member; Enum.Parse throws
            // for any other text.
            Ins_StyleHelper.ArrowStyleT arrowStyle = (Ins_StyleHelper.ArrowStyleT)Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);
            this._belleMexWrapper.Ins_PageDesign_ChangeArrowItem(this._currentItemData, this._currentItemData.ContentRect, this._currentItemData.Rotation, arrowStyle, this._currentItemData.EndStyle, this._currentItemData.Thickness, this._currentItemData.Color, this._currentItemData.PointList, true);
        };
        this.m_PopUpRoot_EndHead.onSelectMenuItem += delegate (SBMenuItem item)
        {
            Ins_StyleHelper.ArrowStyleT arrowStyle = (Ins_StyleHelper.ArrowStyleT)Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), item.mValue);
            this._belleMexWrapper.Ins_PageDesign_ChangeArrowItem(this._currentItemData, this._currentItemData.ContentRect, this._currentItemData.Rotation, this._currentItemData.StartStyle, arrowStyle, this._currentItemData.Thickness, this._currentItemData.Color, this._currentItemData.PointList, true);
        };
        this.m_PopUpRoot_Thickness.onSelectMenuItem += delegate (SBMenuItem item)
        {
            // The menu item's display text is parsed as the thickness number.
            this._belleMexWrapper.Ins_PageDesign_ChangeArrowItem(this._currentItemData, this._currentItemData.ContentRect, this._currentItemData.Rotation, this._currentItemData.StartStyle, this._currentItemData.EndStyle, int.Parse(item.OriginalText), this._currentItemData.Color, this._currentItemData.PointList, true);
        };

        EventDelegate.Add(this.m_Input_Thickness.onChange, delegate () 
        {
            int intVal;
            // Non-numeric text and values below 2 are ignored: "1" leaves the preview alone, while
            // "5" shows thickness 5 at once.
            if (!int.TryParse(this.m_Input_Thickness.value, out intVal) || intVal < 2)
            {
                return;
            }
            // Only a preview: the item is changed directly, and the wrapper is not called until
            // the box is deselected.
            this._currentItemData.Thickness = intVal;
        });
        EventDelegate.Add(this.m_Input_Thickness.onSelected, delegate ()
        {
            this.prevIntValue = this._currentItemData.Thickness;
        });
        EventDelegate.Add(this.m_Input_Thickness.onDeselected, delegate ()
        {
            // Example: saved 3, typed 6, so the preview is 6; here thickness is 6, the item goes
            // back to 3, and 6 is committed. Mathf.Max keeps the result at 2 or more.
            int thickness = Mathf.Max(this._currentItemData.Thickness, 2);
            this._currentItemData.Thickness = this.prevIntValue;
            this._belleMexWrapper.Ins_PageDesign_ChangeArrowItem(this._currentItemData, this._currentItemData.ContentRect, this._currentItemData.Rotation, this._currentItemData.StartStyle, this._currentItemData.EndStyle, thickness, this._currentItemData.Color, this._currentItemData.PointList, true);
            // Writes the committed value back without notifying, so onChange does not run again.
            this.m_Input_Thickness.Set(thickness.ToString(), false);
        });

        EventDelegate.Add(this.m_Button_Color.onClick, delegate ()
        {
            // Captured each time the picker opens, so closing restores the color from before this
            // dialog.
            Color prevColor = this._currentItemData.Color;
            Ins_ColorPickerDialog dialog = Ins_ColorPickerDialog.Instantiate(this.m_Button_Color.GetComponent<UIWidget>(), this._currentItemData.Color, false);
            dialog.onColorChange = delegate (Color newColor)
            {
                // Live preview only; nothing is committed until the dialog closes.
                this._currentItemData.Color = newColor;
            };
            dialog.onClose = delegate ()
            {
                // Takes the previewed color, puts the old color back, then commits the new one
                // through the wrapper.
                Color newColor = this._currentItemData.Color;
                this._currentItemData.Color = prevColor;
                this._belleMexWrapper.Ins_PageDesign_ChangeArrowItem(this._currentItemData, this._currentItemData.ContentRect, this._currentItemData.Rotation, this._currentItemData.StartStyle, this._currentItemData.EndStyle, this._currentItemData.Thickness, newColor, this._currentItemData.PointList, true);
            };
        });
    }

    protected override void InitComponents()
    {
        // Leaves the widgets as they are when no arrow has been selected yet.
        if (this._currentItemData == null)
        {
            return;
        }
        this.m_Sprite_StartHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(this._currentItemData.StartStyle);
        this.m_Sprite_EndHead.spriteName = Ins_StyleHelper.ArrowStyle.GetArrowStyleDropdownIconName(this._currentItemData.EndStyle);
        // Does not overwrite the box while the user is typing in it.
        if (!this.m_Input_Thickness.isSelected)
        {
            this.m_Input_Thickness.Set(this._currentItemData.Thickness.ToString(), false);
        }
        this.m_Sprite_Color.color = this._currentItemData.Color;
    }

    protected override void CleanUp()
    {
        // Undoes the static subscription and the item subscription made when the arrow was
        // selected.
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= new Action(this.HandleOnSelectingComponentChanged);
        if (this._currentItemData != null)
        {
            this._currentItemData.onDataChanged -= new Ins_ArrowItemData.VoidDelegate(this.InitComponents);
        }
    }

    private void HandleOnSelectingComponentChanged()
    {
        // Non-arrow selections are ignored, and the panel keeps its current arrow.
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.Arrow)
        {
            return;
        }
        // Reselecting the same arrow changes nothing, which avoids a second onDataChanged handler.
        if (Ins_PageDesign_PageView.Current.SelectingArrowItemMeta != null && this._currentItemData == Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData)
        {
            return;
        }
        if (this._currentItemData != null)
        {
            this._currentItemData.onDataChanged -= new Ins_ArrowItemData.VoidDelegate(this.InitComponents);
        }
        // If no arrow meta is selected, the old item is left unsubscribed but still stored.
        if (Ins_PageDesign_PageView.Current.SelectingArrowItemMeta == null)
        {
            return;
        }
        this._currentItemData = Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData;
        if (this._currentItemData != null)
        {
            // Subscribes so that any change to the arrow's data refreshes the widgets through
            // InitComponents.
            this._currentItemData.onDataChanged += new Ins_ArrowItemData.VoidDelegate(this.InitComponents);
        }
        this.InitComponents();
    }
}
