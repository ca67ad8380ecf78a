using UnityEngine;

/// <summary>
/// A table cell showing text that opens its link when clicked.
/// </summary>
public class SBTable_Cell_Link : SBTable_Cell
{
    protected override void Show(SBTable_CellData cellData)
    {
        var label = GetComponentInChildren<UILabel>();
        if (label != null)
        {
            label.text = cellData.Text;
            label.alignment = cellData.Alignment;
        }
    }

    void OnClick()
    {
        if (_cellData != null && !string.IsNullOrEmpty(_cellData.LinkUrl))
        {
            Application.OpenURL(_cellData.LinkUrl);
        }
    }
}
