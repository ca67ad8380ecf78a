using UnityEngine;

/// <summary>
/// A table cell with a button showing the sprite of its cell data; a click runs the onClickButton of the cell data.
/// </summary>
public class SBTable_Cell_Button : SBTable_Cell
{
    protected override void Show(SBTable_CellData cellData)
    {
        var sprite = GetComponentInChildren<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(cellData.SpriteName))
        {
            sprite.spriteName = cellData.SpriteName;
        }
    }

    void OnClick()
    {
        _cellData?.onClickButton?.Invoke();
    }
}
