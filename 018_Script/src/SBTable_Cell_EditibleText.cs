using UnityEngine;

/// <summary>
/// A table cell with a text input; edits are stored in the Text of its cell data when the cell is editable.
/// </summary>
public class SBTable_Cell_EditibleText : MonoBehaviour, SBTable_ICell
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

    private UIInput _input;

    private void Show(SBTable_CellData cellData)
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
