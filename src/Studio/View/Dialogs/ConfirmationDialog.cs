/*
 * Shows a yes/no popup built from title, content and button texts given at construction, and
 * reports the user's choice through Submitted. SetupUI looks up the named elements, fills their
 * text and hooks the click handlers. It runs again after a view reload because the elements are
 * then looked up anew. Confirm raises true, while cancel and the close button raise false before
 * the popup closes.
 */
using Studio.UI;
using UnityEngine.UIElements;
using Studio.View.Overlay;
using System;

namespace Studio.View.Dialogs
{
    public class ConfirmationDialog : PopupView, IConfirmationDialog
    {
        public event Action<bool> Submitted;

        public Label ContentLabel { get; private set; }

        public Button ConfirmButton { get; private set; }

        public Button CancelButton { get; private set; }

        /// <summary>
        /// These names must match the elements in the dialog's layout. Q returns null for a missing
        /// name, and the text assignments in SetupUI would then throw.
        /// </summary>
        private const string k_ContentLabelName = "ContentLabel";
        private const string k_ConfirmButtonName = "ConfirmButton";
        private const string k_CancelButtonName = "CancelButton";
        private IConfirmationDialog.InitializationData _data;

        public ConfirmationDialog(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot,
            IConfirmationDialog.InitializationData data) : base(viewRoot, shadowRoot)
        {
            _data = data;
            SetupUI();
        }

        private void SetupUI()
        {
            ContentLabel = VisualElement.Q<Label>(k_ContentLabelName);
            ConfirmButton = VisualElement.Q<Button>(k_ConfirmButtonName);
            CancelButton = VisualElement.Q<Button>(k_CancelButtonName);

            // TitleLabel comes from the base popup view, not from the lookups above.
            TitleLabel.text = _data.Title;
            ContentLabel.text = _data.Content;
            ConfirmButton.text = _data.ConfirmButtonText;
            CancelButton.text = _data.CancelButtonText;

            ConfirmButton.clicked += OnClickConfirm;
            CancelButton.clicked += OnClickCancel;
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }

        private void OnClickConfirm()
        {
            Submitted?.Invoke(true);
            Close();
        }
        private void OnClickCancel()
        {
            Submitted?.Invoke(false);
            Close();
        }

        protected override void OnClickClose()
        {
            // Closing through the base close button counts as a decline, so listeners get false
            // rather than no answer.
            Submitted?.Invoke(false);
            base.OnClickClose();
        }
    }
}
