using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;

namespace Studio.NorveVik.Models.Wanted
{
    /// <summary>
    /// Item filters of a wanted list search. A null (or empty, or default) filter is not sent.
    /// </summary>
    public class WantedItemFilters
    {
        public int? WantedListId { get; set; }
        public int? OrderId { get; set; }
        public string TextFilter { get; set; }
        public BLItemType[] ItemTypes { get; set; }
        public int[] Categories { get; set; }
        public int? YearReleased { get; set; }
        public int? ColorId { get; set; }
        public ItemCondition Condition { get; set; }
        public decimal? MinPrice { get; set; }
        public decimal? MaxPrice { get; set; }
        public int? MinQuantity { get; set; }
        public int? MaxQuantity { get; set; }
        public bool? Notify { get; set; }
    }
}
