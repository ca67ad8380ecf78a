namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// The image URLs of a set: its main picture, its box and its instruction cover.
    /// </summary>
    public class LEGOSetImages
    {
        public string SetNumber { get; set; }
        public string MainImageURL { get; set; }
        public string InstructionImageURL { get; set; }
        public string BoxImageURL { get; set; }
    }
}
