namespace Studio.NorveVik.Enums.Gallery
{
    public enum SortOrder
    {
        /// <summary>
        /// Ascending is 0, so default(SortOrder) is ascending.
        /// </summary>
        Ascending,
        Descending,

        /// <summary>
        /// The short names the 010 gallery service and back-end mapping use for the same two orders.
        /// </summary>
        Asc = Ascending,
        Desc = Descending,
    }
}
