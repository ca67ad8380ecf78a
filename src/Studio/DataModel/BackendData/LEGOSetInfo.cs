namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A LEGO set as the set catalog lists it.
    /// </summary>
    public class LEGOSetInfo
    {
        public string SetNumber { get; set; }
        public string SetName { get; set; }
        public string CategoryName { get; set; }
        public string FullCategoryName { get; set; }
        public int ReleaseYear { get; set; }
        public int PartCount { get; set; }
        public int LotCount { get; set; }
    }
}
