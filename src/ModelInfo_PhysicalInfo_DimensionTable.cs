/*
 * Shows a model's bounding-box size as a three-row table: studs, inches and centimeters. On Start
 * it finds the SBTable on the same object and builds four text columns. UpdateTable clears the
 * table and reads the model's Bounds size. It then converts that size and adds the rows.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelInfo_PhysicalInfo_DimensionTable : MonoBehaviour {

    /// <summary>
    /// Widths, names, types and alignments are matched by index, so all four lists must keep the
    /// same length and order.
    /// </summary>
    readonly List<int> _tableColumnWidth = new List<int>() { 250, 100, 100, 100 };

    readonly List<string> _tableColumnNames = new List<string>() { "Units", "Width", "Depth", "Height" };

    readonly List<SBTable.CellType> _tableColumnTypes = new List<SBTable.CellType>() { SBTable.CellType.Text, SBTable.CellType.Text,
    SBTable.CellType.Text, SBTable.CellType.Text };

    readonly List<NGUIText.Alignment> _tableColumnAlignments = new List<NGUIText.Alignment>() { NGUIText.Alignment.Left, NGUIText.Alignment.Left,
        NGUIText.Alignment.Left, NGUIText.Alignment.Left};

    /// <summary>
    /// The bound is multiplied by this to get centimeters, and the other two units are derived from
    /// centimeters.
    /// </summary>
    const float k_Ldu2Centi = 0.04f;
    const float k_Centi2Inch = 0.393701f;
    const float k_Centi2Stud = 1.25f;

    SBTable _table;

    const int k_RowHeight = 24;
    private void Start() {
        GetComponents();
        _table.createTable(_tableColumnNames, _tableColumnWidth, _tableColumnTypes, _tableColumnAlignments, k_RowHeight, false);
    }

    public void UpdateTable(LDrawModel selectedModel)
    {
        // UpdateTable may run before Start has looked up the table, so the lookup is repeated
        // here.
        if(_table == null)
        {
            GetComponents();
        }

        // Clearing first keeps repeated updates from stacking rows from earlier models.
        _table.resetTableContents();
        selectedModel.notifyModified();
        AddRowDataInTable(selectedModel.Bounds.size);
    }

    private void AddRowDataInTable(Vector3 fBound)
    {
        // Example: a bound of 20 on an axis gives 0.8 cm, which is 1.0 stud and about 0.315 inch.
        var fSize3InCenti = new Vector3(fBound.x, fBound.y, fBound.z) * k_Ldu2Centi;
        var fSize3InInch = new Vector3(fSize3InCenti.x, fSize3InCenti.y, fSize3InCenti.z) * k_Centi2Inch;
        var fSize3InStud = new Vector3(fSize3InCenti.x, fSize3InCenti.y, fSize3InCenti.z) * k_Centi2Stud;

        List<SBTable_CellData> rowData = new List<SBTable_CellData>();

        SBTable_CellData cellData = new SBTable_CellData("Studs");
        rowData.Add(cellData);
        // Columns are Width, Depth, Height, so x fills Width, z fills Depth and y fills Height,
        // out of axis order.
        cellData = new SBTable_CellData(FormatFloat(fSize3InStud.x));
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InStud.z));
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InStud.y));
        rowData.Add(cellData);

        _table.addRow(rowData);

        rowData = new List<SBTable_CellData>();
        cellData = new SBTable_CellData("Inches");
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InInch.x));
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InInch.z));
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InInch.y));
        rowData.Add(cellData);

        _table.addRow(rowData);

        rowData = new List<SBTable_CellData>();
        cellData = new SBTable_CellData("Centimeters");
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InCenti.x));
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InCenti.z));
        rowData.Add(cellData);
        cellData = new SBTable_CellData(FormatFloat(fSize3InCenti.y));
        rowData.Add(cellData);

        _table.addRow(rowData);
    }

    private static string FormatFloat(float fnum)
    {
        // Keeps at least one integer digit and rounds to one decimal, so 0.315 shows as "0.3".
        return string.Format("{0:#0.0}", fnum);
    }

    private void GetComponents()
    {
        _table = transform.GetComponent<SBTable>();
    }


}
