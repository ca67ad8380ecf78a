using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Controls;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.SubComponents.LEGOSetImporter
{
    /// <summary>
    ///   Implements a component that holds the view data for a single LEGO Part.
    ///   Provides functionality to set the part details such as the part's image, id, description, etc.,
    ///   as well as heling track and invoke whenever the part is selected by the user.
    /// </summary>
    public class PartItemViewComponent : IPartItemViewComponent, IToolkitViewComponent
    {
        // Constructor Dependencies
        private readonly ILinkHandler _linkHandler;
        private readonly ITooltipHandler<TooltipViewData> _tooltipHandler;
        private readonly ICursorHandler<CursorState> _cursorHandler;

        StudioCursorManipulator _cursorLinkManipulator;

        // Member Variables
        private PartItemData _data;
        private bool _thumbnailIsGenerating = false;
        private StudioTooltipManipulator _descriptionTooltipManipulator;
        private StudioTooltipManipulator _idTooltipManipulator;

        // Events
        /// <summary>
        ///   Invoked when the item is clicked
        /// </summary>
        public event System.Action Selected;

        // Properties
        [VisualElementReference]
        public VisualElement Image { get; private set; }
        [VisualElementReference]
        public Label PartID { get; private set; }
        [VisualElementReference]
        public Label Description { get; private set; }
        [VisualElementReference]
        public LoadingSpinner LoadingSpinner { get; private set; }
        public PartItemData Data
        {
            get { return _data; }
            private set { _data = value; }
        }
        public VisualElement RootElement { get; }

        public PartItemViewComponent(VisualElement rootElement,
            PartItemData data,
            ILinkHandler linkHandler,
            ITooltipHandler<TooltipViewData> tooltipHandler,
            ICursorHandler<CursorState> cursorHandler)
        {
            RootElement = rootElement;
            // This must run before InitializeManipulators, because the manipulators are attached
            // to the PartID and Description elements resolved here.
            VisualElementUtility.GetVisualElementReferences(this, RootElement);

            // Cache constructor dependencies
            _linkHandler = linkHandler;
            _tooltipHandler = tooltipHandler;
            _cursorHandler = cursorHandler;


            // Initialize Manipulators
            InitializeManipulators();

            // Data must be assigned before UpdateUI, which reads _data.
            Data = data;

            // Register callbacks
            RootElement.RegisterCallback<ClickEvent>(OnSelected);

            // UpdateUI sets TooltipText on the manipulators, so it must run after
            // InitializeManipulators.
            UpdateUI();

            // Initialize the item's LOD to effectively show just the Spinner
            Image.style.display = DisplayStyle.None;
            // The spinner's display state acts as the "image not yet set" flag that
            // InitializeImage checks.
            LoadingSpinner.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Asynchronously initializes the part's image using a texture load task.
        /// This method waits for the texture load to complete before setting the image.
        /// It directly sets the image without further conditional checks, to mitigate the issue with the latest drag-and-drop cleanup instructions,
        /// where all the items are distroyed once the user drags beyond the region.    
        /// </summary>
        /// <param name="textureLoadTask">A UniTask representing the texture load operation.</param>
        /// <returns>A UniTaskVoid indicating the async operation.</returns>
        public async UniTaskVoid InitializeImage(UniTask<Texture2D> textureLoadTask)
        {
            // Once SetImage has hidden the spinner, later calls return early and never await their
            // task.
            if (_thumbnailIsGenerating || LoadingSpinner.style.display.value.Equals(DisplayStyle.None))
                return; //it means the image is already loading or already shown - no need to do it again.

            // The flag is set before the await, so a second call made while the first load is
            // pending returns at once.
            _thumbnailIsGenerating = true;

            Texture2D image;
            try
            {
                image = await textureLoadTask;
            }
            finally
            {
                // The flag is cleared whether the awaited task completes, faults or is cancelled,
                // so a later call can start the load again.
                _thumbnailIsGenerating = false;
            }

            SetImage(image);
        }

        private void SetImage(Texture2D image)
        {
            Image.style.backgroundImage = new StyleBackground(image);
            Image.style.display = DisplayStyle.Flex;
            LoadingSpinner.style.display = DisplayStyle.None;
        }

        private void OnClickedID(ClickEvent evt)
        {
            // Prevent the event from further propagation, as this Label is a sub element of the whole StudioPartItem of which its own ClickEvent bubbles up.
            evt.StopImmediatePropagation();
            _linkHandler.OpenLink(_data.CatalogURL);
        }

        /// <summary>
        /// Updates the UI elements of the PartItemViewComponent such as part ID and description.
        /// </summary>
        private void UpdateUI()
        {
            Description.text = _data.Description;
            _descriptionTooltipManipulator.TooltipText = _data.Description;
            UpdatePartID();
        }

        /// <summary>
        /// Updates the visual representation of the part ID in the UI.<br/>
        /// Sets the part ID text in `PartID` label, whether it's a custom part or a standard part.<br/>
        /// Handles part ID hyperlinks and click events for opening part catalog URLs if available.
        /// </summary>
        private void UpdatePartID()
        {
            string partID;
            if (_data.IsCustomPart)
            {
                var ldrawFileName = _data.LDrawFileName;
                // This removes the last four characters of the file name. For example, "abc.dat"
                // becomes "abc". A name shorter than four characters makes Substring throw.
                partID = ldrawFileName.Substring(0, ldrawFileName.Length - 4);
            }
            else
            {
                partID = _data.ID;
            }

            _idTooltipManipulator.TooltipText = partID;

            if (!string.IsNullOrEmpty(_data.CatalogURL))
            {
                // The link cursor is attached only while a catalogue URL exists. Setting its
                // target to null detaches it.
                _cursorLinkManipulator.target = PartID; //set link manip
                PartID.RegisterCallback<ClickEvent>(OnClickedID);
                // The text is wrapped in the rich-text link opening tag and the matching closing
                // tags, so the part ID renders as a link.
                PartID.text = VisualElementUtility.FormatLabelLinkOpeningTag(_data.CatalogURL) + partID + "</u></color></link>";
            }
            else
            {
                _cursorLinkManipulator.target = null; //clear link manip

                // This removes the click handler, so a part without a URL never opens a link.
                PartID.UnregisterCallback<ClickEvent>(OnClickedID);
                PartID.text = partID;
            }
        }

        private void InitializeManipulators()
        {
            _idTooltipManipulator = new StudioTooltipManipulator(_tooltipHandler);

            PartID.AddManipulator(_idTooltipManipulator);

            _descriptionTooltipManipulator = new StudioTooltipManipulator(_tooltipHandler);

            Description.AddManipulator(_descriptionTooltipManipulator);

            // This manipulator gets no target here. UpdatePartID attaches it only when a catalogue
            // URL exists.
            _cursorLinkManipulator = new StudioCursorManipulator(_cursorHandler, CursorState.Link);
        }

        private void OnSelected(ClickEvent evt)
        {
            // Clicks on the part ID do not reach this handler, because OnClickedID stops their
            // propagation.
            Selected?.Invoke();
        }

        /// <summary>
        /// Implements the PlaceholderFactory<PartItemData, PartItemViewComponent> in Zenject,
        /// allowing the creation of instances of PartItemViewComponent
        /// </summary>
        public class Factory : PlaceholderFactory<PartItemData, PartItemViewComponent> { }
    }
}
