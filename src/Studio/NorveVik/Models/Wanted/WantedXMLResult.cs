namespace Studio.NorveVik.Models.Wanted
{
    /// <summary>
    /// A wanted list written as upload XML, and how many parts could not be put in it.
    /// </summary>
    public class WantedXMLResult
    {
        public string XML { get; set; }
        public int NumberOfUnknownParts { get; set; }
    }
}
