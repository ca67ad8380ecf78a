/*
 * Takes a count and awaitably returns a read-only list of colored catalog items.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Catalog;

namespace Studio.NorveVik.API
{
	public interface IRecommendationAPI
	{
		UniTask<IReadOnlyList<CatalogItemWithColor>> GetMostWantedSetsAsync(int count);
	}
}
