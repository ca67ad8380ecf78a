namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The boxed size and weight of a set, as the catalog gives them.
    /// </summary>
    public class LEGOSetPhysicalInfo
    {
        public string SetNumber { get; set; }
        public double BoxWeight { get; set; }
        public double BoxWidth { get; set; }
        public double BoxHeight { get; set; }
        public double BoxLength { get; set; }
    }
}
