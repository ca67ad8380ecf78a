using UnityEngine;

/// <summary>
/// A table cell: given its data, it takes the data's size and shows the data in the way of its kind.
/// </summary>
public abstract class SBTable_Cell : MonoBehaviour, SBTable_ICell
{
    protected SBTable_CellData _cellData;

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

    protected abstract void Show(SBTable_CellData cellData);
}
