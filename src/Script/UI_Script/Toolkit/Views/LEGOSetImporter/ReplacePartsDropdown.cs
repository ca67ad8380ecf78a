/*
 * A dropdown of replacement parts for an imported part, split into a standard section and a custom
 * section. The option lists are built once, on the first DropDown, from the arrays in the
 * initialization data, and each option's view is stored in a dictionary keyed by its root element.
 * Thumbnails load lazily: when the vertical scroller moves or the scroll view's geometry changes,
 * each option overlapping the scroll view starts its image load with the current cancellation
 * token. Choosing an option, a skip entry or the create link hides the dropdown and raises an
 * event; each opening replaces the token source and hiding cancels it.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.SubComponents.LEGOSetImporter;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public class ReplacePartsDropdown : CustomDropdownBase, IReplacePartsDropdown
    {
        public event Action OpenPartDesigner;
        public event Action<PartItemData> ReplacementOptionSelected;
        
        [VisualElementReference] public VisualElement StandardPartsList { get; private set; }
        [VisualElementReference] public VisualElement CustomPartsList { get; private set; }
        [VisualElementReference] public VisualElement SkipReplacement { get; private set; }
        [VisualElementReference] public VisualElement NoReplacement { get; private set; }
        [VisualElementReference] public VisualElement SkipCustomReplacement { get; private set; }
        [VisualElementReference] public VisualElement NoCustomPartsMessage { get; private set; }
        [VisualElementReference] public Label CreateCustomPartsLink { get; private set; }
        
        private readonly PartItemViewComponent.Factory _partItemViewFactory;
        private readonly ICursorHandler<CursorState> _cursorHandler;
        private readonly PartItemData[] _suggestedReplacements;
        private readonly PartItemData[] _customParts;
        private readonly PartThumbnailLoader _thumbnailLoader;
        /// <summary>
        /// Size passed to the thumbnail loader for every option: 80 by 60.
        /// </summary>
        private readonly Vector2Int _thumbnailSize = new Vector2Int(80, 60);

        /// <summary>
        /// Replaced on each DropDown and set to null on hide; the visibility handlers fall back to
        /// CancellationToken.None while it is null.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private IReplacePartsDropdown.InitializationData _initializationData;
        /// <summary>
        /// Keeps options and their click callbacks from being added again on later openings, which
        /// reuse the elements already built.
        /// </summary>
        private bool _replacementOptionsBuilt;

        /// <summary>
        /// Keyed by each option's root element so its world bounds can be tested against the scroll
        /// view.
        /// </summary>
        public Dictionary<VisualElement, PartItemViewComponent> StandardPartsReplacementItemViewComponents { get; set; } = new();

        public Dictionary<VisualElement, PartItemViewComponent> CustomPartsReplacementItemViewComponents { get; set; } = new();

        public ReplacePartsDropdown(VisualElement rootElement,
            PartItemViewComponent.Factory partItemViewFactory,
            CustomDropdownContainer.Factory containerFactory,
            ICursorHandler<CursorState> cursorHandler,
            IReplacePartsDropdown.InitializationData initializationData)
            : base(rootElement, containerFactory)
        {
            this.GetVisualElementReferences(RootElement);
            _suggestedReplacements = initializationData.SuggestedReplacements;
            _customParts = initializationData.AllCustomParts;
            _thumbnailLoader = initializationData.ThumbnailLoader;
            
            _partItemViewFactory = partItemViewFactory;
            _cursorHandler = cursorHandler;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Layout changes can bring options into view without any scrolling, so the visibility
        /// check also runs here.
        /// </summary>
        private void OnChangedGeometry(GeometryChangedEvent evt)
        {
            CheckScrollViewItemVisibility(_cancellationTokenSource?.Token ?? CancellationToken.None);
        }

        /// <summary>
        /// Runs on every DropDown, but items and click callbacks are added only on the first
        /// opening.
        /// </summary>
        private void InitializeReplacementOptionsMenu()
        {
            if (_replacementOptionsBuilt) return;
            _replacementOptionsBuilt = true;
            BuildStandardPartsReplacements();
            BuildCustomPartsReplacements();
        }

        private void BuildStandardPartsReplacements()
        {
            // With no suggestions, the "no replacement" entry replaces the "skip" entry; both
            // entries have their loading spinners hidden either way.
            bool hasSuggestedReplacements = _suggestedReplacements.Length > 0;

            SkipReplacement.style.display = hasSuggestedReplacements ? DisplayStyle.Flex : DisplayStyle.None;
            SkipReplacement.Q<LoadingSpinner>().style.display = DisplayStyle.None;

            NoReplacement.style.display = hasSuggestedReplacements ? DisplayStyle.None : DisplayStyle.Flex;
            NoReplacement.Q<LoadingSpinner>().style.display = DisplayStyle.None;

            if (hasSuggestedReplacements)
            {
                foreach (PartItemData partData in _suggestedReplacements)
                {
                    // Custom parts among the suggestions are left out here and listed in the
                    // custom section instead.
                    if (partData.IsCustomPart) continue;

                    CreateReplacementOptions(StandardPartsList, partData, StandardPartsReplacementItemViewComponents);
                }
                SkipReplacement.RegisterCallback((ClickEvent _) => OnClickReplacementPart(PartItemData.SkipReplacingPart));
            }
            else
            {
                // This entry reports NoSuggestedReplacementData rather than SkipReplacingPart, so
                // the listener can tell the two apart.
                NoReplacement.RegisterCallback((ClickEvent _) => OnClickReplacementPart(PartItemData.NoSuggestedReplacementData));
            }
        }

        private void ScrollViewChanged(float x)
        {
            CheckScrollViewItemVisibility(_cancellationTokenSource?.Token ?? CancellationToken.None);
        }

        private void CheckScrollViewItemVisibility(CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return;
            foreach (var (element, component) in StandardPartsReplacementItemViewComponents)
            {
                // An option counts as visible once any part of it overlaps the scroll view; the
                // check runs on every scroll change, so a visible option can receive
                // InitializeImage more than once.
                if (Container.ScrollView.worldBound.Overlaps(element.worldBound) && component != null)
                {
                    // The load is not awaited; the token belongs to the current opening, so hiding
                    // the dropdown cancels it.
                    component.InitializeImage(_thumbnailLoader.Invoke(component.Data, _thumbnailSize, cancellationToken)).Forget();
                }
            }

            foreach (var (element, component) in CustomPartsReplacementItemViewComponents)
            {
                if (Container.ScrollView.worldBound.Overlaps(element.worldBound) && component != null)
                {
                    component.InitializeImage(_thumbnailLoader.Invoke(component.Data, _thumbnailSize, cancellationToken)).Forget();
                }
            }
        }

        private void BuildCustomPartsReplacements()
        {
            SkipCustomReplacement.Q<LoadingSpinner>().style.display = DisplayStyle.None;

            // Without any custom parts the section shows only the message and link, so custom
            // suggestions are not listed either. Example: custom suggestions ["a.dat"] and custom
            // parts ["a.dat", "b.dat"] give the order a.dat, b.dat, with a.dat added once.
            if (_customParts.Length > 0)
            {
                HashSet<string> suggestedReplacementPartNames = new HashSet<string>();

                foreach (PartItemData partData in _suggestedReplacements)
                {
                    if (!partData.IsCustomPart) continue;

                    CreateReplacementOptions(CustomPartsList, partData, CustomPartsReplacementItemViewComponents);
                    suggestedReplacementPartNames.Add(partData.LDrawFileName);
                }

                foreach (PartItemData partData in _customParts)
                {
                    // Duplicates are detected by LDraw file name, so a suggested custom part keeps
                    // its place at the top and is not repeated.
                    if (suggestedReplacementPartNames.Contains(partData.LDrawFileName)) continue;
                    CreateReplacementOptions(CustomPartsList, partData, CustomPartsReplacementItemViewComponents);
                }

                SkipCustomReplacement.style.display = DisplayStyle.Flex;
                NoCustomPartsMessage.style.display = DisplayStyle.None;
                SkipCustomReplacement.RegisterCallback((ClickEvent _) => OnClickReplacementPart(PartItemData.SkipReplacingPart));
            }
            else
            {
                SkipCustomReplacement.style.display = DisplayStyle.None;
                NoCustomPartsMessage.style.display = DisplayStyle.Flex;

                // Gives the create link the link cursor state through the cursor handler.
                var cursorManipulator = new StudioCursorManipulator(_cursorHandler, CursorState.Link, false);
                CreateCustomPartsLink.AddManipulator(cursorManipulator);

                CreateCustomPartsLink.RegisterCallback<ClickEvent>(OnClickCreateCustomPartsLink);
            }
        }

        private void CreateReplacementOptions(VisualElement rootElement, PartItemData partData, Dictionary<VisualElement, PartItemViewComponent> replacementItemViewComponents)
        {
            var partItemView = _partItemViewFactory.Create(partData);
            // The lambda captures this option's own partData, so each view reports the part it was
            // created for.
            partItemView.Selected += () => OnClickReplacementPart(partData);

            rootElement.contentContainer.Add(partItemView.RootElement);
            // Dictionary.Add throws if the same root element is registered twice.
            replacementItemViewComponents.Add(partItemView.RootElement, partItemView);
        }

        private void OnClickReplacementPart(PartItemData replacement)
        {
            // The dropdown is hidden before the event is raised, and focus is not handed back.
            Hide(giveFocusBack: false);
            ReplacementOptionSelected?.Invoke(replacement);
        }

        private void OnClickCreateCustomPartsLink(ClickEvent evt)
        {
            Hide(giveFocusBack: false);
            OpenPartDesigner?.Invoke();
        }

        public override void DropDown(Rect position)
        {
            // The lists are built before the container is shown, and the old token source is
            // cancelled and replaced so loads from a previous opening stop.
            InitializeReplacementOptionsMenu();
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            
            base.DropDown(position);

            // The root element is placed in the container's scroll view on each opening; the
            // scroller and geometry handlers that follow start the visibility checks.
            Container.ScrollView.Add(RootElement);
            Container.ScrollView.verticalScroller.valueChanged += ScrollViewChanged;
            Container.ScrollView.RegisterCallback<GeometryChangedEvent>(OnChangedGeometry);
        }

        protected override void HandleContainerHide(bool giveFocusBack)
        {
            // Cancels thumbnail loads still pending from this opening before the container is
            // hidden.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            base.HandleContainerHide(giveFocusBack);
        }
    }
}
