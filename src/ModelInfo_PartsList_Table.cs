/*
 * Fills a sortable seven-column parts table for a model. Start creates the columns. updateTable
 * clears the rows, skips zero-quantity entries, and builds a ColumnInfo for each part from colour
 * and price lookups. Each ColumnInfo becomes a row whose number cells carry numeric sort values.
 * Prices are converted to the default currency when looked up, and are shown as Unavailable or
 * Updating... when no usable price exists. partoutBricks and partout walk model steps and expand
 * user-level submodels into their parts.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Utility;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;

public class ModelInfo_PartsList_Table : MonoBehaviour
{
    SBTable table;

    public void updateTable(LDrawModel selectedModel, Dictionary<LDrawPart, int> dictForPartQty)
    {
        // updateTable can run before Start has fetched the table, so the reference is obtained on
        // demand.
        if (table == null)
        {
            getComponents();
        }

        table.resetTableContents();

        foreach (LDrawPart partInSelectedModel in dictForPartQty.Keys)
        {
            int qty = dictForPartQty[partInSelectedModel];
            if (qty == 0)
            {
                continue;
            }

            ColumnInfo columnInfo = obtainPartInfoFromPart(partInSelectedModel, qty);
            addRowDataInTable(columnInfo, qty);
        }

        table.updateScrollPos();
    }

    void addRowDataInTable(ColumnInfo columnInfo, int partQty)
    {
        // partEachPrice is already converted by the exchange rate, so the total is too, e.g. 0.25
        // each times 8 gives 2.00.
        double partPriceTotal = partQty * columnInfo.partEachPrice;
        Texture partTexture = columnInfo.partTexture;
        // Cells must be added in the column order set in initTable.
        List<SBTable_CellData> row = new List<SBTable_CellData>();
        SBTable_CellData cell;
        cell = new SBTable_CellData(partTexture);
        cell.Part = columnInfo.part;
        row.Add(cell);

        cell = new SBTable_CellData(columnInfo.partNo);
        row.Add(cell);

        cell = new SBTable_CellData(columnInfo.partName);
        row.Add(cell);

        cell = new SBTable_CellData(columnInfo.partColor);
        // For the colour cell type, IsBoolValue carries whether the colour is unavailable.
        cell.IsBoolValue = columnInfo.isUnAvailableColor;
        cell.CellType = SBTable.CellType.ForColorInModelInfo;
        row.Add(cell);

        cell = new SBTable_CellData(partQty.ToString());
        // ValueForSorting makes the quantity and price columns sort numerically rather than as
        // text.
        cell.ValueForSorting = partQty;
        row.Add(cell);

        // Unavailable takes precedence. A price of zero or less that is not flagged unavailable
        // shows Updating..., and the sort value stays the raw price whatever text is shown.
        if (columnInfo.isUnAvailableColor || columnInfo.isUnAvailableInBL)
        {
            cell = new SBTable_CellData("Unavailable");
        }

        else if (columnInfo.partEachPrice <= 0)
        {
            cell = new SBTable_CellData("Updating...");
        }
        else
        {
            // The #0.00 format keeps at least one integer digit and two decimals, e.g. 0.5 becomes
            // 0.50.
            cell = new SBTable_CellData(string.Format("{0:#0.00}", columnInfo.partEachPrice));
        }
        cell.ValueForSorting = columnInfo.partEachPrice;
        cell.CellType = SBTable.CellType.Number;
        row.Add(cell);

        if (columnInfo.isUnAvailableColor || columnInfo.isUnAvailableInBL)
        {
            cell = new SBTable_CellData("Unavailable");
        }

        else if (columnInfo.partEachPrice <= 0)
        {
            cell = new SBTable_CellData("Updating...");
        }
        else
        {
            cell = new SBTable_CellData(string.Format("{0:#0.00}", partPriceTotal));
        }
        cell.CellType = SBTable.CellType.Number;
        cell.ValueForSorting = partPriceTotal;
        row.Add(cell);

        table.addRow(row);
    }

    ColumnInfo obtainPartInfoFromPart(LDrawPart partInSelectedModel, int qty)
    {
        ColumnInfo columnInfo = new ColumnInfo();

        columnInfo.part = partInSelectedModel;
        columnInfo.partName = partInSelectedModel.Model.Description;
        columnInfo.partColor = partInSelectedModel.LDrawColor.ColorName;
        bool isAvailableColor = true;
        // A colour counts as available only if the model IsBLItem and colour info exists for the
        // item and its mapped colour id; every other part is flagged.
        if (!partInSelectedModel.Model.IsBLItem || IBrickMetaInfoService.Instance.GetColorInfo(partInSelectedModel.Model.ModelName, IColorLibrary.Instance.GetBLColorIdFromLDrawId(partInSelectedModel.LDrawColor.LDrawColorCode)) == null)
        {
            isAvailableColor = false;
        }
        columnInfo.isUnAvailableColor = !isAvailableColor;

        columnInfo.partNo = partInSelectedModel.Model.ModelName;
        columnInfo.partEachPrice = getPartPrice(partInSelectedModel, qty, out columnInfo.isUnAvailableInBL);

        return columnInfo;
    }

    /// <summary>
    /// Returns 0 and leaves isUnAvailable false when no price info exists, so the row shows
    /// Updating.... A negative configured price sets isUnAvailable, and a non-IsBLItem part is
    /// unavailable with price 0. For example, 0.20 with ExRate 1.1 returns 0.22.
    /// </summary>
    double getPartPrice(LDrawPart part, int qty, out bool isUnAvailable)
    {
        isUnAvailable = false;
        double price = 0;

        if (part.Model.IsBLItem)
        {
            string modelName = part.Model.ModelName;
            int colorID = IColorLibrary.Instance.GetBLColorIdFromLDrawId(part.ColorCode);

            BrickPriceInfo brickPriceInfo = IBrickMetaInfoService.Instance.GetBLBrickPriceInfo(modelName, colorID);
            if (brickPriceInfo != null)
            {
                double priceWithConfig = brickPriceInfo.GetPriceWithConfig(Studio.Application.Preferences.IPriceGuidePreferences.Instance);
				if (priceWithConfig < 0)
                {
                    isUnAvailable = true;
				}

				price = priceWithConfig;
				
			}
        }
        else
        {
            isUnAvailable = true;
        }

        CurrencyInfo currency = ICurrencyInfoService.Instance.DefaultCurrency;
        price *= currency.ExRate;

        return price;
    }
    
    /// <summary>
    /// Direct parts from every step are split into leaf parts and user-level submodel references.
    /// The references are expanded through a queue until none remain. The result lists each leaf
    /// occurrence separately, with no quantities merged, and top-level parts without a model are
    /// dropped.
    /// </summary>
    List<LDrawPart> partoutBricks(LDrawModel model)
    {
        List<LDrawPart> partList = new List<LDrawPart>();
        List<LDrawPart> firstPartList = new List<LDrawPart>();

        //Get First Part List
        foreach (LDrawStep step in model.Steps)
        {
            foreach( LDrawPrimitive primitive in step.SubPrimitives )
            {
                if( primitive is LDrawPart )
                {
                    firstPartList.Add(primitive as LDrawPart);
                }
            }
        }

        List<LDrawPart> filloutParts = new List<LDrawPart>();
        foreach( LDrawPart part in firstPartList )
        {
            if( part.Model != null )
            {
                if(part.Model.IsUserLevelSubModel)
                {
                    filloutParts.Add(part);
                }
                else
                {
                    partList.Add(part);
                }
            }

        }

        // filloutParts works as a first-in, first-out queue: the first entry is removed and its
        // children are appended.
        while( filloutParts.Count > 0 )
        {
            LDrawPart part = filloutParts[0];
            filloutParts.Remove(part);
            
            List<LDrawPart> subParts = partout(part);

            if( subParts != null )
            {
                foreach (LDrawPart subPart in subParts)
                {
                    if (subPart.Model.IsUserLevelSubModel)
                    {
                        filloutParts.Add(subPart);
                    }
                    else
                    {
                        partList.Add(subPart);
                    }
                }
            }
        }
        return partList;
    }

    List<LDrawPart> partout(LDrawPart part)
    {
        // A part without a model yields null, which the caller treats as having no children.
        if (part.Model == null)
        {
            return null;
        }

        List<LDrawPart> childParts = new List<LDrawPart>();

        //Get First Part List
        foreach (LDrawStep step in part.Model.Steps)
        {
            foreach (LDrawPrimitive primitive in step.SubPrimitives)
            {
                if (primitive is LDrawPart)
                {
                    childParts.Add(primitive as LDrawPart);
                }
            }
        }
        
        return childParts;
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
    
    void OnClickTableRow(SBTable_Row row)
    {

    }

    public void initTable()
    {


        // The four lists must share length and order, with each index describing one column; e.g.
        // index 5 is Price(each), 90 wide, Number type, centred.
        List<int> columnWidthList = new List<int>()
        {
            60,
            80,
            180,
            140,
            60,
            90,
            90
        };
        List<string> columnNameList = new List<string>()
        {
            "Image",
            "Item no.",
            "Name",
            "Color",
            "Qty",
            "Price(each)",
            "Price(total)"
        };

        List<SBTable.CellType> columnCellTypeList = new List<SBTable.CellType>()
        {
            SBTable.CellType.Image,
            SBTable.CellType.Text,
            SBTable.CellType.Text,
            SBTable.CellType.ForColorInModelInfo,
            SBTable.CellType.Number,
            SBTable.CellType.Number,
            SBTable.CellType.Number,
        };

        List<NGUIText.Alignment> columnTextAlignmentList = new List<NGUIText.Alignment>()
        {
            NGUIText.Alignment.Center,
            NGUIText.Alignment.Left,
            NGUIText.Alignment.Left,
            NGUIText.Alignment.Center,
            NGUIText.Alignment.Center,
            NGUIText.Alignment.Center,
            NGUIText.Alignment.Center,
        };

        int cellHeight = 60;
        bool isEnableSorting = true;
        table.createTable(columnNameList, columnWidthList, columnCellTypeList, columnTextAlignmentList, cellHeight, isEnableSorting);

        // Single and double row clicks both go to the same empty handler.
        table.onClickedRow = OnClickTableRow;
        table.onDoubleClickedRow = OnClickTableRow;

        // The scroll position is updated again after every table redraw.
        table.onCompleteDrawContents += resetScrollPosition;
    }

    void resetScrollPosition()
    {
        table.updateScrollPos();
    }

    /// <summary>
    /// Per-row data passed from obtainPartInfoFromPart to addRowDataInTable; partEachPrice holds
    /// the converted price.
    /// </summary>
    public class ColumnInfo
    {
        public Texture partTexture;
        public LDrawPart part;
        public string partNo;
        public string partName;
        public string partColor;
        public bool isUnAvailableColor;
        public bool isUnAvailableInBL;
        public int partQty;
        public double partEachPrice;
        public double partTotalPrice;
    }
}
