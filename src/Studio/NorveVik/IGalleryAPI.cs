/*
 * Declares the gallery operations. These cover paged model searches with sort, publish-time,
 * visibility and category filters, the user's own and liked models, model detail and liking, file
 * download, session id retrieval and activity-based model lists.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums.Gallery;

using Studio.NorveVik.Models.Gallery;

namespace Studio.NorveVik
{
    public interface IGalleryAPI
    {
        /// <summary>
        /// Takes several page numbers in one call and returns one model list per int key. The
        /// defaults sort by likes in descending order and keep downloadable staff picks from any
        /// time, with no text filter.
        /// </summary>
        UniTask<Dictionary<int, UserModelList>> GetModelListAsync(List<int> pageNumList, int pageSize,
            SortType sortType = SortType.Likes, SortOrder sortOrder = SortOrder.Descending,
            PublishedFilter publishedFilter = PublishedFilter.AnyTime,
            VisibilityFilter visibilityFilter = VisibilityFilter.Downloadable,
            CategoryFilter categoryFilter = CategoryFilter.StaffPicks, string textFilter = "", int idUser = 0);

        UniTask<UserModelList> GetUsersLikedModelListAsync(int pageNum, int pageSize,
            SortType sortType = SortType.Likes, SortOrder sortOrder = SortOrder.Descending,
            PublishedFilter publishedFilter = PublishedFilter.AnyTime,
            VisibilityFilter visibilityFilter = VisibilityFilter.Downloadable,
            CategoryFilter categoryFilter = CategoryFilter.StaffPicks, string textFilter = "", int idUser = 0);

        UniTask<UserModelList> GetMyModelListAsync(MyModelsSortType sortType, SortOrder sortOrder, PublishStatus publishStatus);

        UniTask<UserModelDetail> GetModelDetailAsync(int idModel, bool incrementBackendViewCount = true);
        UniTask<bool> UpdateModelsLoggedInUserLikedAsync(UserModelList modelList);
        UniTask<bool> ToggleLikeAsync(int idModel);
        UniTask<bool> DownloadIOFileAsync(int idModel, string outputPath, System.IProgress<float> progressReporter = null);
        /// <summary>
        /// currentSessionId defaults to null, so an id can be requested without one already in
        /// hand.
        /// </summary>
        UniTask<string> GetSessionIdAsync(string currentSessionId = null);
        UniTask<List<GalleryActivity>> GetCurrentAndPastActivities();
        UniTask<UserModelList> GetModelsForActivity(int id,
            PublishedFilter publishedFilter = PublishedFilter.AnyTime,
            SortType sortType = SortType.Likes, SortOrder sortOrder = SortOrder.Descending, string textFilter = "");
    }
}
