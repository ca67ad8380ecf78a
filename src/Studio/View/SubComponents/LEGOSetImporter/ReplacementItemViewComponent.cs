/*
 * Shows one row that pairs a missing part with its chosen replacement: IDs, descriptions,
 * thumbnails and a custom-part badge. The user can pick another replacement from a dropdown.
 * Setting Data runs UpdateUI, which cancels any thumbnail loads still pending, starts a new
 * cancellation source and redraws both halves. The async loaders throw away their result once that
 * token is cancelled, so only the latest data reaches the screen. Picking a dropdown option writes
 * it into _data, redraws the row and publishes the choice through SelectedReplacement, with the
 * two placeholder options published as null.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.SubComponents.LEGOSetImporter
{
    public class ReplacementItemViewComponent : IReplacementItemViewComponent, IToolkitViewComponent
    {
        private readonly IReplacePartsDropdown.Factory _replacePartsDropdownViewFactory;
        private readonly ITooltipHandler<TooltipViewData> _tooltipHandler;
        private readonly ILinkHandler _linkHandler;
        private readonly ICursorHandler<CursorState> _cursorHandler;
        /// <summary>
        /// Holds the row's current state, and OnClickReplacementPart changes its ReplacementPart in
        /// place. Replace it only through the Data setter so that the UI is redrawn.
        /// </summary>
        private IReplacementItemViewComponent.InitializationData _data;
        private StudioTooltipManipulator _missingPartDescriptionTooltipManipulator;
        private StudioCursorManipulator _missingPartIDCursorLinkManipulator;
        private StudioTooltipManipulator _missingPartIDTooltipManipulator;
        private StudioTooltipManipulator _replacementPartDescriptionTooltipManipulator;
        private StudioCursorManipulator _replacementPartIDCursorLinkManipulator;
        private StudioTooltipManipulator _replacementPartIDTooltipManipulator;
        /// <summary>
        /// Both thumbnail loaders are asked for this 80 by 60 size.
        /// </summary>
        private readonly Vector2Int _thumbnailSize = new Vector2Int(80, 60);

        /// <summary>
        /// These three class names mark an image element that has no texture: the skip-replacement
        /// placeholder, the no-suggestion placeholder, and a part whose loader returned no texture.
        /// The async updaters clear all three before setting one.
        /// </summary>
        public const string NoReplacementImageClassName = "replace-part-item__image--no-replacement";

        public const string SkipReplacementImageClassName = "replace-part-item__image--skip-replacement";

        public const string NoImageForPartClassName = "replace-part-item__image--none";

        [VisualElementReference] public VisualElement MissingPartContainer { get; private set; }

        [VisualElementReference] public LoadingSpinner MissingPartLoadingSpinner { get; private set; }

        [VisualElementReference] public Label MissingPartID { get; private set; }

        [VisualElementReference] public Label MissingPartDescription { get; private set; }

        [VisualElementReference] public VisualElement MissingPartImage { get; private set; }

        [VisualElementReference] public VisualElement ReplacementPartContainer { get; private set; }

        [VisualElementReference] public LoadingSpinner ReplacementPartLoadingSpinner { get; private set; }

        [VisualElementReference] public Label ReplacementPartID { get; private set; }

        [VisualElementReference] public Label ReplacementPartDescription { get; private set; }

        [VisualElementReference] public VisualElement ReplacementPartImage { get; private set; }

        [VisualElementReference] public VisualElement CustomPartBadge { get; private set; }

        /// <summary>
        /// Replaced on every UpdateUI, so at most one set of thumbnail loads is live at a time.
        /// </summary>
        private CancellationTokenSource _fetchImagesCancellationTokenSource;

        /// <summary>
        /// Null until the replacement container is first clicked, and set back to null whenever the
        /// dropdown reports it has closed.
        /// </summary>
        public IReplacePartsDropdown ReplacementOptionsDropdownView { get; private set; }

        public ReplacementItemViewComponent(VisualElement rootElement,
            IReplacementItemViewComponent.InitializationData data, ITooltipHandler<TooltipViewData> tooltipHandler,
            IReplacePartsDropdown.Factory replacePartsDropdownViewFactory, ILinkHandler linkHandler,
            ICursorHandler<CursorState> cursorHandler)
        {
            // The properties marked with VisualElementReference are filled from this root by
            // GetVisualElementReferences. They must be set before the style lines below touch
            // them.
            RootElement = rootElement;
            _tooltipHandler = tooltipHandler;
            _replacePartsDropdownViewFactory = replacePartsDropdownViewFactory;
            _linkHandler = linkHandler;
            _cursorHandler = cursorHandler;
            _fetchImagesCancellationTokenSource = new CancellationTokenSource();

            // Visual Elements
            this.GetVisualElementReferences(RootElement);

            // Both images start hidden behind spinners until their thumbnails resolve.
            ReplacementPartImage.style.display = DisplayStyle.None;
            MissingPartImage.style.display = DisplayStyle.None;
            MissingPartLoadingSpinner.style.display = DisplayStyle.Flex;
            ReplacementPartLoadingSpinner.style.display = DisplayStyle.Flex;

            // The manipulators must exist before Data is assigned, because UpdateUI writes their
            // tooltip text and cursor targets.
            InitializeManipulators();
            // This assignment runs UpdateUI, which cancels and replaces the token source created
            // above.
            Data = data;

            ReplacementPartContainer.RegisterCallback<ClickEvent>(OnClickReplacementPartContainer);

            SelectedReplacement = new ObservableValue<PartItemData?>();
            // Seeds the observable with the initial replacement without notifying, so only later
            // picks in the dropdown are reported.
            SelectedReplacement.SetValueWithoutNotify(data.ReplacementPart);
        }

        public void Dispose()
        {
            // Cancelling stops any pending thumbnail load from writing into elements after
            // disposal.
            _fetchImagesCancellationTokenSource.Cancel();
            ReplacementOptionsDropdownView?.Hide(false);
            ReplacementOptionsDropdownView = null;
        }

        public IReplacementItemViewComponent.InitializationData Data
        {
            get => _data;

            set
            {
                _data = value;
                UpdateUI();
            }
        }

        public IObservableValue<PartItemData?> SelectedReplacement { get; }

        public event Action CreateCustomPartsButtonClicked;

        public VisualElement RootElement { get; }

        private void InitializeManipulators()
        {
            // The tooltips start with no text; UpdateTooltipAndCursorManipulator and the update
            // methods fill it for each new data.
            _missingPartIDTooltipManipulator =
                new StudioTooltipManipulator(_tooltipHandler, null, TooltipKey.None);

            MissingPartID.AddManipulator(_missingPartIDTooltipManipulator);

            _missingPartDescriptionTooltipManipulator =
                new StudioTooltipManipulator(_tooltipHandler, null, TooltipKey.None);

            MissingPartDescription.AddManipulator(_missingPartDescriptionTooltipManipulator);

            // Cursor manipulators are not attached here; their target is set, or cleared, per data
            // depending on whether a catalog URL exists.
            _missingPartIDCursorLinkManipulator = new StudioCursorManipulator(_cursorHandler, CursorState.Link);

            _replacementPartIDTooltipManipulator =
                new StudioTooltipManipulator(_tooltipHandler, null, TooltipKey.None);

            ReplacementPartID.AddManipulator(_replacementPartIDTooltipManipulator);

            _replacementPartDescriptionTooltipManipulator =
                new StudioTooltipManipulator(_tooltipHandler, null, TooltipKey.None);

            ReplacementPartDescription.AddManipulator(_replacementPartDescriptionTooltipManipulator);

            _replacementPartIDCursorLinkManipulator = new StudioCursorManipulator(_cursorHandler, CursorState.Link);
        }

        private void UpdateUI()
        {
            // Cancel before starting new loads so a slower, older load cannot overwrite the
            // thumbnails of the new data.
            _fetchImagesCancellationTokenSource?.Cancel();
            _fetchImagesCancellationTokenSource?.Dispose();
            _fetchImagesCancellationTokenSource = new CancellationTokenSource();

            UpdateMissingPartVisualElements(Data.MissingPart, _fetchImagesCancellationTokenSource.Token);
            UpdateReplacementPartVisualElements(Data.ReplacementPart, _fetchImagesCancellationTokenSource.Token);
        }

        private void UpdateReplacementPartVisualElements(PartItemData? replacement, CancellationToken cancellationToken)
        {
            // A null replacement becomes a placeholder option: SkipReplacingPart when suggestions
            // exist, otherwise NoSuggestedReplacementData. For example, null with zero suggestions
            // shows the no-suggestion placeholder.
            var replacementData = replacement ??
                                  (Data.SuggestedReplacements.Length > 0
                                      ? PartItemData.SkipReplacingPart
                                      : PartItemData.NoSuggestedReplacementData);

            UpdateReplacementPartText(replacementData);
            UpdateCustomPartBadge(replacementData);
            UpdateReplacementPartVisualElementsAsync(replacementData, ReplacementPartImage, ReplacementPartLoadingSpinner, cancellationToken).Forget();
        }

        private void UpdateCustomPartBadge(PartItemData replacementPart)
        {
            CustomPartBadge.style.display = replacementPart.IsCustomPart ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private void UpdateReplacementPartText(PartItemData replacementPart)
        {
            // For a custom part, the label shows the LDraw file name without its last four
            // characters instead of the ID.
            var partID = replacementPart.IsCustomPart
                ? replacementPart.LDrawFileName[..^4]
                : replacementPart.ID;

            ReplacementPartID.text = partID;
            UpdateTooltipAndCursorManipulator(_replacementPartIDTooltipManipulator, _replacementPartIDCursorLinkManipulator, ReplacementPartID, partID, replacementPart.CatalogURL);
            ReplacementPartDescription.text = replacementPart.Description;
            _replacementPartDescriptionTooltipManipulator.TooltipText = replacementPart.Description;
        }

        private void UpdateMissingPartVisualElements(PartItemData missingPart, CancellationToken cancellationToken)
        {
            MissingPartID.text = missingPart.ID;
            UpdateTooltipAndCursorManipulator(_missingPartIDTooltipManipulator, _missingPartIDCursorLinkManipulator, MissingPartID, missingPart.ID, missingPart.CatalogURL);
            MissingPartDescription.text = missingPart.Description;
            _missingPartDescriptionTooltipManipulator.TooltipText = missingPart.Description;

            UpdateMissingPartVisualElementsAsync(missingPart, MissingPartImage, MissingPartLoadingSpinner, cancellationToken).Forget();
        }

        /// <summary>
        /// With a URL, the label is wrapped in link markup, gets the link cursor and opens the URL
        /// on click. Without one, all three are removed and plain text is shown, so a row reused
        /// for data without a link keeps no stale link.
        /// </summary>
        private void UpdateTooltipAndCursorManipulator(StudioTooltipManipulator tooltipManipulator, StudioCursorManipulator cursorManipulator, Label partID, string tooltipText, string url)
        {
            tooltipManipulator.TooltipText = tooltipText;

            if (!string.IsNullOrEmpty(url))
            {
                cursorManipulator.target = partID;
                partID.RegisterCallback<ClickEvent, string>(OnClickPartID, url);
                partID.text = VisualElementUtility.FormatLabelLinkOpeningTag(url) + tooltipText + "</u></color></link>";
            }
            else
            {
                cursorManipulator.target = null;
                partID.UnregisterCallback<ClickEvent, string>(OnClickPartID);
                partID.text = tooltipText;
            }
        }

        private async UniTaskVoid UpdateReplacementPartVisualElementsAsync(PartItemData partItemData,
            VisualElement imageElement, LoadingSpinner loadingSpinner, CancellationToken cancellationToken)
        {
            // Clears the previous data's placeholder classes and texture so that only the state
            // chosen below remains.
            imageElement.SetContainsClass(SkipReplacementImageClassName, false);
            imageElement.SetContainsClass(NoReplacementImageClassName, false);
            imageElement.SetContainsClass(NoImageForPartClassName, false);
            imageElement.style.backgroundImage = StyleKeyword.Null;

            // The placeholder options need no thumbnail. They show their placeholder class right
            // away and hide the spinner without calling the loader.
            if (partItemData.Equals(PartItemData.SkipReplacingPart))
            {
                imageElement.SetContainsClass(SkipReplacementImageClassName, true);
                imageElement.style.display = DisplayStyle.Flex;
                loadingSpinner.style.display = DisplayStyle.None;
                return;
            }

            if (partItemData.Equals(PartItemData.NoSuggestedReplacementData))
            {
                imageElement.SetContainsClass(NoReplacementImageClassName, true);
                imageElement.style.display = DisplayStyle.Flex;
                loadingSpinner.style.display = DisplayStyle.None;
                return;
            }

            // Unlike the missing-part updater, this one does not hide the image or show the
            // spinner before loading.
            var texture = await Data.ThumbnailLoaderForReplacementPart(partItemData, _thumbnailSize, cancellationToken);
            // A cancelled token means newer data has already been set, so this result is dropped
            // and the elements are left untouched.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A load that returns no texture still ends the loading state, but shows the no-image
            // class instead of a picture.
            if (texture == null)
            {
                imageElement.SetContainsClass(NoImageForPartClassName, true);
            }
            else
            {
                imageElement.style.backgroundImage = new StyleBackground(texture);
            }

            imageElement.style.display = DisplayStyle.Flex;
            loadingSpinner.style.display = DisplayStyle.None;
        }

        private async UniTaskVoid UpdateMissingPartVisualElementsAsync(PartItemData partItemData, VisualElement imageElement,
            LoadingSpinner loadingSpinner, CancellationToken cancellationToken)
        {
            // Remove "no image" ClassNames
            imageElement.SetContainsClass(SkipReplacementImageClassName, false);
            imageElement.SetContainsClass(NoReplacementImageClassName, false);
            imageElement.SetContainsClass(NoImageForPartClassName, false);

            // Hides the image and shows the spinner while the missing part's thumbnail loads.
            imageElement.style.backgroundImage = StyleKeyword.Null;
            imageElement.style.display = DisplayStyle.None;
            loadingSpinner.style.display = DisplayStyle.Flex;

            // Same cancellation and no-texture handling as the replacement updater, but using the
            // missing-part loader.
            var texture = await Data.ThumbnailLoaderForMissingPart(partItemData, _thumbnailSize, cancellationToken);
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (texture == null)
            {
                imageElement.SetContainsClass(NoImageForPartClassName, true);
            }
            else
            {
                imageElement.style.backgroundImage = new StyleBackground(texture);
            }

            imageElement.style.display = DisplayStyle.Flex;
            loadingSpinner.style.display = DisplayStyle.None;
        }

        private void OnClickReplacementPartContainer(ClickEvent clickEvent)
        {
            // We want to use the same Dropdown View for every Item. This is only possible if we create it when we click
            if (ReplacementOptionsDropdownView == null)
            {
                // The dropdown is given this row's suggestions, all custom parts and the
                // replacement thumbnail loader, so it can draw its own option thumbnails.
                var initializationData = new IReplacePartsDropdown.InitializationData
                {
                    SuggestedReplacements = _data.SuggestedReplacements,
                    AllCustomParts = _data.AllCustomParts,
                    ThumbnailLoader = _data.ThumbnailLoaderForReplacementPart
                };

                ReplacementOptionsDropdownView = _replacePartsDropdownViewFactory.Create(initializationData);

                // These two handlers are attached only when the dropdown is created, so each
                // dropdown instance gets them once.
                ReplacementOptionsDropdownView.OpenPartDesigner += OnClickCreateCustomParts;
                ReplacementOptionsDropdownView.ReplacementOptionSelected += OnClickReplacementPart;
            }

            // Closed is subscribed on every open. HandleDropdownHidden then clears the reference,
            // so the next click builds a new dropdown.
            ReplacementOptionsDropdownView.Closed += HandleDropdownHidden;
            // The dropdown is anchored to the container's world-space bounds.
            ReplacementOptionsDropdownView.DropDown(ReplacementPartContainer.worldBound);

            // Stops the click from reaching ancestor elements.
            clickEvent.StopPropagation();
        }

        private void HandleDropdownHidden(bool giveFocusBack)
        {
            // The dropdown tells the row whether focus should return to the container it was
            // opened from.
            if (giveFocusBack)
            {
                ReplacementPartContainer.Focus();
            }

            ReplacementOptionsDropdownView = null;
        }

        private void OnClickReplacementPart(PartItemData selectedPart)
        {
            // Writes the choice into the stored data first, so that UpdateUI redraws the row with
            // the new replacement.
            _data.ReplacementPart = selectedPart;
            UpdateUI();
            // Observers receive null for both placeholder options and the part itself otherwise.
            SelectedReplacement.Value =
                selectedPart.Equals(PartItemData.SkipReplacingPart) ||
                selectedPart.Equals(PartItemData.NoSuggestedReplacementData)
                    ? null
                    : selectedPart;
        }

        private void OnClickPartID(ClickEvent clickEvent, string url)
        {
            // Stops the click from reaching any other handler, so opening a part's link does
            // nothing else.
            clickEvent.StopImmediatePropagation();
            _linkHandler.OpenLink(url);
        }

        private void OnClickCreateCustomParts()
        {
            CreateCustomPartsButtonClicked?.Invoke();
        }

        /// <summary>
        /// Zenject factory that builds a row from its InitializationData. The other constructor
        /// arguments come from the container.
        /// </summary>
        public class Factory : PlaceholderFactory<IReplacementItemViewComponent.InitializationData,
            ReplacementItemViewComponent>
        {
        }
    }
}
