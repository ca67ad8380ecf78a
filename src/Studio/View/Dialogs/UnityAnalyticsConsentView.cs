/*
 * Consent popup for analytics collection with two modes chosen by Data.HasPreviouslyConfirmed. On
 * first launch it shows Accept and Decline, which submit opted in or out with no data deletion; on
 * a revisit it shows a tracking toggle, a Confirm button and, when opting out after data was
 * tracked, a delete-previous-data option. Setting Data or changing the tracking toggle updates a
 * working copy and reruns UpdateUI, and each submit raises Submitted once and then closes the
 * popup.
 */
using System;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.Overlay;
using UnityEngine.UIElements;

namespace Studio.View.Dialogs
{
    public class UnityAnalyticsConsentView : PopupView, IUnityAnalyticsConsentView
    {
        private const string k_EnableTrackingToggleName = "EnableTrackingToggle";
        private const string k_DeletePreviousDataToggleName = "DeletePreviousDataToggle";
        private const string k_DeletePreviousDataElementName = "DeletePreviousDataElement";
        private const string k_ConfirmButtonName = "ConfirmButton";
        private const string k_AcceptButtonName = "AcceptButton";
        private const string k_DeclineButtonName = "DeclineButton";
        private const string k_FirstLaunchContentName = "FirstLaunchContent";
        private const string k_RevisitContentName = "RevisitContent";
        private const string k_MainLabelName = "MainLabel";
        private const string k_InstructionLabelName = "InstructionLabel";

        public const string CopyTextInstructionFirstLaunch = "Please accept or decline the collection of this data across the Studio app.";
        public const string CopyTextInstructionNotFirstLaunch = "Please enable or disable the data collection toggle below and click the “Confirm my choice” button to consent or opt-out of the collection of this data across the Studio app.";

        public Toggle EnableTrackingToggle { get; private set; }
        public Toggle DeletePreviousDataToggle { get; private set; }

        public VisualElement DeletePreviousDataElement { get; private set; }
        public Button ConfirmButton { get; private set; }

        public Button AcceptButton { get; private set; }
        public Button DeclineButton { get; private set; }

        public VisualElement FirstLaunchContent { get; private set; }

        public VisualElement RevisitContent { get; private set; }

        public Label MainLabel { get; private set; }
        public Label InstructionLabel { get; private set; }

        /// <summary>
        /// Assigning Data rerenders at once; until then UpdateUI works from the field's default
        /// value.
        /// </summary>
        public IUnityAnalyticsConsentView.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        public event Action<IUnityAnalyticsConsentView.Result> Submitted;

        private readonly ILinkHandler _linkHandler;
        private readonly ICursorHandler<CursorState> _cursorHandler;
        /// <summary>
        /// Working copy: the tracking toggle writes IsOptedIn into it, and Confirm reads from it
        /// instead of from the toggle.
        /// </summary>
        private IUnityAnalyticsConsentView.InitializationData _data;

        public UnityAnalyticsConsentView(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, ILinkHandler linkHandler, ICursorHandler<CursorState> cursorHandler) : base(viewRoot, shadowRoot)
        {
            _linkHandler = linkHandler;
            _cursorHandler = cursorHandler;

            SetupUI();
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();

            SetupUI();
        }

        private void SetupUI()
        {
            EnableTrackingToggle = VisualElement.Q<Toggle>(k_EnableTrackingToggleName);
            DeletePreviousDataToggle = VisualElement.Q<Toggle>(k_DeletePreviousDataToggleName);
            DeletePreviousDataElement = VisualElement.Q<VisualElement>(k_DeletePreviousDataElementName);
            ConfirmButton = VisualElement.Q<Button>(k_ConfirmButtonName);

            AcceptButton = VisualElement.Q<Button>(k_AcceptButtonName);
            DeclineButton = VisualElement.Q<Button>(k_DeclineButtonName);

            FirstLaunchContent = VisualElement.Q<VisualElement>(k_FirstLaunchContentName);
            RevisitContent = VisualElement.Q<VisualElement>(k_RevisitContentName);
            MainLabel = VisualElement.Q<Label>(k_MainLabelName);
            InstructionLabel = VisualElement.Q<Label>(k_InstructionLabelName);

            ConfirmButton.clicked += HandleConfirmButtonClicked;
            AcceptButton.clicked += HandleAcceptButtonClicked;
            DeclineButton.clicked += HandleDeclineButtonClicked;

            EnableTrackingToggle.RegisterCallback<ChangeEvent<bool>>(HandleEnableTrackingToggleValueChanged);
            MainLabel.AddManipulator(new StudioCursorManipulator(_cursorHandler, CursorState.Link, true));
            // Links in MainLabel's text open through the injected link handler, with the link
            // cursor shown over the label.
            MainLabel.AddManipulator(new UI.Manipulators.LinkClickManipulator(_linkHandler));

            UpdateUI();
        }

        private void UpdateUI()
        {
            // Setting a toggle value sends ChangeEvent only when the value differs, so this write
            // made from the change handler does not loop back.
            EnableTrackingToggle.value = _data.IsOptedIn;
            // Every refresh clears the delete choice, so turning tracking on and off again
            // requires ticking delete anew.
            DeletePreviousDataToggle.value = false;
            FirstLaunchContent.style.display = !_data.HasPreviouslyConfirmed ? DisplayStyle.Flex : DisplayStyle.None;
            RevisitContent.style.display = _data.HasPreviouslyConfirmed ? DisplayStyle.Flex : DisplayStyle.None;
            InstructionLabel.text = _data.HasPreviouslyConfirmed ? CopyTextInstructionNotFirstLaunch : CopyTextInstructionFirstLaunch;

            // In first-launch mode the delete element's display is left as it was.
            if (_data.HasPreviouslyConfirmed)
            {
                // Delete is offered only when data was tracked before and the user is currently
                // opted out.
                DeletePreviousDataElement.style.display = _data.HasPreviouslyTrackedData && !_data.IsOptedIn ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        private void HandleConfirmButtonClicked()
        {
            // Example: a revisit with tracked data, the toggle turned off and delete ticked gives
            // Submit(false, true); with tracking on, the delete flag is forced false whatever the
            // delete toggle shows.
            Submit(_data.IsOptedIn, !_data.IsOptedIn && DeletePreviousDataToggle.value);
        }

        private void HandleAcceptButtonClicked()
        {
            Submit(true, false);
        }

        private void HandleDeclineButtonClicked()
        {
            Submit(false, false);
        }

        /// <summary>
        /// Listeners get the result before the popup closes.
        /// </summary>
        private void Submit(bool isOptedIn, bool deleteData)
        {
            Submitted?.Invoke(new IUnityAnalyticsConsentView.Result
            {
                IsOptedIn = isOptedIn,
                DeleteData = deleteData
            });

            Close();
        }

        private void HandleEnableTrackingToggleValueChanged(ChangeEvent<bool> evt)
        {
            // Only the working copy changes here; nothing is submitted until Confirm.
            _data.IsOptedIn = evt.newValue;
            UpdateUI();
        }
    }
}
