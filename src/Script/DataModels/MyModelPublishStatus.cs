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

        /// <summary>
        /// Names other callers use for the same three filters: no filter, not published, published
        /// to the gallery.
        /// </summary>
        Unknown = All,
        None = All,
        NotPublished = Private,
        Unpublished = Private,
        Public = Published,
        StudioGallery = Published,
    }
}
