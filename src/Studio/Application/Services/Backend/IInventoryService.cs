using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using ItemType = Script.DataModels.ItemType;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Gets the inventory (part list) of a catalog item.
    /// </summary>
    public interface IInventoryService
    {
        UniTask<InventoryItem> GetInventoryAsync(string itemNumber, ItemType type);
    }
}
