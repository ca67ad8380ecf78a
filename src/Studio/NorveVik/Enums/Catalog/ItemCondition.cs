namespace Studio.NorveVik.Enums.Catalog
{
    public enum ItemCondition
    {
        /// <summary>
        /// Any condition.
        /// </summary>
        Any,

        /// <summary>
        /// New items.
        /// </summary>
        New,

        /// <summary>
        /// Used items.
        /// </summary>
        Used
    }
}
