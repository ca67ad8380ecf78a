using UnityEngine;

/// <summary>
/// A table cell of the model info parts list showing a color name with its swatch sprite.
/// </summary>
public class SBTable_Cell_ForColorInModelInfo : MonoBehaviour, SBTable_ICell
{
    private SBTable_CellData _cellData;

    public SBTable_CellData CellData
    {
        get => _cellData;
        set
        {
            _cellData = value;
            if (value == null)
            {
                return;
            }

            var widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.width = value.Width;
                widget.height = value.Height;
            }
            Show(value);
        }
    }

    private void Show(SBTable_CellData cellData)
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
