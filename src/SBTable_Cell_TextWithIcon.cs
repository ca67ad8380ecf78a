/*
 * Shows a cell's text and alignment in the child label and its sprite name in the child sprite,
 * skipping whichever child is absent.
 */
using UnityEngine;

/// <summary>
/// A table cell showing text after an icon sprite.
/// </summary>
public class SBTable_Cell_TextWithIcon : SBTable_Cell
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
        if (sprite != null)
        {
            sprite.spriteName = cellData.SpriteName;
            // A null or empty sprite name hides the icon.
            sprite.enabled = !string.IsNullOrEmpty(cellData.SpriteName);
        }
    }
}
