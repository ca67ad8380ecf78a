/*
 * Fills an SBTable with one row per failed part from five part-to-count dictionaries, each row
 * tagged with an error label. Start looks up the table and creates its five columns. updateTable
 * clears the rows, adds them in a fixed category order and refreshes the scroll position. The cell
 * order in addRowDataInTable must match the column names, types, widths and alignments in
 * initTable.
 */
using System.Collections.Generic;
using UnityEngine;

using Studio.DataModel.Info;

public class ExportAsLxfResult_ResultError : MonoBehaviour
{
    /// <summary>
    /// Fields are declared in a different order from the cells. addRowDataInTable places ldrawId,
    /// designId, description, qty, then errorType.
    /// </summary>
    public class ColumnInfo
    {
        public string ldrawId;
        public string description;
        public string designId;
        public int qty;
        public string errorType;
    }

    SBTable table;

    public void updateTable(Dictionary<PartInfo, int> nonexisitngPartInfoDic, Dictionary<PartInfo, int> unknownPartInfoDic, Dictionary<PartInfo, int> unknownAssemblyInfoDic, Dictionary<PartInfo, int> unknownDecorationsInfoDic, Dictionary<PartInfo, int> unknownStickersInfoDic)
    {
        // Looked up lazily because this can be called before Start has run.
        if (table == null)
        {
            getComponents();
        }

        table.resetTableContents();

        foreach (var item in nonexisitngPartInfoDic)
        {
            var columnInfo = obtainColumnInfo(item, "No LEGO Mesh");
            addRowDataInTable(columnInfo);
        }

        foreach (var item in unknownPartInfoDic)
        {
            var columnInfo = obtainColumnInfo(item, "ID Unknown");
            addRowDataInTable(columnInfo);
        }
        foreach (var item in unknownAssemblyInfoDic)
        {
            var columnInfo = obtainColumnInfo(item, "ID Unknown");
            addRowDataInTable(columnInfo);
        }
        foreach (var item in unknownDecorationsInfoDic)
        {
            var columnInfo = obtainColumnInfo(item, "Decorations");
            addRowDataInTable(columnInfo);
        }
        foreach (var item in unknownStickersInfoDic)
        {
            var columnInfo = obtainColumnInfo(item, "Stickers");
            addRowDataInTable(columnInfo);
        }

        table.updateScrollPos();
    }

    private void addRowDataInTable(ColumnInfo columnInfo)
    {
        List<SBTable_CellData> data = new List<SBTable_CellData>();

        var cellData = new SBTable_CellData(columnInfo.ldrawId);
        data.Add(cellData);

        cellData = new SBTable_CellData(columnInfo.designId);
        data.Add(cellData);

        cellData = new SBTable_CellData(columnInfo.description);
        data.Add(cellData);

        // qty is passed as an int to suit the Number cell type of the fourth column.
        cellData = new SBTable_CellData(columnInfo.qty);
        data.Add(cellData);

        cellData = new SBTable_CellData(columnInfo.errorType);
        data.Add(cellData);

        table.addRow(data);
    }

    private ColumnInfo obtainColumnInfo(KeyValuePair<PartInfo, int> item, string errorType)
    {
        // Both ID columns and the description come from the PartInfo key, the quantity from the
        // dictionary value, and the label from the caller.
        return new ColumnInfo
        {
            ldrawId = item.Key.LDrawItemNo,
            description = item.Key.Description,
            designId = item.Key.LDDItemNo,
            qty = item.Value,
            errorType = errorType
        };
    }

    void getComponents()
    {
        table = transform.GetComponent<SBTable>();
    }

    void Start()
    {
        getComponents();
        initTable();
    }


    public void initTable()
    {
        // The five lists are parallel and indexed by column, so they must keep the same length and
        // order. Widths add up to 640: 100 + 100 + 320 + 40 + 80.
        List<int> columWidth = new List<int>()
        {
            100,
            100,
            320,
            40,
            80,
        };

        List<string> columNames = new List<string>()
        {
            "LDrawID" ,
            "LEGO ID" ,
            "Description" ,
            "Qty." ,
            "ErrorType" ,
        };

        List<SBTable.CellType> cellTypes = new List<SBTable.CellType>()
        {
            SBTable.CellType.Text ,
            SBTable.CellType.Text ,
            SBTable.CellType.Text ,
            SBTable.CellType.Number ,
            SBTable.CellType.Text ,
       };

        List<NGUIText.Alignment> columAlign = new List<NGUIText.Alignment>()
        {
        NGUIText.Alignment.Center,
        NGUIText.Alignment.Center,
        NGUIText.Alignment.Left,
        NGUIText.Alignment.Center,
        NGUIText.Alignment.Center,
        };

        int columnHeight = 30;
        bool allowToEditCells = true;
        table.createTable(columNames, columWidth, cellTypes, columAlign, columnHeight, allowToEditCells);
        // The scroll position is re-synced each time the table finishes drawing, as well as right
        // after rows are added.
        table.onCompleteDrawContents += resetScrollPosition;
    }

    void resetScrollPosition()
    {
        table.updateScrollPos();
    }
}
