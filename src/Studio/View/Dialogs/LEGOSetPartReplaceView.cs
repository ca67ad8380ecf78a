/*
 * Shows the part-replacement popup: a list of replacement items, an optional note about
 * undetermined parts and an optional line of clickable missing-sticker IDs. The caller drives it
 * through Replacements, IsLoading, HandleStickers and DisplayUndeterminedTypePartsNote, and hears
 * back through the four events. Both notes share one PlaceholderLinkHandler: rich-text link tags
 * in the label text carry placeholder keys, and a click on a link runs the action mapped to that
 * key. The Replace button stays disabled until IsLoading reports false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.SubComponents.LEGOSetImporter;
using Studio.View.Utility;
using UnityEngine.UIElements;
using Studio.View.Overlay;
using Studio.Common.Observables;
using Zenject;
using Studio.UI.Manipulators;

namespace Studio.View.Dialogs
{
    public class LEGOSetPartReplaceView : PopupView, ILEGOSetPartReplaceView
    {
        /// <summary>
        /// Format for the sticker link keys; {0} is the sticker part ID, and each formatted key is
        /// mapped to ViewStickerPartButtonPressed with that same ID.
        /// </summary>
        public const string PlaceholderLinkStickerFormat = "#ViewStickerPart_{0}";
        /// <summary>
        /// Link key embedded in the undetermined-parts note; the constructor maps it to
        /// UndeterminedPartsInfoButtonPressed.
        /// </summary>
        public const string PlaceholderLinkUndeterminedPartsInfo = "#UndeterminedPartsInfo";

        public VisualElement RootElement { get; }
        /// <summary>
        /// Hidden at start even though IsLoading begins true; from then on HandleLoadingStatus
        /// shows it only while loading.
        /// </summary>
        [VisualElementReference] public LoadingSpinner LoadingSpinner { get; private set; }
        [VisualElementReference] public Button ReplaceButton { get; private set; }
        [VisualElementReference] public Button CancelButton { get; private set; }
        [VisualElementReference] public VisualElement ReplacePartsList { get; private set; }
        [VisualElementReference] public Label UndeterminedTypePartsNote { get; private set; }
        [VisualElementReference] public Label MissingStickersNotes { get; private set; }
        [VisualElementReference] public ScrollView MissingPartsScrollView { get; private set; }

        public event Action ReplacePartsButtonPressed;
        public event Action Cancelled;
        public event Action<string> ViewStickerPartButtonPressed;
        public event Action UndeterminedPartsInfoButtonPressed;

        /// <summary>
        /// Builds one ReplacementItemViewComponent per entry inside ReplacePartsList; callers reach
        /// it only through the Replacements interface.
        /// </summary>
        private readonly ListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent, ReplacementItemViewComponent> _replacementItems;
        /// <summary>
        /// {0} receives the opening link tag and {1} the closing tags, so only the words between
        /// them become the clickable link.
        /// </summary>
        private readonly string _undeterminedPartsCopyFormat = "• {0}Undetermined parts{1} are automatically replaced by the system with recent molds";
        /// <summary>
        /// Shared by both note labels; it starts with the undetermined-parts mapping and gains one
        /// mapping per sticker ID.
        /// </summary>
        private readonly PlaceholderLinkHandler _linkHandler;
        private readonly ICursorHandler<CursorState> _cursorHandler;

        public LEGOSetPartReplaceView(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, ReplacementItemViewComponent.Factory replacePartViewComponentFactory,
            IScrollSettings scrollSettings, ICursorHandler<CursorState> cursorHandler) : base(viewRoot, shadowRoot)
        {
            RootElement = VisualElement;
            // Fills the [VisualElementReference] properties from the tree; every line below
            // dereferences them, so this must come first.
            VisualElementUtility.GetVisualElementReferences(this, RootElement);

            ReplaceButton.clicked += OnClickReplace;
            // Stays disabled until HandleLoadingStatus sees loading end.
            ReplaceButton.SetEnabled(false);
            CancelButton.clicked += OnClickClose;

            // Both notes stay hidden until DisplayUndeterminedTypePartsNote or HandleStickers
            // reveals them.
            UndeterminedTypePartsNote.style.display = DisplayStyle.None;
            MissingStickersNotes.style.display = DisplayStyle.None;

            _replacementItems = new ListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent, ReplacementItemViewComponent>(
                ReplacePartsList, replacePartViewComponentFactory);
            _cursorHandler = cursorHandler;
            // The spinner and button follow IsLoading only from its first change on, through
            // HandleLoadingStatus, not from this initial value.
            IsLoading = new ObservableValue<bool>(true);
            LoadingSpinner.style.display = DisplayStyle.None;
            IsLoading.ValueChanged += HandleLoadingStatus;
 
            // The wheel step for the missing-parts list comes from the injected scroll settings.
            MissingPartsScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

            Dictionary<string, Action> linkMappings = new()
            {
                { PlaceholderLinkUndeterminedPartsInfo, () => UndeterminedPartsInfoButtonPressed?.Invoke() },
            };
            _linkHandler = new PlaceholderLinkHandler(linkMappings);
        }

        public IListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent> Replacements => _replacementItems;
        public IObservableValue<bool> IsLoading { get; set; }

        public void HandleStickers(IReadOnlyList<string> stickerPartIDs)
        {
            // A second call appends after the text already built and adds further manipulators and
            // link mappings.
            MissingStickersNotes.style.display = DisplayStyle.Flex;
            AppendClickableStickerLinks(stickerPartIDs, MissingStickersNotes);
        }

        public void DisplayUndeterminedTypePartsNote()
        {
            UndeterminedTypePartsNote.style.display = DisplayStyle.Flex;

            // Rich text must be on for the link tags in the formatted copy to be parsed instead of
            // shown as literal text.
            UndeterminedTypePartsNote.enableRichText = true;
            UndeterminedTypePartsNote.AddManipulator(new StudioCursorManipulator(_cursorHandler, CursorState.Link, false));
            UndeterminedTypePartsNote.AddManipulator(new LinkClickManipulator(_linkHandler));
            UndeterminedTypePartsNote.text = string.Format(_undeterminedPartsCopyFormat, VisualElementUtility.FormatLabelLinkOpeningTag(PlaceholderLinkUndeterminedPartsInfo),
                                                           "</u></color></link>");
        }

        private void HandleLoadingStatus(bool oldValue, bool isLoading)
        {
            LoadingSpinner.style.display = isLoading ? DisplayStyle.Flex : DisplayStyle.None;
            ReplaceButton.SetEnabled(!isLoading);
        }

        /// Appends a clickable sticker part id link to the argued label for all elements of the argued IReadOnlyList<string> of stickerPartIDs.
        private void AppendClickableStickerLinks(IReadOnlyList<string> stickerPartIDs, Label missingStickersLabel)
        {
            // Example with IDs X, Y, Z: X gets ", ", Y (index 1 equals Count - 2) gets " and ", Z
            // gets nothing, giving "X, Y and Z"; two IDs give "X and Y", and one ID gets no
            // separator.
            int loopCount = stickerPartIDs.Count;
            StringBuilder stickerPartIdAppender = new StringBuilder();

            // The label's existing text is kept as a prefix and the links follow it; with an empty
            // list the text is unchanged, but the label still gets rich text and the link
            // manipulators.
            string initialPlaceholderLinkElementsText = missingStickersLabel.text;

            stickerPartIdAppender.Append(initialPlaceholderLinkElementsText);
            for (int index = 0; index < loopCount; index++)
            {
                // Hoist to defend against closure modified access
                string itemNo = stickerPartIDs[index];
                string placeholderLink = string.Format(PlaceholderLinkStickerFormat, itemNo);
                stickerPartIdAppender.Append(VisualElementUtility.FormatLabelLinkOpeningTag(placeholderLink) + itemNo + "</u></color></link>");
                if (loopCount >= 2 && index != loopCount - 1)
                {
                    string suffix = index == loopCount - 2 ? " and " : ", ";
                    stickerPartIdAppender.Append(suffix);
                }

                // Because the lambda captures this iteration's itemNo, a click on a link raises
                // ViewStickerPartButtonPressed with that link's own ID.
                _linkHandler.AddMapping(placeholderLink, () => ViewStickerPartButtonPressed?.Invoke(itemNo));
            }

            missingStickersLabel.enableRichText = true;
            missingStickersLabel.AddManipulator(new StudioCursorManipulator(_cursorHandler, CursorState.Link));
            missingStickersLabel.AddManipulator(new LinkClickManipulator(_linkHandler));
            missingStickersLabel.text = stickerPartIdAppender.ToString();
        }

        /// <summary>
        /// Raises Cancelled before the base closes the popup, so listeners run while the view is
        /// still open.
        /// </summary>
        protected override void OnClickClose()
        {
            Cancelled?.Invoke();
            base.OnClickClose();
        }

        private void OnClickReplace()
        {
            ReplacePartsButtonPressed?.Invoke();
        }
    }
}
