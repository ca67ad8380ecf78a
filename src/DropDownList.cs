using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Links SBPopupListRoot on the same object to a sprite plus a label or input. Start requires that
/// component to be present.
/// </summary>
[AddComponentMenu("SB/Drop Down List")]
public class DropDownList : MonoBehaviour
{
    #region Delegates
    public delegate void VoidDelegate();
    public delegate void SBMenuItemDelegate(SBMenuItem item);
    #endregion

    #region Data Members
    /// <summary>
    /// The PopUpListRoot
    /// </summary>
    SBPopupListRoot popUpListRoot = null;

    /// <summary>
    /// the calling back function of Codecanceled in dialog
    /// </summary>
    public VoidDelegate onCancel = null;

    /// <summary>
    /// the calling back function of swithing dialog
    /// </summary>
    public SBMenuItemDelegate onItemSelect = null;
    public bool updateSprite = true;

    /// <summary>
    /// replace with the selection UI elements
    /// </summary>
    public UISprite targetSprite = null;
    public UILabel targetLabel = null;
    public UIInput targetInput = null;

    #endregion

    #region Methods

    /// <summary>
    /// handler which change the display of num of studs member
    /// </summary>
    /// <param name="spriteName">the resource path of desired sprite</param>
    public void SetSpriteByName(string spriteName)
    {
        // With updateSprite false, the sprite keeps its current image.
        if (null != targetSprite && updateSprite)
        {
            targetSprite.spriteName = spriteName;
        }
    }

    public void SetText(string text)
    {
        // The label takes precedence. Only the input path also submits, so the input's submit
        // handlers run. With neither set, nothing changes.
        if (null != targetLabel)
        {
            targetLabel.text = text;
        }
        else if (null != targetInput)
        {
            targetInput.value = text;
            targetInput.Submit();
        }
    }

    #region MonoBehaviour Methods
    void Start()
    {
        popUpListRoot = GetComponent<SBPopupListRoot>();
        popUpListRoot.onSelectMenuItem += OnSelected;
        popUpListRoot.onCancel += OnCancel;
    }


    void OnCancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
    }

    void OnSelected(SBMenuItem item)
    {
        // Items that open a dialog change neither the shown selection nor call onItemSelect.
        if (item.isOpenDialog)
        {
            return;
        }

        

        SetSpriteByName(item.SpriteName);
        SetText(item.OriginalText);

        if (null != onItemSelect)
        {
            onItemSelect(item);
        }
    }
    #endregion
    #endregion
}
