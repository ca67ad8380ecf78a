using ItemType = Script.DataModels.ItemType;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One lot of a set's inventory: a part in a color, with its BrickLink and LDraw numbers.
    /// </summary>
    public class LEGOSetPartInfo
    {
        public string BLItemNumber { get; set; }
        public string LDrawItemNumber { get; set; }
        public string PartDescription { get; set; }
        public ItemType ItemType { get; set; }
        public int BLColorID { get; set; }
        public int LDrawColorID { get; set; }
        public string ColorName { get; set; }
        public int Quantity { get; set; }
        public bool IsSticker { get; set; }
        public bool IsUndetermined { get; set; }
        public string ImageURL { get; set; }
        public string CatalogURL { get; set; }
    }
}
