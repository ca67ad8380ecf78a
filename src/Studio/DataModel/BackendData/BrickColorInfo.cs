namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A color a part is made in, with its price guide once loaded.
    /// </summary>
    public class BrickColorInfo
    {
        public int ColorId { get; set; }
        public BrickPriceInfo PriceInfo { get; set; }
    }
}
