namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// Which prices the price guide shows: what is for sale now (Stock, also called Current) or
    /// recent sales (LastSales, also called LastSixMonths).
    /// </summary>
    public enum PriceGuideSource
    {
        Stock = 0,
        LastSales = 1,
        Current = Stock,
        LastSixMonths = LastSales,
    }
}
