/// <summary>
/// A cell of an SBTable row: it shows the data it is given.
/// </summary>
public interface SBTable_ICell
{
    SBTable_CellData CellData { get; set; }
}
