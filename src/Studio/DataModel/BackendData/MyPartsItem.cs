namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A part of the user's own collection.
    /// </summary>
    public class MyPartsItem
    {
        public string ItemNumber { get; set; }
        public int Color { get; set; }
        public int Quantity { get; set; }
    }
}
