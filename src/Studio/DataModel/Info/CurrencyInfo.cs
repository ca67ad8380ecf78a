namespace Studio.DataModel.Info
{
    /// <summary>
    /// A currency of the price guide; ExRate converts from the base currency.
    /// </summary>
    public class CurrencyInfo
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public float ExRate { get; set; }
    }
}
