/*
 * Sort keys, numbered one through eight, for the store side of wanted-list searches.
 */
namespace Studio.NorveVik.API.Enums.Wanted
{
	public enum WantedStoreSortType
	{
		StoreName = 1,
		CountryIdAscending = 2,
		CountryIdDescending = 3,
		QuantityAscending = 4,
		QuantityDescending = 5,
		PriceAscendingAndQuantityDescending = 6,
		PriceDescending = 7,
		PriceAscending = 8,
	}
}
