using UnityEngine;

/// <summary>
/// A table cell showing text after an icon sprite.
/// </summary>
public class SBTable_Cell_TextWithIcon : MonoBehaviour, SBTable_ICell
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
        if (sprite != null)
        {
            sprite.spriteName = cellData.SpriteName;
            sprite.enabled = !string.IsNullOrEmpty(cellData.SpriteName);
        }
    }
}
