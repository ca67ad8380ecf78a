/*
 * Supplies the option lists and label text for the gallery and my-models filter and sort menus.
 * Each enum has a readonly array that sets the order of its options and a ToDisplayName extension
 * that maps a value to one of the string constants below. The arrays and the switch arms name the
 * same values, so a value added to an order array without a matching arm would show an empty
 * label.
 */
using Studio.DataModel.BackendData;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Presentation.UI.Configuration
{
    /// <summary>
    /// Order arrays fix the sequence of options in gallery dropdowns; ToDisplayName gives each
    /// option's label.
    /// </summary>
    public static class GalleryEnumConfiguration
    {
        /// <summary>
        /// AllDesigns comes first, and the three entries match the three arms of the
        /// GalleryVisibilityFilter switch.
        /// </summary>
        public static readonly GalleryVisibilityFilter[] VisibilityFilterOrder =
        {
            GalleryVisibilityFilter.AllDesigns,
            GalleryVisibilityFilter.ForDisplayOnly,
            GalleryVisibilityFilter.Downloadable,
        };

        /// <summary>
        /// Five sort keys with Likes first, each with its own arm in the GalleryModelSortType
        /// switch.
        /// </summary>
        public static readonly GalleryModelSortType[] GalleryModelSortTypeOrder =
        {
            GalleryModelSortType.Likes,
            GalleryModelSortType.Views,
            GalleryModelSortType.Downloads,
            GalleryModelSortType.RecentlyLiked,
            GalleryModelSortType.PublishDate,
        };

        /// <summary>
        /// SortOrder here is the aliased enum from Studio.NorveVik.Enums.Gallery. The list holds
        /// two entries, with Ascending first.
        /// </summary>
        public static readonly SortOrder[] SortOrderOrder =
        {
            SortOrder.Ascending,
            SortOrder.Descending
        };
        
        /// <summary>
        /// AnyTime comes first, then the time windows from shortest to longest.
        /// </summary>
        public static readonly GalleryPublishDateFilter[] PublishedFilterOrder =
        {
            GalleryPublishDateFilter.AnyTime,
            GalleryPublishDateFilter.Past24Hours,
            GalleryPublishDateFilter.PastWeek,
            GalleryPublishDateFilter.PastMonth
        };
        
        /// <summary>
        /// The alias pins MyModelPublishStatus to Script.DataModels. All comes first, then
        /// Unpublished and StudioGallery.
        /// </summary>
        public static readonly MyModelPublishStatus[] PublishStatusOrder =
        {
            MyModelPublishStatus.All,
            MyModelPublishStatus.Unpublished,
            MyModelPublishStatus.StudioGallery
        };

        /// <summary>
        /// Creation date comes before model name and modified date.
        /// </summary>
        public static readonly MyModelsSortType[] MyModelsSortTypeOrder =
        {
            MyModelsSortType.CreationDate,
            MyModelsSortType.ModelName,
            MyModelsSortType.ModifiedDate,
        };
        
        /// <summary>
        /// These labels are public const, so other assemblies that use them embed the text when
        /// they compile and keep the old wording until they are rebuilt.
        /// </summary>
        public const string VisibilityFilterAllDesignsDisplayName = "All creations";
        public const string VisibilityFilterForDisplayOnlyDisplayName = "For display only";
        public const string VisibilityFilterDownloadableDisplayName = "Downloadable";
        
        /// <summary>
        /// Likes is shown as "Total likes" rather than the bare enum name.
        /// </summary>
        public const string SortTypeLikesDisplayName = "Total likes";
        public const string SortTypeViewsDisplayName = "Views";
        public const string SortTypeDownloadsDisplayName = "Downloads";
        public const string SortTypeRecentlyLikedDisplayName = "Recently liked";
        public const string SortTypePublishDateDisplayName = "Publish date";
        
        public const string SortOrderAscendingDisplayName = "Ascending";
        public const string SortOrderDescendingDisplayName = "Descending";
        
        public const string PublishedFilterAnyTimeDisplayName = "Any time";
        public const string PublishedFilterPast24HoursDisplayName = "Past 24 hours";
        public const string PublishedFilterPastWeekDisplayName = "Past week";
        public const string PublishedFilterPastMonthDisplayName = "Past month";
        
        /// <summary>
        /// These labels differ from the enum names. Unpublished reads "Private" and StudioGallery
        /// reads "Published". All reads "All designs", unlike the visibility filter's "All
        /// creations".
        /// </summary>
        public const string PublishStatusAllDisplayName = "All designs";
        public const string PublishStatusUnpublishedDisplayName = "Private";
        public const string PublishStatusStudioGalleryDisplayName = "Published";
        
        public const string MyModelsSortTypeCreationDateDisplayName = "Creation date";
        public const string MyModelsSortTypeModelNameDisplayName = "Model name";
        public const string MyModelsSortTypeModifiedDateDisplayName = "Modified date";
        
        /// <summary>
        /// Values outside the mapped cases give an empty label rather than throwing.
        /// </summary>
        public static string ToDisplayName(this GalleryVisibilityFilter value) => value switch
        {
            GalleryVisibilityFilter.AllDesigns => VisibilityFilterAllDesignsDisplayName,
            GalleryVisibilityFilter.ForDisplayOnly => VisibilityFilterForDisplayOnlyDisplayName,
            GalleryVisibilityFilter.Downloadable => VisibilityFilterDownloadableDisplayName,
            _ => string.Empty
        };
        
        /// <summary>
        /// There is one arm per entry of GalleryModelSortTypeOrder. For example, RecentlyLiked
        /// gives "Recently liked", and any other value falls to the discard arm and returns an
        /// empty string.
        /// </summary>
        public static string ToDisplayName(this GalleryModelSortType value) => value switch
        {
            GalleryModelSortType.Likes => SortTypeLikesDisplayName,
            GalleryModelSortType.Views => SortTypeViewsDisplayName,
            GalleryModelSortType.Downloads => SortTypeDownloadsDisplayName,
            GalleryModelSortType.RecentlyLiked => SortTypeRecentlyLikedDisplayName,
            GalleryModelSortType.PublishDate => SortTypePublishDateDisplayName,
            _ => string.Empty
        };
        
        /// <summary>
        /// Any value other than Ascending or Descending, such as an integer cast to the enum,
        /// yields an empty label.
        /// </summary>
        public static string ToDisplayName(this SortOrder value) => value switch
        {
            SortOrder.Ascending => SortOrderAscendingDisplayName,
            SortOrder.Descending => SortOrderDescendingDisplayName,
            _ => string.Empty
        };
        
        /// <summary>
        /// Past24Hours maps to "Past 24 hours". The discard arm returns a result for every value
        /// the enum can hold, so the method never throws.
        /// </summary>
        public static string ToDisplayName(this GalleryPublishDateFilter value) => value switch
        {
            GalleryPublishDateFilter.AnyTime => PublishedFilterAnyTimeDisplayName,
            GalleryPublishDateFilter.Past24Hours => PublishedFilterPast24HoursDisplayName,
            GalleryPublishDateFilter.PastWeek => PublishedFilterPastWeekDisplayName,
            GalleryPublishDateFilter.PastMonth => PublishedFilterPastMonthDisplayName,
            _ => string.Empty
        };
        
        /// <summary>
        /// StudioGallery returns "Published", so the label does not name the gallery itself.
        /// </summary>
        public static string ToDisplayName(this MyModelPublishStatus value) => value switch
        {
            MyModelPublishStatus.All => PublishStatusAllDisplayName,
            MyModelPublishStatus.Unpublished => PublishStatusUnpublishedDisplayName,
            MyModelPublishStatus.StudioGallery => PublishStatusStudioGalleryDisplayName,
            _ => string.Empty
        };
        
        /// <summary>
        /// The three arms match MyModelsSortTypeOrder. When a sort is added, this switch and that
        /// array must both be updated.
        /// </summary>
        public static string ToDisplayName(this MyModelsSortType value) => value switch
        {
            MyModelsSortType.CreationDate => MyModelsSortTypeCreationDateDisplayName,
            MyModelsSortType.ModelName => MyModelsSortTypeModelNameDisplayName,
            MyModelsSortType.ModifiedDate => MyModelsSortTypeModifiedDateDisplayName,
            _ => string.Empty
        };
    }
}
