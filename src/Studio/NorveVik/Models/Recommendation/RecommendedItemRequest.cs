namespace Studio.NorveVik.Models.Recommendation
{
    /// <summary>
    /// Body of a recommendation request: how many items, for which user (0 when logged out).
    /// </summary>
    public class RecommendedItemRequest
    {
        public int Count { get; set; }
        public int UserId { get; set; }
    }
}
