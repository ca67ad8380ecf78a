namespace Script.DataModels
{
    public enum MyModelsSortType
    {
        /// <summary>
        /// CreationDate is zero, so an unset sort type falls back to it.
        /// </summary>
        CreationDate = 0,
        ModelName = 1,
        ModifiedDate = 2
    }
}
