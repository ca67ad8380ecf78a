/*
 * Drives the dialog where the user approves replacements for set parts that could not be matched
 * directly. Initialize shows notes for undetermined parts and for sticker sheets that cannot be
 * replaced. It then fetches replacement options for all missing parts in the background and
 * creates one row presenter and view per part. Each row starts with a saved preference, otherwise
 * the first suggestion, otherwise the skip marker. Later row changes go through
 * HandleReplacementUpdate, which stores the choice as a preference and in _selectedReplacements.
 * Submitting turns that map into part infos keyed by the missing part's item number, stops pending
 * work, raises Submitted and closes the view. Cancelling stops the work and raises Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.DataModel.BackendData;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.SubComponents.LEGOSetImporter;
using UnityEngine;
using Zenject;
using Assert = NUnit.Framework.Assert;
using Debug = UnityEngine.Debug;
using ItemType = Script.DataModels.ItemType;

namespace Studio.Presentation.UI.Presenters.LEGOSetImporter
{
    /// <summary>
    /// Logic component to handle the List of parts with an assumed replacement that require approval from the User.
    /// </summary>
    public class LEGOSetPartReplacePresenter : ILEGOSetPartReplacePresenter
    {
        /// <summary>
        /// Keys are the missing parts' BLItemNumber values; each value describes the chosen
        /// replacement, with the quantity and colours taken from the missing part.
        /// </summary>
        public event Action<Dictionary<string, LEGOSetPartInfo>> Submitted;
        public event Action Cancelled;
        /// <summary>
        /// Filled in the same order as the missing parts once the options arrive; it stays empty
        /// while loading.
        /// </summary>
        public List<IReplacementItemPresenter> ReplacePartItemControllers { get; } = new List<IReplacementItemPresenter>();

        private const string k_DefaultNoDescription = "No description available.";

        /// <summary>
        /// Placeholders are the part-image base URL, the colour code for the preview and the part
        /// ID.
        /// </summary>
        public const string ImageURLFormat = "{0}/PN/{1}/{2}.png";
        /// <summary>
        /// Placeholders are the catalog base URL and the item number, passed as the P query
        /// parameter.
        /// </summary>
        public const string PriviNexURLToItemFormat = "{0}?P={1}";
        
        /// <summary>
        /// Cancels the list fill started in Initialize. Submitting disposes it, and _ctsDisposed
        /// then keeps later cancels from touching the disposed source.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        private bool _ctsDisposed;
        private readonly IReadOnlyList<LEGOSetPartInfo> _missingParts;
        private readonly IPartReplacementService _partReplacementService;
        private readonly IReplacementItemPresenter.Factory _replacementItemControllerFactory;
        private readonly ILEGOSetPartReplacementPreferences _replacementPreferences;
        private readonly IExternalLinksService _externalLinksService;
        private readonly ILinkHandler _linkHandler;
        private readonly IWebCache<Texture2D> _webTextureCache;
        private readonly Studio.Presentation.Utility.IThumbnailGenerator _thumbnailGenerator;
        private readonly string _cachedImageBaseUrl;
        private readonly string _cachedCatalogBaseUrl;
        private readonly IReadOnlyList<string> _stickerSheetsNotReplaceable;
        private readonly ILEGOSetPartReplaceView _viewComponent;
        /// <summary>
        /// Holds one entry per missing part after the fill completes;
        /// PartItemData.SkipReplacingPart as the value means the part is left unreplaced.
        /// </summary>
        private readonly Dictionary<LEGOSetPartInfo, PartItemData> _selectedReplacements = new Dictionary<LEGOSetPartInfo, PartItemData>();

        /// <summary>
        /// Null part or sticker lists become empty read-only lists, so later code enumerates them
        /// without null checks. The view is created and subscribed here, before Initialize runs.
        /// The two base URLs are looked up once and cached without checking whether the lookup
        /// succeeded.
        /// </summary>
        public LEGOSetPartReplacePresenter(
            #nullable enable
            IReadOnlyList<LEGOSetPartInfo>? missingParts,
            IReadOnlyList<string>? stickerSheetsNotReplaceable,
            #nullable disable
            IPartReplacementService partReplacementService, 
            ILEGOSetPartReplacementPreferences replacementPreferences, 
            IReplacementItemPresenter.Factory replacementItemControllerFactory,
            ILEGOSetPartReplaceView.Factory viewComponentFactory,
            IExternalLinksService externalLinksService, 
            ILinkHandler linkHandler, 
            IWebCache<Texture2D> webTextureCache, 
            Studio.Presentation.Utility.IThumbnailGenerator thumbnailGenerator)
        {
            _missingParts = missingParts ?? new List<LEGOSetPartInfo>().AsReadOnly();
            _stickerSheetsNotReplaceable = stickerSheetsNotReplaceable ?? new List<string>().AsReadOnly();

            _partReplacementService = partReplacementService;
            _replacementPreferences = replacementPreferences;
            _externalLinksService = externalLinksService;
            _linkHandler = linkHandler;
            _webTextureCache = webTextureCache;
            _thumbnailGenerator = thumbnailGenerator;
            _replacementItemControllerFactory = replacementItemControllerFactory;
            _viewComponent = viewComponentFactory.Create();
            _viewComponent.Cancelled += OnCancelled;
            _viewComponent.ReplacePartsButtonPressed += OnReplacePartsButtonPressed;
            _viewComponent.UndeterminedPartsInfoButtonPressed += HandleUndeterminedPartsInfoButtonPressed;
            _viewComponent.ViewStickerPartButtonPressed += HandleViewStickerPartButtonPressed;
            _cts = new CancellationTokenSource();

            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BRICKFUND_SET_IMPORTER_LEGO_PART_FINDER_BASE_URL, out _cachedImageBaseUrl);
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BRICKFUND_SET_IMPORTER_LEGO_CATALOG_BASE_URL, out _cachedCatalogBaseUrl);
        }

        /// <summary>
        /// The fill is started with Forget and not awaited, so Initialize returns while the options
        /// are still being fetched.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            if (_missingParts.Any(x => x.IsUndetermined))
            {
                _viewComponent.DisplayUndeterminedTypePartsNote();
            }

            HandleStickersSheetsNotImported(_stickerSheetsNotReplaceable);
            FillListAsync(_missingParts, _cts.Token).Forget();
        }

        private async UniTaskVoid FillListAsync(IReadOnlyList<LEGOSetPartInfo> missingParts, CancellationToken cancellationToken)
        {
            // The service returns one option list per missing part, in the same order; index i
            // pairs part and options, so the assert rejects any count mismatch.
            PartReplacementList[] allReplacements = await _partReplacementService.GetPartReplacementOptionsAsync(missingParts, cancellationToken);
            Assert.IsTrue(missingParts.Count == allReplacements.Length, "Mismatch between missing parts and replacement results");

            for (var i = 0; i < allReplacements.Length; i++)
            {
                // Checked for each row, so closing the dialog mid-fill stops creating rows.
                cancellationToken.ThrowIfCancellationRequested();

                LEGOSetPartInfo missingPart = missingParts[i];
                IReplacementItemViewComponent.InitializationData data = ConvertToInitializationData(missingPart, allReplacements[i]);
                
                IReplacementItemPresenter replacementItemPresenter = CreateReplacementOptionViewAndController(missingPart, data);
                ReplacePartItemControllers.Add(replacementItemPresenter);

                // A part with neither a preference nor a suggestion starts as skip, so every
                // missing part has an entry when submitted.
                if (data.ReplacementPart != null)
                {
                    _selectedReplacements.Add(missingPart, data.ReplacementPart.Value);
                }
                else
                {
                    _selectedReplacements.Add(missingPart, PartItemData.SkipReplacingPart);
                }
            }

            // The loading state clears only after every row exists; if the fill is cancelled or
            // throws, it stays on.
            _viewComponent.IsLoading.Value = false;
        }

        /// <summary>
        /// Missing parts get thumbnails downloaded as images, while replacement parts get
        /// thumbnails rendered from their LDraw file and colour.
        /// </summary>
        private IReplacementItemViewComponent.InitializationData ConvertToInitializationData(LEGOSetPartInfo missingPart, PartReplacementList replacements)
        {
            PartItemData missingPartData = ConvertToPartItemData(missingPart);
            PartItemData[] suggestedReplacements = ConvertToPartItemData(replacements.SuggestedParts);
            PartItemData? suggestedReplacement = GetSuggestedReplacement(missingPart.BLItemNumber, replacements, suggestedReplacements);
            PartItemData[] customParts = ConvertToPartItemData(replacements.AllCustomParts);

            return new IReplacementItemViewComponent.InitializationData()
            {
                MissingPart = missingPartData,
                ReplacementPart = suggestedReplacement,
                SuggestedReplacements = suggestedReplacements,
                AllCustomParts = customParts,
                ThumbnailLoaderForMissingPart = LoadMissingPartThumbnailAsync,
                ThumbnailLoaderForReplacementPart = LoadReplacementPartThumbnailAsync
            };
        }

        /// <summary>
        /// An empty ID or a colour code of 0 yields an empty string, which the loader treats as
        /// having no URL. Example: colour 11 and ID "3001" give "{base}/PN/11/3001.png".
        /// </summary>
        private string GetUrlForPartThumbnail(PartItemData partData)
        {
            if (string.IsNullOrEmpty(partData.ID) || partData.BLColorCodeForPreview == 0)
            {
                return string.Empty;
            }

            return string.Format(ImageURLFormat, _cachedImageBaseUrl, partData.BLColorCodeForPreview, partData.ID);
        }

        /// <summary>
        /// The requested size is ignored here. The cache download takes no token, so
        /// AttachExternalCancellation only stops the caller's wait; it does not stop the download.
        /// </summary>
        private UniTask<Texture2D> LoadMissingPartThumbnailAsync(PartItemData partData, Vector2Int? size, CancellationToken cancellationToken)
        {
            var url = GetUrlForPartThumbnail(partData);
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogWarning("Trying to load missing part thumbnail with invalid URL.");
                return UniTask.FromResult<Texture2D>(null);
            }
            
            return _webTextureCache.GetOrDownload(url).AttachExternalCancellation(cancellationToken);
        }

        private UniTask<Texture2D> LoadReplacementPartThumbnailAsync(PartItemData partData, Vector2Int? size, CancellationToken cancellationToken)
        {
            // Without a requested size the thumbnail is generated at 96 by 96.
            return _thumbnailGenerator.GetOrGenerateThumbnail(
                partData.LDrawFileName,
                partData.LDrawColorCodeForPreview,
                cancellationToken,
                size?.x ?? 96,
                size?.y ?? 96
                );
        }

        /// <summary>
        /// The row view is created first because the row presenter is built around it. The handler
        /// captures missingPart, so each row updates only its own entry.
        /// </summary>
        private IReplacementItemPresenter CreateReplacementOptionViewAndController(LEGOSetPartInfo missingPart, IReplacementItemViewComponent.InitializationData data)
        {
            IReplacementItemViewComponent replacementViewComponent = _viewComponent.Replacements.CreateItem(data);
            
            IReplacementItemPresenter replacementItemPresenter = _replacementItemControllerFactory.Create(replacementViewComponent);
            replacementItemPresenter.SelectedReplacement.ValueChanged += (_, newReplacement) =>
            {
                HandleReplacementUpdate(missingPart, newReplacement);
            };

            return replacementItemPresenter;
        }
        
        /// <summary>
        /// Priority is the saved preference, then the first suggestion, then null, which
        /// FillListAsync records as skip.
        /// </summary>
        private PartItemData? GetSuggestedReplacement(string missingPartPriviNexItemNumber, PartReplacementList replacementList, IReadOnlyList<PartItemData> suggestedReplacements)
        {
            if (TryGetFromPreferences(missingPartPriviNexItemNumber, replacementList, out PartItemData preferredReplacement))
            {
                return preferredReplacement;
            }
            
            // If no preference was found and we have a suggested replacement, return the first one.
            if (suggestedReplacements.Count > 0)
            {
                return suggestedReplacements[0];
            }

            return null;
        }

        /// <summary>
        /// Preferences map an item number to an LDraw file name. The lookup first checks the skip
        /// marker, then the suggested parts and then the custom parts, using exact string matches.
        /// </summary>
        private bool TryGetFromPreferences(string priviNexItemNumber, PartReplacementList partReplacementList, out PartItemData preferredReplacement)
        {
            preferredReplacement = default;
            if (!_replacementPreferences.TryGetValue(priviNexItemNumber, out string ldrawPartNumber))
            {
                return false;    
            }
            
            // Previously chosen replacement was to skip replacing any part
            if (ldrawPartNumber.Equals(PartItemData.SkipReplacingPart.LDrawFileName))
            {
                preferredReplacement = PartItemData.SkipReplacingPart;
                return true;
            }


            // Search for the preferred replacement's LDraw Part Number in the suggested parts list
            PartReplacementOption foundPreferredReplacement =
                partReplacementList.SuggestedParts.FirstOrDefault(x => x.LDrawFileName.Equals(ldrawPartNumber));
            // FirstOrDefault returns the default option when nothing matches, so comparing with
            // default tells a hit from a miss.
            if (!foundPreferredReplacement.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(foundPreferredReplacement);
                return true;
            }


            // Search for the preferred replacement's LDraw Part Number in the custom parts list
            foundPreferredReplacement =
                partReplacementList.AllCustomParts.FirstOrDefault(x => x.LDrawFileName.Equals(ldrawPartNumber));
            if (!foundPreferredReplacement.Equals(default(PartReplacementOption)))
            {
                preferredReplacement = ConvertToPartItemData(foundPreferredReplacement);
                return true;
            }

            Debug.LogWarning($"The preferred replacement LDraw Part Number: {ldrawPartNumber} for missing PriviNex Item: {priviNexItemNumber}, could not be found." +
                             $"This could be caused by the LDraw file being removed from the users Custom Parts folder or the part not being recommended as a replacement from our API.");

            return false;
        }

        /// <summary>
        /// The sticker note is shown only when at least one sheet ID is present.
        /// </summary>
        private void HandleStickersSheetsNotImported(IEnumerable<string> stickerSheetIDs)
        {
            var ids = stickerSheetIDs.ToArray();
            
            if (ids.Length is 0)
            {
                return;
            }

            _viewComponent.HandleStickers(ids);
        }

        /// <summary>
        /// The cancel is skipped once submit has disposed the source, but Cancelled is still
        /// raised.
        /// </summary>
        private void OnCancelled()
        {
            if (!_ctsDisposed)
            {
                _cts?.Cancel();
            }
            Cancelled?.Invoke();
        }

        private void OnReplacePartsButtonPressed()
        {
            // Skip selections are sent with an empty LDrawItemNumber. Identity and description
            // come from the replacement, while quantity and colours come from the missing part.
            var submittedReplacements = new Dictionary<string, LEGOSetPartInfo>();

            // The results are keyed by the missing part's PriviNex number, so two missing entries
            // with the same number would make Add throw.
            foreach ((LEGOSetPartInfo missingPart, PartItemData replacingPart) in _selectedReplacements)
            {
                // missingPart references the actual info for the missing part, while replacePart is selected from the ReplacementItem
                // We only need to send the replacePart.LDrawFileName, since the mission pieces would have already been populated in the LDrawContext

                var partInfo = new LEGOSetPartInfo
                {
                    BLItemNumber = replacingPart.ID,
                    LDrawItemNumber = !replacingPart.Equals(PartItemData.SkipReplacingPart) ? replacingPart.LDrawFileName : string.Empty,
                    PartDescription = replacingPart.Description,
                    ImageURL = null,
                    ItemType = ItemType.PART,
                    IsSticker = false,
                    Quantity = missingPart.Quantity,
                    ColorName = missingPart.ColorName,
                    BLColorID = missingPart.BLColorID,
                    LDrawColorID = missingPart.LDrawColorID
                };

                submittedReplacements.Add(missingPart.BLItemNumber, partInfo);
            }

            // Pending loads are cancelled before consumers are notified. The source is disposed
            // here once and is not cancelled again afterwards.
            if (!_ctsDisposed)
            {
                _cts?.Cancel();
                _cts?.Dispose();
                _ctsDisposed = true;
            }

            Submitted?.Invoke(submittedReplacements);
            
            // If the consumer unsubscribes from the submitted event, when they close the dialog the presenter will fire the happy path
            _viewComponent.Close();
        }

        /// <summary>
        /// Nothing opens if no link is configured for this key.
        /// </summary>
        private void HandleUndeterminedPartsInfoButtonPressed()
        {
            if (!_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BRICKFUND_SET_IMPORTER_UNDETERMINED_PARTS_INFO_LINK, out var url))
            {
                return;
            }

            _linkHandler.OpenLink(url);
        }

        /// <summary>
        /// The catalog link is looked up again on each press, e.g. item "12345" opens
        /// "{base}?P=12345".
        /// </summary>
        private void HandleViewStickerPartButtonPressed(string priviNexItemNumber)
        {
            if (!_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.BRICKFUND_SET_IMPORTER_LEGO_CATALOG_BASE_URL, out var redirectUrl))
            {
                return;
            }

            var url = string.Format(PriviNexURLToItemFormat, redirectUrl, priviNexItemNumber);
            _linkHandler.OpenLink(url);
        }
        
        /// <summary>
        /// Clearing a selection saves the skip marker as the preference, so reopening the dialog
        /// preselects skip for this item through TryGetFromPreferences.
        /// </summary>
        private void HandleReplacementUpdate(LEGOSetPartInfo missingPart, PartItemData? replacement)
        {
            if (replacement != null)
            {
                _replacementPreferences.SetValue(missingPart.BLItemNumber, replacement.Value.LDrawFileName);
                _selectedReplacements[missingPart] = replacement.Value;
            }
            else
            {
                _replacementPreferences.SetValue(missingPart.BLItemNumber, PartItemData.SkipReplacingPart.LDrawFileName);
                _selectedReplacements[missingPart] = PartItemData.SkipReplacingPart;
            }
        }

        /// <summary>
        /// Without an item number, the ID is the LDraw file name minus its last four characters,
        /// e.g. "3001.dat" becomes "3001". Both null and empty descriptions fall back to the
        /// default text.
        /// </summary>
        private PartItemData ConvertToPartItemData(PartReplacementOption partInfo)
        {
            return new PartItemData
            {
                ID = string.IsNullOrEmpty(partInfo.PriviNexItemNumber)
                    ? partInfo.LDrawFileName.Substring(0, partInfo.LDrawFileName.Length - 4)
                    : partInfo.PriviNexItemNumber,
                Description = !string.IsNullOrEmpty(partInfo.Description) ? partInfo.Description : k_DefaultNoDescription,
                CatalogURL = partInfo.GetCatalogURL(_cachedCatalogBaseUrl),
                LDrawFileName = partInfo.LDrawFileName,
                LDrawColorCodeForPreview = partInfo.LDrawColorCodeForPreview,
                BLColorCodeForPreview = partInfo.BLColorIDForPreview,
                IsCustomPart = partInfo.IsCustomPart,
            };
        }

        private PartItemData[] ConvertToPartItemData(IReadOnlyList<PartReplacementOption> partInformation)
        {
            var converted = new PartItemData[partInformation.Count];
            for (var i = 0; i < partInformation.Count; i++)
            {
                converted[i] = ConvertToPartItemData(partInformation[i]);
            }

            return converted;
        }

        /// <summary>
        /// Only a null description falls back to the default text here; an empty one stays empty.
        /// IsCustomPart keeps its default value.
        /// </summary>
        private PartItemData ConvertToPartItemData(LEGOSetPartInfo partInfo)
        {
            return new PartItemData
            {
                ID = partInfo.BLItemNumber,
                Description = partInfo.PartDescription ?? k_DefaultNoDescription,
                CatalogURL = partInfo.CatalogURL,
                LDrawFileName = partInfo.LDrawItemNumber,
                LDrawColorCodeForPreview = partInfo.LDrawColorID,
                BLColorCodeForPreview = partInfo.BLColorID,
            };
        }
    }
}
