namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A building instruction booklet of a set.
    /// </summary>
    public class LEGOSetInstructionFile
    {
        public string FileUrl { get; set; }
        public string CoverUrl { get; set; }
    }
}
