using UnityEngine;

/// <summary>
/// A table cell with a check box bound to the IsChecked value of its cell data.
/// </summary>
public class SBTable_Cell_CheckBox : SBTable_Cell
{
    protected override void Show(SBTable_CellData cellData)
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
