/// <summary>
/// Pairs a color id with the price data held for that color.
/// </summary>
public class BLBrickColorInfo
{
    public int ColorId { get; set; }
    public BLBrickPriceInfo PriceInfo { get; set; }
}
