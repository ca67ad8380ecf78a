/*
 * Drives the set details tab of the home screen: given a set, it clears the view, shows the basic
 * fields, fetches the set's inventory and then fills in content counts, box data, images,
 * instruction links and a sorted part list. The async loads share one cancellation source, which
 * is replaced on each new load, so work for a set that is no longer shown stops writing to the
 * view. The part list is filled on demand: the view's list calls the bind and unbind callbacks by
 * index, and `_partViewComponents` tracks which part is bound to which item so late thumbnail
 * downloads can find their target. Button handlers read `SetInfo` and import or open catalog
 * links, so `LoadLEGOSetDetailsAsync` must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using ItemType = Script.DataModels.ItemType;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class HomeScreenLEGOSetDetailsTabPresenter : IHomeScreenLEGOSetDetailsTabPresenter, ITabListener
    {
        /// <summary>
        /// Options for the content counts: minifigs, missing parts and sprue parts are broken down
        /// recursively, sets are kept as items, stickers are counted and extra parts are left out.
        /// </summary>
        private static readonly LEGOSetPartOutOptions s_PartOutOptionsForContentStats = new LEGOSetPartOutOptions()
        {
            MinifigHandling = LEGOSetPartOutHandling.PartOutRecursively,
            SetHandling = LEGOSetPartOutHandling.Include,
            MissingPartsHandling = LEGOSetPartOutHandling.PartOutRecursively,
            SpruePartHandling = LEGOSetPartOutHandling.PartOutRecursively,
            IncludeStickers = true,
            IncludeExtraParts = false,
        };

        /// <summary>
        /// Options for the visible part list: every kind of item is kept as it appears rather than
        /// broken down, stickers are left out but sticker variants are kept, and extra parts are
        /// excluded.
        /// </summary>
        private static readonly LEGOSetPartOutOptions s_PartOutOptionsForPartList = new LEGOSetPartOutOptions()
        {
            MinifigHandling = LEGOSetPartOutHandling.Include,
            SetHandling = LEGOSetPartOutHandling.Include,
            MissingPartsHandling = LEGOSetPartOutHandling.Include,
            SpruePartHandling = LEGOSetPartOutHandling.Include,
            IncludeStickers = false,
            IncludeExtraParts = false,
            IncludeStickerVariants = true,
        };

        private readonly IHomeScreenPresenter _homeScreenPresenter;
        private readonly IHomeScreenLEGOSetDetailsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly IInventoryService _inventoryService;
        private readonly ILEGOSetImportService _setImportService;
        private readonly IPartInfoService _partInfoMapper;
        private readonly IExternalLinksService _externalLinksService;
        private readonly ILinkHandler _linkHandler;

        /// <summary>
        /// Maps each part entry to the list item currently showing it, so a thumbnail that finishes
        /// downloading can update the right item; entries are removed on unbind and the map is
        /// cleared whenever the list is rebuilt.
        /// </summary>
        private readonly Dictionary<LEGOSetPartInfo, ILEGOSetPartListItemViewComponent> _partViewComponents =
            new Dictionary<LEGOSetPartInfo, ILEGOSetPartListItemViewComponent>();

        /// <summary>
        /// One source per call to LoadLEGOSetDetailsAsync; it is cancelled and disposed when the
        /// next call starts.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Sorted part entries behind the list's indices; assigned by CreateParts once the
        /// inventory has arrived.
        /// </summary>
        private List<LEGOSetPartInfo> _parts;

        public LEGOSetInfo SetInfo { get; private set; }

        /// <summary>
        /// In each template {0} is the base URL from the external links service and {1} is the set
        /// number or year; for a base "B" and set "1234-1" this gives "B?S=1234-1".
        /// </summary>
        public const string SetCatalogPageLinkTemplate = "{0}?S={1}";
        public const string YearReleasedSearchLinkTemplate = "{0}?itemYear={1}&catType=S";
        public const string ContentsSearchLinkSetsTemplate = "{0}?S={1}&viewItemType=S";
        public const string ContentsSearchLinkPartsTemplate = "{0}?S={1}&viewItemType=P";
        public const string ContentsSearchLinkMinifiguresTemplate = "{0}?S={1}&viewItemType=M";

        public HomeScreenLEGOSetDetailsTabPresenter(
            IHomeScreenPresenter homeScreenPresenter,
            IHomeScreenLEGOSetDetailsTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache,
            ILEGOSetInfoService setInfoService,
            IInventoryService inventoryService,
            ILEGOSetImportService setImportService,
            IPartInfoService partInfoMapper,
            IExternalLinksService externalLinksService,
            ILinkHandler linkHandler)
        {
            _homeScreenPresenter = homeScreenPresenter;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            _setInfoService = setInfoService;
            _inventoryService = inventoryService;
            _setImportService = setImportService;
            _partInfoMapper = partInfoMapper;
            _externalLinksService = externalLinksService;
            _linkHandler = linkHandler;

            // The import handlers discard the returned task with Forget; ImportSetAsync catches
            // and logs its own failures.
            _viewComponent.ImportAsPartsButtonClicked += () => { ImportSetAsync(false).Forget(); };
            _viewComponent.ImportAsPaletteButtonClicked += () => { ImportSetAsync(true).Forget(); };
            _viewComponent.OpenInCatalogButtonClicked += HandleViewInCatalogButtonClicked;
            _viewComponent.ViewByYearButtonClicked += HandleViewByYearButtonClicked;
            _viewComponent.ViewContainedSetsButtonClicked += HandleViewContainedSetsButtonClicked;
            _viewComponent.ViewContainedPartsButtonClicked += HandleViewContainedPartsButtonClicked;
            _viewComponent.ViewContainedMinifiguresButtonClicked += HandleViewContainedMinifiguresButtonClicked;

            // The part list asks for item contents through these callbacks with an index into
            // `_parts`.
            _viewComponent.PartList.BindAction = BindPartListItem;
            _viewComponent.PartList.UnbindAction = UnbindPartListItem;
        }

        /// <summary>
        /// Tab activation needs no work here; all loading is started by LoadLEGOSetDetailsAsync.
        /// </summary>
        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        /// <summary>
        /// Resets the view for a new set, waits only for the inventory, then starts the remaining
        /// loads without awaiting them.
        /// </summary>
        public async UniTask LoadLEGOSetDetailsAsync(LEGOSetInfo setInfo)
        {
            // Cancelling the previous source stops its pending loads; the local `cts` is kept so
            // the check after the await refers to this call even if a newer call replaces the
            // field.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            var cts = _cancellationTokenSource = new CancellationTokenSource();

            // Old instruction links, parts and slides are cleared first so nothing from the
            // previous set stays visible while the new data loads.
            _viewComponent.InstructionLinkList.ClearItems();
            _viewComponent.PartList.Clear();
            _viewComponent.ModelImageSlideShow.Slides = null;

            SetInfo = setInfo;
            _viewComponent.Data = new IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData()
            {
                Name = setInfo.SetName,
                SetNumber = setInfo.SetNumber,
                YearReleased = setInfo.ReleaseYear,
            };

            var inventory = await _inventoryService.GetInventoryAsync(setInfo.SetNumber, ItemType.LEGOSet);
            // A newer call started while the inventory was being fetched, so this one stops before
            // touching the view.
            if (cts.IsCancellationRequested)
                return;
            // Content counts and the part list are built synchronously from the inventory;
            // physical data, images and instructions load in the background under the same token.
            LoadSetContents(inventory);
            LoadSetPhysicalDataAsync(cts.Token).Forget();
            LoadSetImagesAsync(setInfo, cts.Token).Forget();
            LoadSetInstructionsAsync(setInfo.SetNumber, cts.Token).Forget();
            LoadParts(inventory, cts.Token);
        }

        /// <summary>
        /// Looks up the base URL for the key, logs an error and returns if there is none, otherwise
        /// formats the template with the base URL and argument and opens the result.
        /// </summary>
        private void HandleCatalogLink(string format, ExternalLinkKeyEnum urlKey, string arg)
        {
            if (!_externalLinksService.TryGetExternalLink(urlKey, out var baseUrl))
            {
                Debug.LogError($"Failed to get external link for key {urlKey}");
                return;
            }

            var link = string.Format(format, baseUrl, arg);
            _linkHandler.OpenLink(link);
        }

        private void HandleViewInCatalogButtonClicked()
        {
            HandleCatalogLink(
                SetCatalogPageLinkTemplate,
                ExternalLinkKeyEnum.SetCatalogItemPage,
                arg: SetInfo.SetNumber
            );
        }

        private void HandleViewByYearButtonClicked()
        {
            HandleCatalogLink(
                YearReleasedSearchLinkTemplate,
                ExternalLinkKeyEnum.SetsByYearSearchPageBaseURL,
                arg: SetInfo.ReleaseYear.ToString()
            );
        }

        /// <summary>
        /// The sets, parts and minifigures handlers share one base URL key and differ only in the
        /// viewItemType code of their template.
        /// </summary>
        private void HandleViewContainedSetsButtonClicked()
        {
            HandleCatalogLink(
                ContentsSearchLinkSetsTemplate,
                ExternalLinkKeyEnum.SetsContainedSearchPageBaseURL,
                arg: SetInfo.SetNumber
            );
        }

        private void HandleViewContainedPartsButtonClicked()
        {
            HandleCatalogLink(
                ContentsSearchLinkPartsTemplate,
                ExternalLinkKeyEnum.SetsContainedSearchPageBaseURL,
                arg: SetInfo.SetNumber
            );
        }

        private void HandleViewContainedMinifiguresButtonClicked()
        {
            HandleCatalogLink(
                ContentsSearchLinkMinifiguresTemplate,
                ExternalLinkKeyEnum.SetsContainedSearchPageBaseURL,
                arg: SetInfo.SetNumber
            );
        }

        /// <summary>
        /// Picks the importer by interface: the palette importer when asPalette is true, otherwise
        /// the loose-parts importer.
        /// </summary>
        private async UniTaskVoid ImportSetAsync(bool asPalette)
        {
            try
            {
                var desiredImporter = asPalette ? typeof(ILEGOSetImportMethodPalette) : typeof(ILEGOSetImportMethodLooseParts);
                var importers = await _setImportService.GetImportMethodsAsync(SetInfo);

                // First throws when no import method matches the wanted interface; the catch below
                // logs it like any other failure.
                var importer = importers.First(m => desiredImporter.IsInstanceOfType(m));
                // The callback given to the import creates a new file and then waits one frame
                // before returning.
                await _setImportService.ImportInteractivelyAsync(SetInfo, importer, null, async () =>
                {
                    await _homeScreenPresenter.CreateNewFile();
                    await UniTask.Yield(); // Wait a frame to give it a chance to reload everything.
                });
            }
            catch (Exception e)
            {
                // The set number is read from the view data, which LoadLEGOSetDetailsAsync set
                // from the same set.
                Debug.LogError("Failed to import LEGO Set: " + _viewComponent.Data.SetNumber);
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Sums TotalQuantity per item type over the enumerated inventory; for example two part
        /// results with quantities 3 and 5 give PartCount 8, and any other item type is only
        /// logged.
        /// </summary>
        private void LoadSetContents(InventoryItem inventory)
        {
            var setTotalCount = 0;
            var partTotalCount = 0;
            var minifigTotalCount = 0;
            foreach (var result in LEGOSetUtility.EnumerateInventory(inventory, s_PartOutOptionsForContentStats, _partInfoMapper))
            {
                switch (result.Item.Item.ItemType)
                {
                    case ItemType.LEGOSet:
                        setTotalCount += result.TotalQuantity;
                        break;
                    case ItemType.Part:
                        partTotalCount += result.TotalQuantity;
                        break;
                    case ItemType.Minifig:
                        minifigTotalCount += result.TotalQuantity;
                        break;
                    default:
                        Debug.LogWarning(
                            $"Encountered unexpected item type {result.Item.Item.ItemType} when enumerating set contents.");
                        break;
                }
            }

            // The view data is copied, changed and assigned back, as in every loader here, so the
            // change goes through the Data setter and fields written by other loads are kept.
            var data = _viewComponent.Data;
            data.SetCount = setTotalCount;
            data.PartCount = partTotalCount;
            data.MinifigureCount = minifigTotalCount;
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Asks for one set, so only the first result is read; the box weight becomes grams and
        /// width, height and length become the vector's x, y and z.
        /// </summary>
        private async UniTask LoadSetPhysicalDataAsync(CancellationToken cancellationToken)
        {
            var weights = await _setInfoService.GetSetPhysicalInfoAsync(new[] { SetInfo.SetNumber }, cancellationToken);
            var data = _viewComponent.Data;
            data.Name = SetInfo.SetName;
            data.WeightInGrams = (float) weights[0].BoxWeight;
            data.DimensionsInCm = new Vector3(
                    (float) weights[0].BoxWidth,
                    (float) weights[0].BoxHeight,
                    (float) weights[0].BoxLength);
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Import is enabled only when the part list has at least one lot.
        /// </summary>
        private void LoadParts(InventoryItem inventory, CancellationToken cancellationToken)
        {
            var data = _viewComponent.Data;
            CreateParts(inventory, out var lotCount, out var lotCountMissing, cancellationToken);
            data.TotalLotCount = lotCount;
            data.LotCountNotInStudio = lotCountMissing;
            data.EnableImport = lotCount > 0;
            _viewComponent.Data = data;
        }

        /// <summary>
        /// A null result shows an empty slide show; otherwise three slots (main, box, instruction
        /// image) download in parallel and empty slots are dropped at the end.
        /// </summary>
        private async UniTask LoadSetImagesAsync(LEGOSetInfo info, CancellationToken cancellationToken)
        {
            var images = await _setInfoService.GetSetImagesAsync(info.SetNumber, cancellationToken);
            if (images == null)
            {
                _viewComponent.ModelImageSlideShow.Slides = Array.Empty<ImageSlideData>();
                return;
            }

            // Three empty slides are set first so each download can fill its own index with
            // SetSlideData as soon as it arrives.
            _viewComponent.ModelImageSlideShow.Slides = new ImageSlideData[3];
            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = 0;

            List<ImageSlideData> slides = new()
            {
                new(),
                new(),
                new(),
            };

            await UniTask.WhenAll(
                LoadSingleSetImageAsync(images.MainImageURL, slides, 0, cancellationToken),
                LoadSingleSetImageAsync(images.BoxImageURL, slides, 1, cancellationToken),
                LoadSingleSetImageAsync(images.InstructionImageURL, slides, 2, cancellationToken)
            );

            // Slots whose download gave no texture are removed; if the box image fails, for
            // example, the final show holds two slides, main then instruction.
            slides.RemoveAll(s => s.Texture == null);
            _viewComponent.ModelImageSlideShow.Slides = slides.ToArray();
        }

        /// <summary>
        /// Writes one downloaded texture into its slot and into the view at the same index.
        /// </summary>
        private async UniTask LoadSingleSetImageAsync(string imageUrl, List<ImageSlideData> slides, int index,
            CancellationToken token)
        {
            var texture = await _textureCache.GetOrDownload(imageUrl);
            // TaskCanceledException is an OperationCanceledException, so the surrounding WhenAll
            // ends as cancelled and the final slide assignment for a stale set never runs.
            if (token.IsCancellationRequested)
                throw new TaskCanceledException();

            if (texture == null)
                return;

            var slideData = new ImageSlideData()
            {
                Texture = texture
            };
            slides[index] = slideData;
            _viewComponent.ModelImageSlideShow.SetSlideData(index, slideData);
        }

        /// <summary>
        /// Adds one clickable item per instruction file with an empty image, loads its cover in the
        /// background, and opens the file URL on click after marking the item as not current.
        /// </summary>
        private async UniTask LoadSetInstructionsAsync(string setNumber, CancellationToken cancellationToken)
        {
            var instructions = await _setInfoService.GetBuildingInstructionsAsync(setNumber, cancellationToken);
            if (instructions == null)
                return;

            foreach (var file in instructions)
            {
                var viewComponent = _viewComponent.InstructionLinkList.CreateItem(new ImageSlideData());
                LoadInstructionImage(viewComponent, file.CoverUrl, cancellationToken).Forget();
                viewComponent.Clicked += () =>
                {
                    viewComponent.IsCurrent = false;
                    _linkHandler.OpenLink(file.FileUrl);
                };
            }
        }

        /// <summary>
        /// Assigns the cover texture to the item even when the download returned null.
        /// </summary>
        private async UniTask LoadInstructionImage(
            IImageSlideViewComponent viewComponent,
            string imageUrl,
            CancellationToken cancellationToken)
        {
            var texture = await _textureCache.GetOrDownload(imageUrl);
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            viewComponent.Data = new ImageSlideData() { Texture = texture };
        }

        /// <summary>
        /// Rebuilds `_parts` from the flattened inventory, sorts it, resizes and refreshes the
        /// list, and counts lots.
        /// </summary>
        private void CreateParts(InventoryItem inventory, out int lotCount, out int lotCountMissing,
            CancellationToken cancellationToken)
        {
            lotCount = 0;
            lotCountMissing = 0;

            _parts = new List<LEGOSetPartInfo>(_setInfoService.FlattenInventory(inventory, s_PartOutOptionsForPartList));

            foreach (var partInfo in _parts)
            {
                // The colour name, when present, is put before the description; "Red" and "Brick 2
                // x 4" become "Red Brick 2 x 4".
                partInfo.PartDescription = string.IsNullOrEmpty(partInfo.ColorName) ? partInfo.PartDescription : partInfo.ColorName + " " + partInfo.PartDescription;
            }

            // Parts without an LDraw number sort before those with one, and each group is ordered
            // by description with an ordinal comparison, so uppercase letters sort before
            // lowercase.
            _parts.Sort(static (p1, p2) =>
            {
                var p1HasLDrawNumber = !string.IsNullOrEmpty(p1.LDrawItemNumber);
                var p2HasLDrawNumber = !string.IsNullOrEmpty(p2.LDrawItemNumber);
                if (p1HasLDrawNumber && !p2HasLDrawNumber)
                    return 1;

                if (!p1HasLDrawNumber && p2HasLDrawNumber)
                    return -1;

                return string.Compare(p1.PartDescription, p2.PartDescription, StringComparison.Ordinal);
            });

            // The map is cleared before the refresh because its entries point at items bound to
            // the previous list.
            _partViewComponents.Clear();
            _viewComponent.PartList.ItemCount = _parts.Count;
            _viewComponent.PartList.Refresh();

            // Each entry counts as one lot, and it is missing from Studio when it has no LDraw
            // number or a negative LDraw colour ID; ten entries with two such gaps give 10 lots
            // and 2 missing.
            foreach (var part in _parts)
            {
                var existsInStudio = !string.IsNullOrEmpty(part.LDrawItemNumber) && part.LDrawColorID >= 0;
                lotCount++;
                if (!existsInStudio)
                    lotCountMissing++;
            }
        }

        /// <summary>
        /// Ignores indices outside `_parts`, records the item for this part, and fills it at once,
        /// using a cached thumbnail when one exists.
        /// </summary>
        private void BindPartListItem(ILEGOSetPartListItemViewComponent viewComponent, int index)
        {
            if (index < 0 || index >= _parts.Count)
                return;

            var partInfo = _parts[index];
            _partViewComponents[partInfo] = viewComponent;

            var data = new ILEGOSetPartListItemViewComponent.InitializationData()
            {
                PartNumber = partInfo.BLItemNumber,
                PartName = partInfo.PartDescription,
                BLColorID = partInfo.BLColorID,
                Quantity = partInfo.Quantity,
                ExistsInStudio = !string.IsNullOrEmpty(partInfo.LDrawItemNumber) &&
                                 partInfo.LDrawColorID >= 0,
                CatalogURL = partInfo.CatalogURL,
            };

            // If the part image is cached, use it.
            if (_textureCache.TryGetFromCache(partInfo.ImageURL, out var cachedTexture))
            {
                data.Thumbnail = cachedTexture;
            }

            viewComponent.Data = data;

            // Without a cached thumbnail the image loads under the current token, so starting
            // another set cancels it.
            if (data.Thumbnail == null)
                LoadPartImage(partInfo, _cancellationTokenSource.Token).Forget();
        }

        /// <summary>
        /// Removing the entry makes a pending thumbnail load for this part skip the update instead
        /// of writing into a recycled item.
        /// </summary>
        private void UnbindPartListItem(ILEGOSetPartListItemViewComponent viewComponent, int index)
        {
            if (index < 0 || index >= _parts.Count)
                return;

            var partInfo = _parts[index];
            _partViewComponents.Remove(partInfo);
        }

        /// <summary>
        /// Downloads the part image and, if the part is still bound to an item, sets that item's
        /// thumbnail through a copy of its data.
        /// </summary>
        private async UniTask LoadPartImage(LEGOSetPartInfo partInfo, CancellationToken cancellationToken)
        {
            var texture = await _textureCache.GetOrDownload(partInfo.ImageURL);
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();

            if (!_partViewComponents.TryGetValue(partInfo, out var viewComponent))
                return;

            var data = viewComponent.Data;
            data.Thumbnail = texture;
            viewComponent.Data = data;
        }
    }
}
