namespace Studio.NorveVik.Models.Wanted
{
    /// <summary>
    /// The JSON answer of a wanted list search; the search result is under "result".
    /// </summary>
    public class WantedSearchResponse
    {
        public WantedSearchResult Result { get; set; }
    }
}
