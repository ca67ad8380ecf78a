using UnityEngine;

/// <summary>
/// A table cell of the model info parts list showing a color name with its swatch sprite.
/// </summary>
public class SBTable_Cell_ForColorInModelInfo : SBTable_Cell
{
    protected override void Show(SBTable_CellData cellData)
    {
        var label = GetComponentInChildren<UILabel>();
        if (label != null)
        {
            label.text = cellData.Text;
            label.alignment = cellData.Alignment;
        }

        var sprite = GetComponentInChildren<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(cellData.SpriteName))
        {
            sprite.spriteName = cellData.SpriteName;
        }
    }
}
