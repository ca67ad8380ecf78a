/*
 * Lists a total weight in ounces and grams in a two-column table on the same object's SBTable.
 * Start looks up the table before initTable builds the columns, because initTable uses the table
 * without checking it. updateTable clears the rows and writes both units from the grams value
 * passed in.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModelInfo_PhysicalInfo_WeightTable : MonoBehaviour
{
    SBTable table;

    /// <summary>
    /// Grams are multiplied by this factor, so 100 g gives 3.5274, shown as "3.527".
    /// </summary>
    const float GRAM2OUNCES = 0.035274f;

    private Transform trsModelInfoWindow;

    public void updateTable(LDrawModel selectedModel, double totalGrams)
    {
        if (table == null)
        {
            // The lookup is repeated because updateTable can run before Start.
            getComponents();
        }

        table.resetTableContents();
        addRowDataInTable(totalGrams);
    }

    private void addRowDataInTable(double fGrams)
    {
        double grams2Ounces = (double)fGrams * GRAM2OUNCES;

        List<SBTable_CellData> rowData = new List<SBTable_CellData>();

        SBTable_CellData cellData = new SBTable_CellData("Ounces(oz)");
        rowData.Add(cellData);
        cellData = new SBTable_CellData($"{grams2Ounces:#0.000}");
        rowData.Add(cellData);

        table.addRow(rowData);

        rowData = new List<SBTable_CellData>();
        cellData = new SBTable_CellData("Grams(g)");
        rowData.Add(cellData);
        // Grams keep one decimal, while ounces above keep three.
        cellData = new SBTable_CellData($"{fGrams:#0.0}");
        rowData.Add(cellData);

        table.addRow(rowData);
    }

    private void getComponents()
    {
        table = transform.GetComponent<SBTable>();
    }

    public void initTable()
    {
        var tableColumnWidth = new List<int> { 450, 100 };
        var tableColumnNames = new List<string> { "Units", "Weight" };
        var tableColumnTypes = new List<SBTable.CellType> { SBTable.CellType.Text, SBTable.CellType.Text };

        var tableColumnAlignments = new List<NGUIText.Alignment>
            {
                NGUIText.Alignment.Left,
                NGUIText.Alignment.Left
            };

        var rowHeight = 24;
        table.createTable(tableColumnNames, tableColumnWidth, tableColumnTypes, tableColumnAlignments, rowHeight, false);
    }
    // Start is called before the first frame update
    void Start()
    {
        getComponents();

        initTable();
    }

}
