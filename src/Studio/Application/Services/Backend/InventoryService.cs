/*
 * Fetches the fully broken-down inventory of an item from the item info API and caches the
 * resulting InventoryItem graph under keys made from item number and type. Concurrent requests for
 * one key share a single completion source, so only one download per key is started at a time, and
 * each CacheItem is locked while its fields change. One response describes the requested item and
 * every item nested in it, so the loader stores all of them and completes any pending requests for
 * those keys early. A failed download faults the waiting task and clears the pending source, so
 * the next request starts over.
 */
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
    public class InventoryService : IInventoryService
    {
        /// <summary>
        /// A finished InventoryItem, or an in-flight completion source with its token source; when
        /// both are null, nothing is loaded and no load is running.
        /// </summary>
        private class CacheItem
        {
            public UniTaskCompletionSource<InventoryItem> TaskCompletionSource { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; }
            public InventoryItem InventoryItem { get; set; }
        }

        private readonly IItemInfoAPI _infoAPI;
        private readonly ConcurrentDictionary<string, CacheItem> _cache = new ConcurrentDictionary<string, CacheItem>();

        public InventoryService(IItemInfoAPI infoAPI)
        {
            _infoAPI = infoAPI;
        }

        public UniTask<InventoryItem> GetInventoryAsync(string itemNumber, ItemType type)
        {
            string key = GetItemKey(itemNumber, type);

            // GetOrAdd hands every caller the same CacheItem for a key, and that instance then
            // serves as the lock object.
            CacheItem cacheItem = _cache.GetOrAdd(key, _ => new CacheItem());

            UniTaskCompletionSource<InventoryItem> completionSource;
            lock (cacheItem)
            {
                if (cacheItem.InventoryItem != null)
                {
                    // A cache hit returns an already-completed task without touching the API.
                    return UniTask.FromResult(cacheItem.InventoryItem);
                }
                
                // don't let multiple get inventory calls run simultaneously
                completionSource = cacheItem.TaskCompletionSource;
                if (completionSource == null)
                {
                    completionSource = new UniTaskCompletionSource<InventoryItem>();
                    cacheItem.TaskCompletionSource = completionSource;
                    cacheItem.CancellationTokenSource = new CancellationTokenSource();
                    // The load starts inside the lock, so a second caller for the same key sees
                    // the stored source and joins it instead of starting another download.
                    LoadItemInventoryIntoCacheAsync(itemNumber, type, cacheItem.CancellationTokenSource.Token, completionSource).Forget();
                }
            }

            return completionSource.Task;
        }

        private async UniTask LoadItemInventoryIntoCacheAsync(string itemNumber, ItemType type, CancellationToken cancellationToken, UniTaskCompletionSource<InventoryItem> taskCompletionSource)
        {
            // The key is recomputed so the failure path can find this request's cache entry.
            string key = GetItemKey(itemNumber, type);
            
            try
            {
                var response = await _infoAPI.GetInventoryAsync(
                    type.ToBFFItemType(),
                    itemNumber,
                    breakMinifigures: true,
                    breakParts: true,
                    breakSubsets: true,
                    includeVariants: true,
                    cancellationToken);
                response.EnsureSuccessStatusCode();
                
                // Two passes are used: the first creates every item without entries, and the
                // second links entries to those shared objects whatever their order in the
                // response. For example, a set listed before one of its parts still points at that
                // part's single InventoryItem.
                var allItems = new Dictionary<string, InventoryItem>();

                var originalItemFound = false;
                
                // first create and map all items
                foreach (var item in response.Data.Items)
                {
                    var itemType = item.ItemType!.Value.ToItemType();
                    var itemKey = GetItemKey(item.ItemNumber, itemType);
                    // If the response repeats a key, the later item replaces the earlier one.
                    allItems[itemKey] = MapInventoryWithoutItems(item);

                    if (item.ItemNumber == itemNumber && itemType == type)
                    {
                        originalItemFound = true;
                    }
                }

                // Thrown after the first pass, this reaches the general catch and faults the
                // caller's task.
                if (!originalItemFound)
                {
                    throw new StudioWebServiceException($"{type} {itemNumber} not found.");
                }

                // then go through the items and reference other, potentially subset input/output/alternate items that already exist
                foreach (var item in response.Data.Items)
                {
                    // This lookup cannot miss, because the first pass added a key for every item
                    // in the same list.
                    var currentItem = allItems[GetItemKey(item.ItemNumber, item.ItemType!.Value.ToItemType())];
                    
                    if (item.Entries != null && item.Entries.Count > 0)
                    {
                        currentItem.SubItems = new List<InventoryEntry>(item.Entries.Count);
                    
                        foreach (ItemInventoryEntryDTO entry in item.Entries)
                        {
                            currentItem.SubItems.Add(MapInventoryEntry(entry, allItems));
                        }
                    }
                }

                // Every item in the graph is published, including nested items and placeholders,
                // so later requests for them are served from cache.
                foreach (var pair in allItems)
                {
                    var key2 = pair.Key;
                    CacheItem cachedItem = _cache.GetOrAdd(key2, _ => new CacheItem());
                    lock (cachedItem)
                    {
                        // An existing InventoryItem is left in place, so objects already handed
                        // out stay the ones the cache returns.
                        if (cachedItem.InventoryItem != null)
                        {
                            continue;
                        }

                        // A pending request for this key, which can be another key's own download,
                        // is completed with this result. Its token is then cancelled, so that
                        // other loader ends in the empty OperationCanceledException catch.
                        if (cachedItem.TaskCompletionSource != null)
                        {
                            cachedItem.InventoryItem = pair.Value;
                            cachedItem.TaskCompletionSource.TrySetResult(pair.Value);
                            cachedItem.CancellationTokenSource.Cancel();
                            cachedItem.CancellationTokenSource.Dispose();
                            cachedItem.TaskCompletionSource = null;
                            cachedItem.CancellationTokenSource = null;
                        }
                        else
                        {
                            cachedItem.InventoryItem = pair.Value;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // noop
            }
            catch (Exception ex)
            {
                // Callers awaiting this download get the exception. The entry is cleared only if
                // it still holds this request's source, so a newer attempt is left alone, and the
                // next GetInventoryAsync call retries.
                taskCompletionSource.TrySetException(ex);

                if (_cache.TryGetValue(key, out CacheItem cacheItem))
                {
                    lock (cacheItem)
                    {
                        if (cacheItem.TaskCompletionSource == taskCompletionSource)
                        {
                            cacheItem.TaskCompletionSource = null;
                            cacheItem.CancellationTokenSource.Dispose();
                            cacheItem.CancellationTokenSource = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the number and the type's letter with a colon, so the same number under different
        /// item types gets separate cache entries.
        /// </summary>
        private static string GetItemKey(string itemNumber, ItemType type)
        {
            return itemNumber + ":" + type.Letter();
        }
        
        private static InventoryItem MapInventoryWithoutItems(ItemInventoryDTO item)
        {
            return new InventoryItem
            {
                ItemNumber = item.ItemNumber,
                ItemName = item.Name,
                ItemType = item.ItemType!.Value.ToItemType(),
            };
        }
        
        /// <summary>
        /// A null StickerVariants list stays null rather than becoming empty.
        /// </summary>
        private static InventoryEntry MapInventoryEntry(ItemInventoryEntryDTO item, Dictionary<string, InventoryItem> allItems)
        {
            return new InventoryEntry
            {
                Item = MapInventoryEntryVariant(item.Item, allItems),
                StickerVariants = item.StickerVariants?.ConvertAll(i => MapInventoryEntryVariant(i, allItems)),
            };
        }
        
        private static InventoryEntryVariant MapInventoryEntryVariant(ItemInventoryEntryVariantDTO item, Dictionary<string, InventoryItem> allItems)
        {
            var itemType = item.ItemType!.Value.ToItemType();
            var itemKey = GetItemKey(item.ItemNumber, itemType);
            // A referenced item missing from the response gets a placeholder without sub-items.
            // Adding it to allItems makes later references share it and lets the publish loop
            // cache it.
            if (!allItems.TryGetValue(itemKey, out InventoryItem inventoryItem))
            {
                // in case some worthwhile entries have been left out, be liberal about item types and don't throw
                inventoryItem = new InventoryItem
                {
                    ItemNumber = item.ItemNumber,
                    ItemName = item.Name,
                    ItemType = item.ItemType!.Value.ToItemType(),
                };
                allItems[itemKey] = inventoryItem;
            }
            return new InventoryEntryVariant
            {
                Item = inventoryItem,
                Quantity = item.Quantity,
                ExtraQuantity = item.ExtraQuantity,
                ColorId = item.ColorId,
            };
        }
    }
}
