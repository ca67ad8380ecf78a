namespace Script.DataModels
{
    public enum MyModelPublishStatus
    {
        /// <summary>
        /// All is zero, the enum default, so an unset filter means All.
        /// </summary>
        All = 0,
        Private = 1,
        Published = 2,
    }
}
