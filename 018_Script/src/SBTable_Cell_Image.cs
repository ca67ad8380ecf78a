using UnityEngine;

/// <summary>
/// A table cell showing a texture (a part image).
/// </summary>
public class SBTable_Cell_Image : MonoBehaviour, SBTable_ICell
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
        var texture = GetComponentInChildren<UITexture>();
        if (texture != null)
        {
            texture.mainTexture = cellData.Texture;
        }
    }
}
