/*
 * Puts the cell data's text and alignment on the first UILabel found on or under the cell; with no
 * label, nothing is shown.
 */
using UnityEngine;

/// <summary>
/// A table cell showing text.
/// </summary>
public class SBTable_Cell_Text : SBTable_Cell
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
}
