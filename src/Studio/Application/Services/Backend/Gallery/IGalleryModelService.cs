/*
 * Declares the gallery model operations the application uses: paged lists of all, staff-picked,
 * liked and own models, like lookups and changes, details, marking a model viewed and downloading
 * to a path. Every call is asynchronous through UniTask and takes an optional cancellation token
 * last. The list queries share paging arguments and filter defaults. Given only a page and a page
 * size, they ask for models sorted by likes in descending order, limited to legally usable ones,
 * with no date or category filter and no search text.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using UnityEngine;
using MyModelPublishStatus = Script.DataModels.MyModelPublishStatus;
using MyModelsSortType = Script.DataModels.MyModelsSortType;
using SortOrder = Studio.NorveVik.Enums.Gallery.SortOrder;

namespace Studio.Application.Services.Backend.Gallery
{
    /// <summary>
    /// Reads and updates the gallery models (all, staff picks, the user's liked and own models) and downloads them.
    /// </summary>
    public interface IGalleryModelService
    {
        UniTask<PagedResult<GalleryModel>> GetModelsAsync(int page, int pageSize, GalleryModelSortType sortType = GalleryModelSortType.ByLike, SortOrder sortOrder = SortOrder.Desc, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.None, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.LegallyUsableOnly, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.None, string searchText = "", CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same arguments as GetModelsAsync except the category filter, which this list
        /// has no parameter for.
        /// </summary>
        UniTask<PagedResult<GalleryModel>> GetStaffPickedModelsAsync(int page, int pageSize, GalleryModelSortType sortType = GalleryModelSortType.ByLike, SortOrder sortOrder = SortOrder.Desc, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.None, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.LegallyUsableOnly, string searchText = "", CancellationToken cancellationToken = default);
        /// <summary>
        /// Asks about several models at once and answers with a flag array for the given id list.
        /// </summary>
        UniTask<bool[]> AreLikedAsync(List<int> modelIds, CancellationToken cancellationToken = default);
        /// <summary>
        /// The publish date filter comes before the sort type here, unlike GetModelsAsync.
        /// Positional arguments copied from that call would land in the wrong parameters; named
        /// arguments avoid this.
        /// </summary>
        UniTask<PagedResult<GalleryModel>> GetMyLikedModelsAsync(int page, int pageSize, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.None, GalleryModelSortType sortType = GalleryModelSortType.ByLike, SortOrder sortOrder = SortOrder.Desc, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.LegallyUsableOnly, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.None, string searchText = "", CancellationToken cancellationToken = default);
        UniTask UpdateLikeAsync(int modelId, bool newLikeStatus, CancellationToken cancellationToken = default);
        /// <summary>
        /// Own models use their own sort and publish-status enums, taken through the aliases at the
        /// top. They have no visibility, date, category or search filter, and by default are sorted
        /// by created date, descending.
        /// </summary>
        UniTask<PagedResult<GalleryModel>> GetMyModelsAsync(int page, int pageSize, MyModelsSortType sortType = MyModelsSortType.SortByCreatedDate, SortOrder sortOrder = SortOrder.Desc, MyModelPublishStatus publishStatus = MyModelPublishStatus.None, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns no value, so callers learn the outcome only from the task completing or
        /// faulting.
        /// </summary>
        UniTask DownloadModelAsync(int modelId, string path, CancellationToken cancellationToken = default);
        UniTask<GalleryModelDetails> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default);
        UniTask ViewGalleryModelAsync(int modelId, CancellationToken cancellationToken = default);
    }
}
