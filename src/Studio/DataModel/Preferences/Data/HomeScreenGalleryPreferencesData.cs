/*
 * Plain settable values of the home screen's gallery filters and sorting: a category name, sort
 * type and order, publish-date and visibility filters, and the my-models status filter and sort
 * type. The enums default to zero and the category name to null until set.
 */
using Studio.DataModel.BackendData;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.DataModel.Preferences.Data
{
    /// <summary>
    /// A snapshot of the values of HomeScreenGalleryPreferences, saved as one JSON text.
    /// </summary>
    public class HomeScreenGalleryPreferencesData
    {
        public string CategoryNameFilter { get; set; }
        public GalleryModelSortType SortType { get; set; }
        public SortOrder SortOrder { get; set; }
        public GalleryPublishDateFilter PublishDateFilter { get; set; }
        public GalleryVisibilityFilter VisibilityFilter { get; set; }
        public MyModelPublishStatus MyModelsPublishStatusFilter { get; set; }
        public MyModelsSortType MyModelsSortType { get; set; }
    }
}
