using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Catalog;

namespace Studio.NorveVik.API
{
	public interface IItemRelationshipAPI
	{
		/// <summary>
		/// Get Item Relationships between Items.
		/// </summary>
		/// <param name="items">Items to search for relationship.</param>
		/// <param name="relationshipTypes">Relationship types</param>
		/// <returns>An awaitable task containing the list of item relationship found for each requested item.</returns>
		UniTask<ItemRelationshipList[]> GetItemRelationshipsAsync(ItemRequest[] items, ItemRelationshipType[] relationshipTypes);
	}
}
