/*
 * Explicit numeric sort keys, one through ten, for ordering wanted-item search results.
 */
namespace Studio.NorveVik.API.Enums.Wanted
{
	public enum WantedItemSortType
	{
		ItemName = 1,
		ItemNumber = 2,
		Condition = 3,
		ColorAndItemName = 4,
		ColorAndItemNumber = 5,
		MaxPrice = 6,
		WantedQuantity = 7,
		HaveQuantity = 8,
		Newest = 9,
		Remarks = 10,
	}
}
