using UnityEngine;

/// <summary>
/// A header cell of an SBTable: shows the column title; when sorting is on, a click is reported
/// so the table sorts by this column.
/// </summary>
public class SBTable_CellHeader : MonoBehaviour
{
    public event SBTable.SBTableHeaderDelegate onClick;

    private SBTable_CellHeaderData _headerData;
    private bool _isButtonEnabled;

    public SBTable_CellHeaderData HeaderData
    {
        get => _headerData;
        set
        {
            _headerData = value;
            if (value == null)
            {
                return;
            }

            var label = GetComponentInChildren<UILabel>();
            if (label != null)
            {
                label.text = value.Text;
                label.alignment = value.Alignment;
            }

            var widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.width = value.Width;
            }
        }
    }

    public SBTable.CellType CellType => _headerData != null ? _headerData.CellType : SBTable.CellType.Text;

    /// <summary>
    /// Makes the header clickable.
    /// </summary>
    public void enableButton()
    {
        _isButtonEnabled = true;
        var collider = GetComponent<Collider>();
        if (collider != null)
        {
            collider.enabled = true;
        }
    }

    void OnClick()
    {
        if (_isButtonEnabled)
        {
            onClick?.Invoke(this);
        }
    }
}
