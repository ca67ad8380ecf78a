/*
 * Properties panel for a selected image item that shows the item's size, rotation, flips and
 * opacity in inputs, buttons and a slider, and sends user edits through the wrapper's change-image
 * call. While the user types, text inputs write the parsed value straight onto the item data. Each
 * input saves the prior value when it gains focus. On losing focus it puts that value back and
 * passes the edited value to the wrapper, so the item still holds the old state when the call
 * runs. Buttons and the slider call the wrapper directly. On a selection change the panel moves
 * its onStyleChanged subscription to the new item, so InitComponents refreshes the controls
 * whenever that item's style changes.
 */
using System;
using UnityEngine;

public class Ins_PageDesign_Properties_Image : Base_PageDesign_Property
{
    /// <summary>
    /// Image item being edited; null until an image is selected, and its onStyleChanged is hooked
    /// to InitComponents while held.
    /// </summary>
    Ins_ImageItemData _currentItemData;

    public SBButton m_Button_Flip_H;
    public SBButton m_Button_Flip_V;
    public SBButton m_Button_ReplaceImage;
    public SBButton m_Button_ResetImage;
    public UIInput m_Input_Opacity;
    public UIInput m_Input_Rotation;
    public UIInput m_Input_Width;
    public UIInput m_Input_Height;
    public UISlider m_Slider_Opacity;

    /// <summary>
    /// Pre-edit value shared by the rotation and opacity inputs; each one overwrites it on select.
    /// </summary>
    private float prevFloatValue;
    /// <summary>
    /// Pre-edit content rect saved by the width or height input on select and restored on deselect.
    /// </summary>
    private Rect prevRectValue;

    public override void Start()
    {
        // Binds to any image already selected before the base start runs, so the controls show it
        // without waiting for the next selection event.
        HandleOnSelectingComponentChanged();
        base.Start();
    }

    protected override void InitEventHandlers()
    {
        Ins_PageDesign_PageView.OnSelectingComponentChanged += HandleOnSelectingComponentChanged;

        EventDelegate.Add(m_Input_Width.onChange, () =>
        {
            try
            {
                // int.Parse throws on empty or non-integer text such as "12.5"; the catch then
                // leaves the rect unchanged.
                int pixel = int.Parse(m_Input_Width.value);
                // The stored rect is in the converted unit, so the pixel text is converted before
                // it is written.
                float mili = Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(pixel);
                // Rect is a struct, so a new one is built with only the width replaced.
                _currentItemData.ContentRect = new Rect(_currentItemData.ContentRect.x, _currentItemData.ContentRect.y, mili, _currentItemData.ContentRect.height);
            }
            catch
            {
                // ignored
            }
        });
        EventDelegate.Add(m_Input_Width.onSelected, () =>
        {
            // Record before change
            prevRectValue = _currentItemData.ContentRect;
        });
        EventDelegate.Add(m_Input_Width.onDeselected, () =>
        {
            // Record after change
            var newRect = _currentItemData.ContentRect;
            // Reset to record before change
            _currentItemData.ContentRect = prevRectValue;
            // The item holds the restored pre-edit rect here, while newRect carries the edited
            // size to the wrapper.
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData, newRect,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData);
        });

        EventDelegate.Add(m_Input_Height.onChange, () =>
        {
            try
            {
                int pixel = int.Parse(m_Input_Height.value);
                float mili = Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(pixel);
                // Same as the width input, but only the height is replaced.
                _currentItemData.ContentRect = new Rect(_currentItemData.ContentRect.x, _currentItemData.ContentRect.y, _currentItemData.ContentRect.width, mili);
            }
            catch (Exception e)
            {
                // ignored
            }
        });
        EventDelegate.Add(m_Input_Height.onSelected, () =>
        {
            // Record before change
            prevRectValue = _currentItemData.ContentRect;
        });
        EventDelegate.Add(m_Input_Height.onDeselected, () =>
        {
            // Record after change
            var newRect = _currentItemData.ContentRect;
            // Reset to record before change
            _currentItemData.ContentRect = prevRectValue;
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData, newRect,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData);
        });

        EventDelegate.Add(m_Input_Rotation.onChange, () =>
        {
            try
            {
                // Parsing uses the current culture, so the decimal separator depends on system
                // settings.
                float rotation = float.Parse(m_Input_Rotation.value);
                _currentItemData.Rotation = rotation;
            }
            catch
            {
                // ignored
            }
        });
        EventDelegate.Add(m_Input_Rotation.onSelected, () =>
        {
            // Record before change
            prevFloatValue = _currentItemData.Rotation;
        });
        // Despite its name, diff is the edited absolute rotation, not a difference.
        EventDelegate.Add(m_Input_Rotation.onDeselected, () =>
        {
            // Record after change
            float diff = _currentItemData.Rotation;
            // Reset to record before change
            _currentItemData.Rotation = prevFloatValue;
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                _currentItemData.ContentRect,
                diff,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData);
        });

        EventDelegate.Add(m_Button_Flip_H.onClick, () =>
        {
            // Only the wrapper gets the negated flag; the local IsFliped_H is not toggled here.
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData, _currentItemData.ContentRect,
                _currentItemData.Rotation,
                !_currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData);
        });

        EventDelegate.Add(m_Button_Flip_V.onClick, () =>
        {
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData, _currentItemData.ContentRect,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                !_currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData);
        });

        EventDelegate.Add(m_Slider_Opacity.onChange, () =>
        {
            // Without a selection there is no item to change.
            if (_currentItemData == null)
            {
                return;
            }
            // Skips the wrapper call when the slider only reports the item's existing opacity, for
            // example if the Set in InitComponents fires onChange.
            if (_currentItemData.Opacity != m_Slider_Opacity.value)
            {
                _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                    _currentItemData.ContentRect,
                    _currentItemData.Rotation,
                    _currentItemData.IsFliped_H,
                    _currentItemData.IsFliped_V,
                    m_Slider_Opacity.value,
                    _currentItemData.CachedImageData);
            }
        });

        EventDelegate.Add(m_Input_Opacity.onChange, () =>
        {
            // Ignores changes made while the field is not focused, such as the "NN%" text
            // InitComponents writes.
            if (!m_Input_Opacity.isSelected)
            {
                return;
            }
            try
            {
                string numStr = m_Input_Opacity.value;
                // Input is a percentage: "50" becomes 0.5. Text still ending in "%" makes
                // float.Parse throw, so it is ignored.
                _currentItemData.Opacity = float.Parse(numStr) / 100f;
            }
            catch
            {
                // ignored
            }
        });
        EventDelegate.Add(m_Input_Opacity.onSelected, () =>
        {
            // Record before change
            prevFloatValue = _currentItemData.Opacity;
        });
        EventDelegate.Add(m_Input_Opacity.onDeselected, () =>
        {
            // Record after change
            float diff = _currentItemData.Opacity;
            // Reset to record before change
            _currentItemData.Opacity = prevFloatValue;
            // Same restore-then-submit pattern as rotation, with diff as the new opacity.
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                _currentItemData.ContentRect,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                diff,
                _currentItemData.CachedImageData);
        });

        EventDelegate.Add(m_Button_ReplaceImage.onClick, () =>
        {
            FileBrowserHelper.Current.ImportImage((filePath) =>
            {
                // A cancelled or missing path simply returns; otherwise the file bytes replace the
                // image and all other properties are kept.
                if (!System.IO.File.Exists(filePath))
                {
                    return;
                }
                byte[] bytes = System.IO.File.ReadAllBytes(filePath);
                _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData, _currentItemData.ContentRect,
                    _currentItemData.Rotation,
                    _currentItemData.IsFliped_H,
                    _currentItemData.IsFliped_V,
                    _currentItemData.Opacity,
                    bytes);
            });
        });
        EventDelegate.Add(m_Button_ResetImage.onClick, () =>
        {
            // Resets to an all-zero Rect, no rotation, no flips and full opacity, keeping the
            // current image bytes.
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData, new Rect(), 0, false, false, 1, _currentItemData.CachedImageData);
        });
    }

    protected override void InitComponents()
    {
        // Nothing to show until an image item is bound.
        if (_currentItemData == null)
        {
            return;
        }
        // Focused fields are not overwritten, so a refresh from onStyleChanged does not replace
        // text the user is typing.
        if (!m_Input_Width.isSelected)
        {
            // Converts back to pixels for display; appending "" turns the number into a string.
            m_Input_Width.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(_currentItemData.ContentRect.width) + "");
        }
        if (!m_Input_Height.isSelected)
        {
            m_Input_Height.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(_currentItemData.ContentRect.height) + "");
        }
        if (!m_Input_Rotation.isSelected)
        {
            m_Input_Rotation.Set(_currentItemData.Rotation + "");
        }
        m_Button_Flip_H.IsChecked = _currentItemData.IsFliped_H;
        m_Button_Flip_V.IsChecked = _currentItemData.IsFliped_V;
        if (!m_Input_Opacity.isSelected)
        {
            // Example: opacity 0.456 becomes RoundToInt(45.6) = 46, shown as "46%".
            m_Input_Opacity.Set(Mathf.RoundToInt(_currentItemData.Opacity * 100f) + "%");
        }
        // Unlike the inputs, the slider is always synced with no focus check.
        m_Slider_Opacity.Set(_currentItemData.Opacity);
    }

    protected override void CleanUp()
    {
        // Both subscriptions are removed so this panel gets no further events from the page view
        // or the item.
        Ins_PageDesign_PageView.OnSelectingComponentChanged -= HandleOnSelectingComponentChanged;
        if (_currentItemData != null)
        {
            _currentItemData.onStyleChanged -= InitComponents;
        }
    }

    private void HandleOnSelectingComponentChanged()
    {
        // Selections of other types leave the current binding and controls untouched.
        if (Ins_PageDesign_PageView.Current == null ||
                Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.Image)
        {
            return;
        }
        // The same item is already bound; returning here avoids adding InitComponents to its event
        // twice.
        if (Ins_PageDesign_PageView.Current.SelectingImageItemMeta != null && _currentItemData == Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData)
        {
            return;
        }
        if (_currentItemData != null)
        {
            // Unhook first so the previous item no longer refreshes this panel.
            _currentItemData.onStyleChanged -= InitComponents;
        }
        if (Ins_PageDesign_PageView.Current.SelectingImageItemMeta == null)
        {
            return;
        }
        _currentItemData = Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData;
        if (_currentItemData != null)
        {
            _currentItemData.onStyleChanged += InitComponents;
        }
        // Fills the controls at once instead of waiting for a style change.
        InitComponents();
    }
}
