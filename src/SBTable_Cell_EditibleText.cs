using UnityEngine;

/// <summary>
/// A table cell with a text input; edits are stored in the Text of its cell data when the cell is editable.
/// </summary>
public class SBTable_Cell_EditibleText : SBTable_Cell
{
    private UIInput _input;

    protected override void Show(SBTable_CellData cellData)
    {
        if (_input == null)
        {
            _input = GetComponentInChildren<UIInput>();
            if (_input != null)
            {
                EventDelegate.Add(_input.onChange, HandleInputChanged);
            }
        }

        if (_input != null)
        {
            _input.value = cellData.Text;
            _input.enabled = cellData.IsEditable;
            return;
        }

        var label = GetComponentInChildren<UILabel>();
        if (label != null)
        {
            label.text = cellData.Text;
            label.alignment = cellData.Alignment;
        }
    }

    private void HandleInputChanged()
    {
        if (_cellData != null && _cellData.IsEditable)
        {
            _cellData.Text = _input.value;
        }
    }
}
