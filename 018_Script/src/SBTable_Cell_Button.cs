using UnityEngine;

/// <summary>
/// A table cell with a button showing the sprite of its cell data; a click runs the onClickButton of the cell data.
/// </summary>
public class SBTable_Cell_Button : MonoBehaviour, SBTable_ICell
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
