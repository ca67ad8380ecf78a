using Studio.NorveVik.Enums;

namespace Studio.NorveVik.Models.Affiliate
{
    /// <summary>
    /// A catalog item by number and type, as the affiliate API sends and receives it.
    /// </summary>
    public class ItemBase
    {
        /// <summary>
        /// Item number
        /// </summary>
        public string No { get; set; }

        /// <summary>
        /// Item type
        /// </summary>
        public BLItemType Type { get; set; }
    }
}
