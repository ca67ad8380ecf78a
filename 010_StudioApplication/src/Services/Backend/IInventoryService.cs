using System;
using Cysharp.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using PriviNex.Studio.BFF;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.BFF.Model;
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
