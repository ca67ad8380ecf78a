using UnityEngine;

/// <summary>
/// A table cell with a check box bound to the IsChecked value of its cell data.
/// </summary>
public class SBTable_Cell_CheckBox : MonoBehaviour, SBTable_ICell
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
        var button = GetComponentInChildren<SBButton>();
        if (button != null)
        {
            button.IsChecked = cellData.IsChecked;
        }
    }

    /// <summary>
    /// A click flips the check and stores it in the cell data.
    /// </summary>
    void OnClick()
    {
        if (_cellData == null)
        {
            return;
        }

        _cellData.IsChecked = !_cellData.IsChecked;
        Show(_cellData);
    }
}
