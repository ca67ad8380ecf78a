namespace Studio.NorveVik.Enums.Gallery
{
    public enum SortOrder
    {
        /// <summary>
        /// Ascending is 0, so default(SortOrder) is ascending.
        /// </summary>
        Ascending,
        Descending,
    }
}
