using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Studio.Application.Mapping;

namespace Studio.Application.Services.Backend.Gallery
{
    /// <summary>
    /// This concrete implementation represents an individual gallery category or subcategory.
    /// A category encapsulates a specific <see cref="GalleryCategoryFilter"/> (e.g., Space, Staff Picks) 
    /// and an associated <see cref="IGalleryModelService"/>. Its primary responsibility is delegating 
    /// requests to that service, forwarding pagination arguments and appending the adapted category filter.
    /// This decoupling prevents the underlying model service from needing to understand category enum dependencies.
    /// </summary>
    public class DefaultGalleryCategory : IGalleryCategory
    {
        public string Name { get; }

        private readonly GalleryCategoryFilter _categoryFilter;
        private readonly IGalleryModelService _galleryModelService;

        /// <summary>
        /// The display name is fixed when the category is built, so later changes to the filter's
        /// display mapping do not affect existing instances.
        /// </summary>
        public DefaultGalleryCategory(
            GalleryCategoryFilter categoryFilter,
            IGalleryModelService galleryModelService)
        {
            Name = categoryFilter.GetDisplayName();
            _categoryFilter = categoryFilter;
            _galleryModelService = galleryModelService;
        }

        /// <inheritdoc/>
        public async UniTask<GalleryModelQueryResult> GetModelsAsync(int page, int pageSize, GalleryModelQueryParameters param)
        {
            // Each query passes on all of the caller's parameters unchanged. Only the category
            // filter comes from this instance.
            PagedResult<GalleryModel> models = await _galleryModelService.GetModelsAsync(
                page, pageSize, param.SortType, param.SortOrder, param.PublishDateFilter, param.VisibilityFilter, _categoryFilter, param.TextFilter);

            // The paged result is re-wrapped, and the total count covers every page, not just the
            // items in this page. A failed request gives no result, which is an empty page.
            return new GalleryModelQueryResult
            {
                Results = models?.Items,
                TotalResults = models?.TotalCount ?? 0
            };
        }
    }
}
