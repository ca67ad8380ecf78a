using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A row of an SBTable: holds its cells and reports clicks and double clicks to the table.
/// </summary>
public class SBTable_Row : MonoBehaviour
{
    public List<SBTable_ICell> CellList = new List<SBTable_ICell>();

    public SBTable.SBTableRowDelegate onClick;

    public SBTable.SBTableRowDelegate onDoubleClick;

    /// <summary>
    /// NGUI click message.
    /// </summary>
    void OnClick()
    {
        onClick?.Invoke(this);
    }

    /// <summary>
    /// NGUI double-click message.
    /// </summary>
    void OnDoubleClick()
    {
        onDoubleClick?.Invoke(this);
    }
}
