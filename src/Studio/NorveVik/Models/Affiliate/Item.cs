namespace Studio.NorveVik.Models.Affiliate
{
    /// <summary>
    /// A catalog item with its name and category, as the affiliate API answers with it.
    /// </summary>
    public class Item : ItemBase
    {
        /// <summary>
        /// Item name
        /// </summary>
        public string Name { get; set; }
    }
}
