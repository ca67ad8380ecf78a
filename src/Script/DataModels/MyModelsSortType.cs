namespace Script.DataModels
{
    public enum MyModelsSortType
    {
        /// <summary>
        /// CreationDate is zero, so an unset sort type falls back to it.
        /// </summary>
        CreationDate = 0,
        ModelName = 1,
        ModifiedDate = 2,

        /// <summary>
        /// Names other callers use for the same three sorts: the 010 mapping to the back end
        /// (DateCreated, Name, LastModified), the gallery service's default (SortByCreatedDate)
        /// and the preference installer's fallback (Newest, which the 018 installer writes as
        /// CreationDate).
        /// </summary>
        DateCreated = CreationDate,
        SortByCreatedDate = CreationDate,
        Newest = CreationDate,
        Name = ModelName,
        LastModified = ModifiedDate,
    }
}
