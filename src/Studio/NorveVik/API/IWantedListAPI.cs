using Cysharp.Threading.Tasks;
using Studio.NorveVik.API.Enums.Wanted;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Wanted;

namespace Studio.NorveVik.API
{
	public interface IWantedListAPI
	{
		/// <summary>
		/// Search wanted lists based on the specified filters and sorting options.
		/// </summary>
		/// <param name="itemFilters">Filter options for wanted items search.</param>
		/// <param name="sortType">Sorting type for the search results.</param>
		/// <param name="sortOrder">Sort order (ascending or descending).</param>
		/// <param name="page">Page number for pagination.</param>
		/// <param name="pageSize">Number of items per page.</param>
		/// <returns>An awaitable task containing the search results.</returns>
		UniTask<WantedSearchResult> SearchWantedListsAsync(WantedItemFilters itemFilters, WantedItemSortType sortType = WantedItemSortType.ItemName, SortOrder sortOrder = SortOrder.Ascending, int page = 1, int pageSize = 25);
		
		/// <summary>
		/// Search wanted lists with store information based on the specified filters and sorting options.
		/// </summary>
		/// <param name="itemFilters">Filter options for wanted items search.</param>
		/// <param name="sortType">Sorting type for the search results.</param>
		/// <param name="sortOrder">Sort order (ascending or descending).</param>
		/// <param name="page">Page number for pagination.</param>
		/// <param name="pageSize">Number of items per page.</param>
		/// <param name="storeFilters">Filter options for store search.</param>
		/// <param name="storeSortType">Sorting type for store results.</param>
		/// <returns>An awaitable task containing the search results with store information.</returns>
		UniTask<WantedSearchResult> SearchWantedListsWithStoresAsync(
			WantedItemFilters itemFilters, 
			WantedItemSortType sortType = WantedItemSortType.ItemName, 
			SortOrder sortOrder = SortOrder.Ascending, 
			int page = 1, 
			int pageSize = 25,
			WantedStoreFilters? storeFilters = null,
			WantedStoreSortType storeSortType = WantedStoreSortType.StoreName);
	}
}
