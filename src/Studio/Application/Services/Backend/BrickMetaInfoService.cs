/*
 * Keeps an in-memory cache of per-item meta info (weight and available colors) and per-color price
 * info, filled lazily from files on disk and from batch API calls. Lookups return whatever is
 * cached right now and, when an entry is missing or stale, add the item number to a deduplicated
 * request queue guarded by a static lock. A polling loop started in Initialize drains these queues
 * while the PriviNex status check passes. It sends batch queries, merges the answers into the
 * shared dictionaries, fires BrickMetaInfoUpdatedSignal and queues the changed entries for a
 * background writer that saves one JSON file per item. LoadAllMetaInfoAsync works with a single
 * file that holds the whole meta dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.Application.Mapping;
using Studio.Application.Signals;
using Studio.Application.Utility;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services.Backend
{
    public class BrickMetaInfoService : IBrickMetaInfoService, IInitializable, IDisposable
    {
        /// <summary>
        /// Pairs an item number with the meta info object to save under that name. BrickMetaInfo is
        /// a reference type, so the writer serializes the object as it is when dequeued, not when
        /// it was queued.
        /// </summary>
        private readonly struct MetaInfoQueueItem
        {
            public readonly string ItemNo;
            public readonly BrickMetaInfo MetaInfo;

            public MetaInfoQueueItem(string itemNo, BrickMetaInfo metaInfo)
            {
                MetaInfo = metaInfo;
                ItemNo = itemNo;
            }
        }

        /// <summary>
        /// The per-item files are written into this same folder, named by item number with no
        /// extension, next to the aggregate file.
        /// </summary>
        public const string BLBrickMetaInfoFolderName = "BLBrickMetaInfoV2";
        public const string AllBLBrickMetaInfoFileName = "BLBrickMetaInfo.dat";

        /// <summary>
        /// These locks are static, so they are shared by all instances. The meta lock guards the
        /// meta queue, its set and its waiting list; the price lock guards the price versions of
        /// these. UpdateMetaInfo takes the meta lock and then the price lock inside it, so any code
        /// that holds both must take them in that order.
        /// </summary>
        private static readonly object s_SyncRootMetaInfo = new object();
        private static readonly object s_SyncRootPrice = new object();

        /// <summary>
        /// There are separate guards for meta and price requests, so throttling one kind of request
        /// for an item does not block the other kind. Each Enqueue method asks its guard only after
        /// the duplicate checks pass.
        /// </summary>
        private readonly APICallSurgeGuardUtility _apiCallSurgeGuard;
        private readonly APICallSurgeGuardUtility _apiCallSurgeGuardPrice;
        private readonly string _cachedBLBrickMetaInfoDirectory;
        private readonly string _cachedBLBrickMetaInfoFilePath;
        private readonly IPriceGuideAPI _priceGuideAPI;
        private readonly IItemInfoAPI _itemInfoAPI;
        private readonly IPartInfoService _partIdInfoManager;
        private readonly ICurrencyInfoService _currencyInfoService;
        private readonly IThirdPartyServicesStatusService _thirdPartyServicesStatusService;
        private readonly IFileSystemService _fileSystemService;
        /// <summary>
        /// The BrickColorInfo objects here are the same objects held in each meta info's
        /// AvailableColors. Setting PriceInfo through this dictionary therefore also changes the
        /// meta info that is later written to that item's file.
        /// </summary>
        private readonly Dictionary<(string, int), BrickColorInfo> _blBrickColorInfoDic = new();
        private readonly Dictionary<string, BrickMetaInfo> _blBrickMetaInfoDic = new();
        /// <summary>
        /// These lists hold item numbers only while a batch is being assembled, so Enqueue rejects
        /// them during that window. They are cleared as soon as the batch call has started.
        /// </summary>
        private readonly List<string> _responseWaitingListMeta = new();
        private readonly List<string> _responseWaitingListPrice = new();
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Each queue and its set are kept in step: every enqueue adds to both and every dequeue
        /// removes from both. The queue keeps FIFO order and the set gives a cheap duplicate check.
        /// </summary>
        private readonly Queue<string> _updateWaitingQueueMetaInfo = new();
        private readonly Queue<string> _updateWaitingQueuePrice = new();
        private readonly HashSet<string> _updateWaitingSetMetaInfo = new();
        private readonly HashSet<string> _updateWaitingSetPrice = new();
        /// <summary>
        /// This source is created in Initialize, so Dispose uses null-conditional calls in case
        /// Initialize never ran.
        /// </summary>
        private CancellationTokenSource _updateBrickMetaInfoCancellationTokenSource;
        /// <summary>
        /// A concurrent queue is used because producers run on the UniTask context while the writer
        /// loop runs on a separate task.
        /// </summary>
        private readonly ConcurrentQueue<MetaInfoQueueItem> _metaInfoToWriteToDisk = new();
        private readonly CancellationTokenSource _threadCancellationTokenSource = new();

        /// <summary>
        /// Total is 2 while the local file is read, then becomes the count of known item numbers
        /// while downloading.
        /// </summary>
        public BasicProgressData LoadAllMetaInfoProgressData { get; } = new BasicProgressData(0, 0, "");
        public bool IsLoadingAllMetaInfo { get; private set; }

        public BrickMetaInfoService(
            StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory,
            IPartInfoService partIdInfoManager,
            IPriceGuideAPI priceGuideAPI,
            IItemInfoAPI itemInfoAPI,
            ICurrencyInfoService currencyInfoService,
            IThirdPartyServicesStatusService thirdPartyServicesStatusService,
            IFileSystemService fileSystemService,
            SignalBus signalBus
        )
        {
            _partIdInfoManager = partIdInfoManager;
            _apiCallSurgeGuard = new APICallSurgeGuardUtility(30);
            _apiCallSurgeGuardPrice = new APICallSurgeGuardUtility(30);
            _priceGuideAPI = priceGuideAPI;
            _itemInfoAPI = itemInfoAPI;
            _fileSystemService = fileSystemService;
            _signalBus = signalBus;
            _cachedBLBrickMetaInfoDirectory =
                Path.Combine(cachedApplicationDataDirectory.Path, BLBrickMetaInfoFolderName);
            _cachedBLBrickMetaInfoFilePath = Path.Combine(_cachedBLBrickMetaInfoDirectory, AllBLBrickMetaInfoFileName);
            _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
            _currencyInfoService = currencyInfoService;

            // The static Instance is visible from construction, before Initialize runs, and
            // Dispose resets it to null.
            IBrickMetaInfoService.Instance = this;
        }

        public void Initialize()
        {
            _updateBrickMetaInfoCancellationTokenSource = new CancellationTokenSource();
            // Forget starts the polling loop without awaiting it. It keeps running until the token
            // is cancelled.
            UpdateBrickInfoProcessAsync(_updateBrickMetaInfoCancellationTokenSource.Token).Forget();

            var token = _threadCancellationTokenSource.Token;
            // The lambda returns a Task, so StartNew wraps it. Only the code before the first
            // await runs on the thread that StartNew starts; later iterations continue on the
            // default scheduler.
            Task.Factory.StartNew(
                () => WriteQueuedMetaInfoFilesToDisk(token),
                token,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default);
        }

        public void Dispose()
        {
            _updateBrickMetaInfoCancellationTokenSource?.Cancel();
            _updateBrickMetaInfoCancellationTokenSource?.Dispose();

            // The writer stops at its next cancellation check or delay. Entries still in the queue
            // at that point are not written.
            _threadCancellationTokenSource?.Cancel();
            _threadCancellationTokenSource?.Dispose();

            IBrickMetaInfoService.Instance = null;
        }

        public async UniTask LoadAllMetaInfoAsync()
        {
            IsLoadingAllMetaInfo = true;

            LoadAllMetaInfoProgressData.Text = "Loading available bricks info...";
            LoadAllMetaInfoProgressData.ProgressValue = 0;
            LoadAllMetaInfoProgressData.Total = 2;

            // Yields once before the synchronous file read, so the caller can see the progress
            // values above before the blocking work starts.
            await UniTask.Yield();

            LoadAllMetaInfoFromLocalCache();
            LoadAllMetaInfoProgressData.ProgressValue = 1;

            // Polls once per second. Each AllMetaInfoAreLoaded call also queues every missing
            // item, and the polling loop fetches them in batches of 100.
            if (await _thirdPartyServicesStatusService.IsPriviNexServiceAvailableAsync())
            {
                int prevLoadedCount = 0;
                int retryCnt = 0;
                bool isMetaInfoUpdated = false;
                int numOfMetaFromCachedFile = _blBrickMetaInfoDic.Count;
                while (!AllMetaInfoAreLoaded(out int loadedCount, out int totalCount))
                {
                    isMetaInfoUpdated = true;
                    LoadAllMetaInfoProgressData.Text = "Download available bricks info...";
                    LoadAllMetaInfoProgressData.ProgressValue = loadedCount;
                    LoadAllMetaInfoProgressData.Total = totalCount;

                    // retryCnt counts consecutive checks with no progress. Example: loaded goes
                    // 0→500 (retry 0), then stays 500 on the next checks (retry 1…11). The twelfth
                    // check with no change gives 11 > 10, which logs the exception and stops
                    // waiting after about 11 seconds.
                    if (prevLoadedCount == loadedCount)
                        retryCnt++;
                    else
                        retryCnt = 0;

                    if (retryCnt > 10)
                    {
                        Debug.LogException(new Exception(
                            $"Failed to load all meta info. LocalCache: {numOfMetaFromCachedFile}, Loaded: {loadedCount}, Total: {totalCount}"));
                        break;
                    }

                    prevLoadedCount = loadedCount;

                    await UniTask.Delay(1000);
                }

                // The whole in-memory dictionary is saved, including any placeholder entries
                // stored after failed batch requests. It is only saved when at least one item was
                // missing.
                if (isMetaInfoUpdated)
                    SaveAllMetaInfoToLocalCache();
            }

            // This marks the progress as complete even when the loop gave up early.
            LoadAllMetaInfoProgressData.ProgressValue = LoadAllMetaInfoProgressData.Total;
            IsLoadingAllMetaInfo = false;
        }

        /// <summary>
        /// Skips empty item numbers and those starting with "-", which also excludes them from both
        /// counts. An empty known list gives 0/0 and true. Each item that is not loaded gets queued
        /// as a side effect.
        /// </summary>
        public bool AllMetaInfoAreLoaded(out int loadedCount, out int totalCount)
        {
            var result = true;
            loadedCount = totalCount = 0;
            foreach (var itemNo in _partIdInfoManager.GetKnownBLItemNos())
            {
                if (string.IsNullOrEmpty(itemNo) || itemNo.StartsWith("-"))
                    continue;

                totalCount++;
                if (!IsBrickMetaInfoLoaded(itemNo))
                    result = false;
                else
                    loadedCount++;
            }

            return result;
        }

        public bool IsBrickMetaInfoLoaded(string blItemNo)
        {
            // An empty item number counts as loaded, so it never blocks AllMetaInfoAreLoaded.
            if (string.IsNullOrEmpty(blItemNo))
                return true;

            // An entry flagged IsNeedToUpdate counts as not loaded and is queued again.
            if (_blBrickMetaInfoDic.TryGetValue(blItemNo, out BrickMetaInfo brickMetaInfo)
                && !brickMetaInfo.IsNeedToUpdate)
            {
                return true;
            }

            EnqueueBrickMetaInfoRequest(blItemNo);
            return false;
        }

        /// <summary>
        /// Never waits for the API. It returns the cached entry, even a stale one, and queues a
        /// refresh when the entry is missing or flagged. Keys are lower-cased, so "3001A" and
        /// "3001a" share one entry.
        /// </summary>
        public BrickMetaInfo GetMetaInfo(string blItemNo)
        {
            if (string.IsNullOrEmpty(blItemNo) || blItemNo.StartsWith('-'))
                return null;

            blItemNo = blItemNo.ToLower();

            var metaInfo = _blBrickMetaInfoDic.GetValueOrDefault(blItemNo);
            if (metaInfo == null || metaInfo.IsNeedToUpdate)
                EnqueueBrickMetaInfoRequest(blItemNo);
            return metaInfo;
        }

        public double GetWeight(string blItemNo)
        {
            // ToLower runs before GetMetaInfo's own checks, so a null item number throws here.
            // Callers must pass a non-null value.
            blItemNo = blItemNo.ToLower();
            var metaInfo = GetMetaInfo(blItemNo);
            // A weight of 0 is returned both when no meta info is cached yet and as a fallback
            // value.
            if (metaInfo != null)
                return metaInfo.Weight;

            Debug.LogWarning("Could not get meta info mass for BLItemNumber " + blItemNo);
            return 0;
        }

        /// <summary>
        /// Lookup order: the color dictionary, then the meta info, then the item's file on disk,
        /// and last a queued price request. The key uses blItemNo exactly as passed;
        /// GetBLBrickPriceInfo lower-cases it first.
        /// </summary>
        public BrickColorInfo GetColorInfo(string blItemNo, int colorId)
        {
            var key = GenerateKeyForColorInfo(blItemNo, colorId);
            if (_blBrickColorInfoDic.TryGetValue(key, out var colorInfo))
                return colorInfo;

            var metaInfo = GetMetaInfo(blItemNo);
            if (metaInfo == null)
                return null;

            if (TryLoadBrickPriceMetaInfoFromLocal(blItemNo, metaInfo)
                && _blBrickColorInfoDic.TryGetValue(key, out colorInfo))
            {
                return colorInfo;
            }

            // The first call seeds the dictionary from AvailableColors but still returns null.
            // Example: ("3001", 5) with cached meta info and no file returns null; the next call
            // finds the seeded entry at the first lookup.
            EnqueuePriceInfoRequest(blItemNo);
            if (metaInfo.AvailableColors == null)
                return null;

            foreach (var color in metaInfo.AvailableColors)
                _blBrickColorInfoDic[GenerateKeyForColorInfo(blItemNo, color.ColorId)] = color;

            return null;
        }

        /// <summary>
        /// A price is returned only when it exists, is in the current default currency code and is
        /// not flagged IsNeedUpdate. Example: a cached "EUR" price after the default changed to
        /// "GBP" returns null and queues a refresh.
        /// </summary>
        public BrickPriceInfo GetBLBrickPriceInfo(string blItemNo, int colorId)
        {
            blItemNo = blItemNo.ToLower();

            var colorInfo = GetColorInfo(blItemNo, colorId);
            if (colorInfo == null)
                return null;

            if (colorInfo.PriceInfo == null)
            {
                var metaInfo = GetMetaInfo(blItemNo);
                if (metaInfo != null)
                    TryLoadBrickPriceMetaInfoFromLocal(blItemNo, metaInfo);
            }

            if (colorInfo.PriceInfo?.Currency == null
                || !colorInfo.PriceInfo.Currency.Equals(_currencyInfoService.DefaultCurrency.Code)
                || colorInfo.PriceInfo.IsNeedUpdate)
            {
                EnqueuePriceInfoRequest(blItemNo);
                colorInfo = null;
            }

            return colorInfo?.PriceInfo;
        }

        /// <summary>
        /// The tuple compares strings exactly, so keys that differ in case are separate entries.
        /// </summary>
        private static (string, int) GenerateKeyForColorInfo(string blItemNo, int colorId) =>
            (blItemNo, colorId);

        private void SaveAllMetaInfoToLocalCache()
        {
            var serializedAllMetaInfo = JsonConvert.SerializeObject(_blBrickMetaInfoDic);
            _fileSystemService.CreateDirectory(_cachedBLBrickMetaInfoDirectory);
            _fileSystemService.WriteAllText(_cachedBLBrickMetaInfoFilePath, serializedAllMetaInfo);
        }

        /// <summary>
        /// Returns false when the file is missing, cannot be parsed or holds JSON null. Entries
        /// with null values are logged and skipped. TryAdd lets entries already in memory win over
        /// the file. The color dictionary is not filled here; GetColorInfo seeds it later from
        /// AvailableColors.
        /// </summary>
        private bool LoadAllMetaInfoFromLocalCache()
        {
            if (!_fileSystemService.FileExists(_cachedBLBrickMetaInfoFilePath))
                return false;

            var fileContent = _fileSystemService.ReadAllText(_cachedBLBrickMetaInfoFilePath);
            Dictionary<string, BrickMetaInfo> deserializedMetaInfo;
            try
            {
                deserializedMetaInfo =
                    JsonConvert.DeserializeObject<Dictionary<string, BrickMetaInfo>>(fileContent);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }

            // An empty file or a JSON null gives no dictionary, read as no cache at all.
            if (deserializedMetaInfo == null)
                return false;

            foreach (var (blItemNo, metaInfo) in deserializedMetaInfo)
            {
                if (metaInfo == null)
                    Debug.LogError("BLBrickMetaInfoManager: Loaded meta info is null for BLItemNo: " + blItemNo);
                else
                {
                    // AvailableColors is made non-null for later code. Color id 0 is dropped, as
                    // it is for API responses and per-item files.
                    metaInfo.AvailableColors ??= Array.Empty<BrickColorInfo>();
                    var availableColors = metaInfo.AvailableColors;
                    if (availableColors.Any(colorInfo => colorInfo.ColorId == 0))
                        metaInfo.AvailableColors = availableColors.Where(info => info.ColorId != 0).ToArray();

                    _blBrickMetaInfoDic.TryAdd(blItemNo, metaInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the per-item file written by the background writer. Returns false for a missing
        /// file, no colors, only color 0, or any exception. On success it replaces the color
        /// dictionary entries and the meta info's AvailableColors with the file's objects, which
        /// carry the saved PriceInfo. The file's weight is not copied.
        /// </summary>
        private bool TryLoadBrickPriceMetaInfoFromLocal(string blItemNo, BrickMetaInfo metaInfo)
        {
            string fileContent = "";
            try
            {
                var locallyCachedItemPath = Path.Combine(_cachedBLBrickMetaInfoDirectory, blItemNo);
                if (!_fileSystemService.FileExists(locallyCachedItemPath))
                    return false;

                fileContent = _fileSystemService.ReadAllText(locallyCachedItemPath);
                var deserializedMetaInfo = JsonConvert.DeserializeObject<BrickMetaInfo>(fileContent);
                var availableColors = deserializedMetaInfo?.AvailableColors;
                if (availableColors == null)
                {
                    Debug.LogWarning("BLItemNo: " + blItemNo +
                                     " locally cached Brick Meta Info was serialized with no Available Colors.");
                    return false;
                }

                if (availableColors.Any(colorInfo => colorInfo.ColorId == 0))
                    deserializedMetaInfo.AvailableColors =
                        availableColors.Where(info => info.ColorId != 0).ToArray();

                if (deserializedMetaInfo.AvailableColors.Length == 0)
                    return false;

                foreach (var color in deserializedMetaInfo.AvailableColors)
                    _blBrickColorInfoDic[GenerateKeyForColorInfo(blItemNo, color.ColorId)] = color;
                metaInfo.AvailableColors = deserializedMetaInfo.AvailableColors;
            }
            catch (Exception exception)
            {
                // Logs the raw file content before the exception, to show what failed to parse.
                Debug.Log(fileContent);
                Debug.LogException(exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Polls every 100 ms while the queue is empty and writes one file per dequeued item; a
        /// later write for the same item overwrites the earlier one. Other errors are logged and
        /// the loop goes on; cancellation is rethrown and ends the task.
        /// </summary>
        private async Task WriteQueuedMetaInfoFilesToDisk(CancellationToken cancellationToken)
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    MetaInfoQueueItem metaInfoDequeued;
                    while (!_metaInfoToWriteToDisk.TryDequeue(out metaInfoDequeued))
                        await Task.Delay(100, cancellationToken);

                    UpdateCachedLocalFile(metaInfoDequeued.ItemNo, metaInfoDequeued.MetaInfo);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Debug.LogException(
                        new Exception("Error writing meta info to disk",
                            exception));
                }
            }
        }

        private void UpdateCachedLocalFile(string itemNo, BrickMetaInfo metaInfo)
        {
            // The directory is created before every write, so a directory removed at runtime is
            // recreated.
            _fileSystemService.CreateDirectory(_cachedBLBrickMetaInfoDirectory);
            string path = Path.Combine(_cachedBLBrickMetaInfoDirectory, itemNo);
            string serializedMetaInfo = JsonConvert.SerializeObject(metaInfo);
            _fileSystemService.WriteAllText(path, serializedMetaInfo);
        }

        /// <summary>
        /// Builds one query entry per item and nonzero color, skipping items with no meta info or
        /// colors. Example: "3001" with colors 5 and 11 gives two entries. The loop returns early
        /// when nothing is left to query.
        /// </summary>
        private async UniTaskVoid UpdateBrickPriceInfoAsync(List<string> blItemNoList)
        {
            var itemIDs = new List<ItemIDWithColorDTO>();
            foreach (var blItemNo in blItemNoList)
            {
                var metaInfo = GetMetaInfo(blItemNo);
                if (metaInfo?.AvailableColors == null)
                    continue;
                foreach (var colorInfo in metaInfo.AvailableColors)
                {
                    if (colorInfo.ColorId != 0)
                        itemIDs.Add(new ItemIDWithColorDTO(ItemTypeDTO.P, blItemNo, colorInfo.ColorId));
                }
            }

            if (itemIDs.Count == 0)
                return;

            VATTypeDTO vatType;
            // NOK, GBP and EUR map to their VAT types. Any other code, such as USD, uses None.
            switch (_currencyInfoService.DefaultCurrency.Code)
            {
                case "NOK":
                    vatType = VATTypeDTO.NO;
                    break;
                case "GBP":
                    vatType = VATTypeDTO.GB;
                    break;
                case "EUR":
                    vatType = VATTypeDTO.EU;
                    break;
                default:
                    vatType = VATTypeDTO.None;
                    break;
            }

            var priceGuideBatchQuery = new PriceGuideBatchQueryDTO(itemIDs, vatType);

            var priceGuideResponse = await _priceGuideAPI.PostBatchPriceGuideQueryAsync(priceGuideBatchQuery);
            if (!priceGuideResponse.StatusCodeIsOk)
            {
                Debug.LogWarning($"Batch price guide fetch failed with status code {priceGuideResponse.StatusCode}.");
                return;
            }

            // Prices are tagged with the current currency code, which GetBLBrickPriceInfo compares
            // against later. Response pairs with no dictionary entry are ignored.
            foreach (var priceGuideItem in priceGuideResponse.Data.Items)
            {
                var displayInfo = priceGuideItem.MapToDataModel(_currencyInfoService.DefaultCurrency.Code);
                var itemIDColor = GenerateKeyForColorInfo(priceGuideItem.ItemNumber.ToLower(), priceGuideItem.ColorId);
                if (_blBrickColorInfoDic.TryGetValue(itemIDColor, out var colorInfo))
                    colorInfo.PriceInfo = displayInfo;
            }

            // The whole requested list is queued for disk and signalled with isPrice true,
            // including items that returned no price.
            foreach (var id in blItemNoList)
            {
                _metaInfoToWriteToDisk.Enqueue(new MetaInfoQueueItem(id, _blBrickMetaInfoDic[id]));
                NotifyMetaInfoModifiedToModel(id, isPrice: true);
            }
        }

        /// <summary>
        /// Runs a pass every 30 ms. It waits an extra 100 ms when both queues are empty. Errors
        /// from UpdateMetaInfo are logged so the loop survives; cancellation during a delay ends
        /// it.
        /// </summary>
        private async UniTaskVoid UpdateBrickInfoProcessAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await UniTask.Delay(30, cancellationToken: cancellationToken);
                if (!await IsNorveVikOnlineAsync())
                {
                    // Wait longer to avoid spamming server status check during maintenance periods
                    await UniTask.Delay(1000, cancellationToken: cancellationToken);
                    continue;
                }

                if (_updateWaitingQueueMetaInfo.Count == 0 && _updateWaitingQueuePrice.Count == 0)
                {
                    await UniTask.Delay(100, cancellationToken: cancellationToken);
                    continue;
                }

                try
                {
                    UpdateMetaInfo(cancellationToken);
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception);
                }
            }
        }

        /// <summary>
        /// Treats an exception from the status check as offline, so the polling loop keeps running.
        /// </summary>
        private async UniTask<bool> IsNorveVikOnlineAsync()
        {
            try
            {
                return await _thirdPartyServicesStatusService.IsPriviNexServiceAvailableAsync();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// Each pass takes up to 100 meta requests in FIFO order. Example: 250 queued items go out
        /// as 100, 100 and then 50 over three passes. Removing them from the set lets them be
        /// queued again while their batch is in flight. All pending price requests go out in one
        /// batch.
        /// </summary>
        private void UpdateMetaInfo(CancellationToken cancellationToken)
        {
            lock (s_SyncRootMetaInfo)
            {
                var requestItems = new HashSet<string>();

                _responseWaitingListMeta.Clear();
                for (int i = 0; i < 100 && _updateWaitingQueueMetaInfo.Count != 0; i++)
                {
                    var itemNo = _updateWaitingQueueMetaInfo.Dequeue();
                    _updateWaitingSetMetaInfo.Remove(itemNo);
                    _responseWaitingListMeta.Add(itemNo);
                }

                foreach (var itemNo in _responseWaitingListMeta)
                    requestItems.Add(itemNo);

                if (requestItems.Count != 0)
                    UpdateBrickMetaInfoAsync(requestItems, cancellationToken).Forget();

                _responseWaitingListMeta.Clear();

                var pricesToUpdate = _updateWaitingQueuePrice.Count;
                if (pricesToUpdate != 0)
                {
                    _responseWaitingListPrice.Clear();
                    lock (s_SyncRootPrice)
                    {
                        while (_updateWaitingQueuePrice.Count != 0)
                        {
                            var itemNo = _updateWaitingQueuePrice.Dequeue();
                            _updateWaitingSetPrice.Remove(itemNo);
                            _responseWaitingListPrice.Add(itemNo);
                        }
                    }

                    // The list is copied because the async method reads it again after its await,
                    // and the shared list is cleared on the next line.
                    UpdateBrickPriceInfoAsync(new List<string>(_responseWaitingListPrice)).Forget();
                    _responseWaitingListPrice.Clear();
                }

                requestItems.Clear();
            }
        }

        /// <summary>
        /// Uses a case-insensitive dictionary so response item numbers match requests in any case.
        /// Existing objects flagged for update are reused, so references held elsewhere see the new
        /// values.
        /// </summary>
        private async UniTaskVoid UpdateBrickMetaInfoAsync(HashSet<string> blItemNos,
            CancellationToken cancellationToken)
        {
            var itemNoToMetaInfo = new Dictionary<string, BrickMetaInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (string itemNo in blItemNos)
            {
                if (!_blBrickMetaInfoDic.TryGetValue(itemNo, out BrickMetaInfo metaInfo))
                    itemNoToMetaInfo.Add(itemNo, new BrickMetaInfo());
                else if (metaInfo.IsNeedToUpdate)
                    itemNoToMetaInfo.Add(itemNo, metaInfo);
            }

            if (itemNoToMetaInfo.Count == 0)
                return;

            var apiItems = ConvertMetaInfoToItemRequests(itemNoToMetaInfo);
            APIResponse<MetaInfoBatchResponseDTO> metaInfoBatchResponse =
                await _itemInfoAPI.PostBatchMetaInfoQueryAsync(new ItemIDsBatchQueryDTO(apiItems), cancellationToken);
            // On failure or an empty response, placeholders are stored only for items not yet
            // cached, so an existing flagged entry is kept.
            if (metaInfoBatchResponse == null || !metaInfoBatchResponse.StatusCodeIsOk ||
                metaInfoBatchResponse.Data?.Items is not { Count: > 0 })
            {
                foreach (var itemNo in itemNoToMetaInfo.Keys.Where(itemNo =>
                             !_blBrickMetaInfoDic.ContainsKey(itemNo)))
                {
                    _blBrickMetaInfoDic[itemNo] = itemNoToMetaInfo[itemNo];
                }

                return;
            }

            foreach (ItemMetaInfoDTO item in metaInfoBatchResponse.Data.Items)
            {
                if (string.IsNullOrEmpty(item?.ItemNumber)) continue;

                var metaInfo = itemNoToMetaInfo[item.ItemNumber.ToLower()];
                metaInfo.Weight = item.Weight;

                var colors = item.Colors;
                if (colors == null)
                    metaInfo.AvailableColors = Array.Empty<BrickColorInfo>();
                else
                {
                    // RemoveAll changes the response list in place so color id 0 never reaches the
                    // cache.
                    colors.RemoveAll(i => i.ColorId == 0);
                    metaInfo.AvailableColors = new BrickColorInfo[colors.Count];
                    for (int index = 0; index < colors.Count; index++)
                    {
                        var colorInfo = new BrickColorInfo { ColorId = colors[index].ColorId };
                        metaInfo.AvailableColors[index] = colorInfo;
                        (string, int) key = GenerateKeyForColorInfo(item.ItemNumber, colorInfo.ColorId);
                        _blBrickColorInfoDic[key] = colorInfo;
                    }
                }

                // Stored under the response's item number. The loop below also stores every
                // requested key, so items the API did not return still get their placeholder.
                _blBrickMetaInfoDic[item.ItemNumber] = metaInfo;
                NotifyMetaInfoModifiedToModel(item.ItemNumber);
                _metaInfoToWriteToDisk.Enqueue(new MetaInfoQueueItem(item.ItemNumber, metaInfo));
            }

            foreach (var kv in itemNoToMetaInfo)
                _blBrickMetaInfoDic[kv.Key] = kv.Value;
        }

        /// <summary>
        /// Every request uses item type P. LastUpdatedTime is stamped at request time, before any
        /// response, and this includes new placeholder entries.
        /// </summary>
        private List<ItemIDDTO> ConvertMetaInfoToItemRequests(Dictionary<string, BrickMetaInfo> itemNoToMetaInfo)
        {
            var result = new List<ItemIDDTO>(itemNoToMetaInfo.Count);
            foreach (var (itemNo, metaInfo) in itemNoToMetaInfo)
            {
                metaInfo.LastUpdatedTime = DateTime.Now;
                result.Add(new ItemIDDTO(ItemTypeDTO.P, itemNo));
            }

            return result;
        }

        /// <summary>
        /// A request is skipped when the item is already queued, is in the batch being assembled,
        /// or the surge guard is not ready for it.
        /// </summary>
        private void EnqueueBrickMetaInfoRequest(string blItemNo)
        {
            lock (s_SyncRootMetaInfo)
            {
                if (!_updateWaitingSetMetaInfo.Contains(blItemNo)
                    && !_responseWaitingListMeta.Contains(blItemNo)
                    && _apiCallSurgeGuard.IsReadyToCall(blItemNo))
                {
                    _updateWaitingQueueMetaInfo.Enqueue(blItemNo);
                    _updateWaitingSetMetaInfo.Add(blItemNo);
                }
            }
        }

        private void EnqueuePriceInfoRequest(string blItemNo)
        {
            lock (s_SyncRootPrice)
            {
                if (!_updateWaitingSetPrice.Contains(blItemNo)
                    && !_responseWaitingListPrice.Contains(blItemNo)
                    && _apiCallSurgeGuardPrice.IsReadyToCall(blItemNo))
                {
                    _updateWaitingQueuePrice.Enqueue(blItemNo);
                    _updateWaitingSetPrice.Add(blItemNo);
                }
            }
        }

        /// <summary>
        /// Meta updates fire with isPrice false and price updates with true, so listeners can tell
        /// the two apart.
        /// </summary>
        private void NotifyMetaInfoModifiedToModel(string blItemNo, bool isPrice = false)
        {
            _signalBus.Fire(new BrickMetaInfoUpdatedSignal(blItemNo, isPrice));
        }

        /// <summary>
        /// Only the two dictionaries are cleared; the queues and files on disk stay. Later lookups
        /// queue requests again and can reload prices from the per-item files.
        /// </summary>
        public void ClearAllMetaInfo()
        {
            _blBrickMetaInfoDic.Clear();
            _blBrickColorInfoDic.Clear();
        }
    }
}
