/*
 * Popup dialog with yes and no buttons that reports the choice through Submitted and then closes.
 * It finds its child elements by name with Q. SetupUI runs from the constructor and again after
 * each view reload, so the lookups, texts and click handlers are applied to the current element
 * tree. Yes reports true, while no and the close button report false.
 */
using System;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class YesNoDialog : PopupView, IYesNoDialog
    {
        /// <summary>
        /// Names the Q calls look up in the dialog's visual tree; if they don't match the layout,
        /// the lookups fail.
        /// </summary>
        private const string k_ContentLabelName = "ContentLabel";
        private const string k_YesButtonName = "YesButton";
        private const string k_NoButtonName = "NoButton";

        public Label ContentLabel { get; private set; }
        public Button YesButton { get; private set; }
        public Button NoButton { get; private set; }

        private IYesNoDialog.InitializationData _data;

        public event Action<bool> Submitted;

        public YesNoDialog(IViewRoot viewRoot, IShadowRoot shadowRoot, IYesNoDialog.InitializationData data)
            : base(viewRoot, shadowRoot)
        {
            _data = data;
            SetupUI();
        }

        private void SetupUI()
        {
            ContentLabel    = VisualElement.Q<Label>(k_ContentLabelName);
            YesButton       = VisualElement.Q<Button>(k_YesButtonName);
            NoButton        = VisualElement.Q<Button>(k_NoButtonName);
            
            TitleLabel.text  = _data.Title;
            ContentLabel.text = _data.Content;
            // A null or empty text leaves the button's existing label in place.
            if (!string.IsNullOrEmpty(_data.YesButtonText))
            {
                YesButton.text = _data.YesButtonText;
            }
            if (!string.IsNullOrEmpty(_data.NoButtonText))
            {
                NoButton.text = _data.NoButtonText;
            }

            YesButton.clicked += OnClickYes;
            NoButton.clicked  += OnClickNo;
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }

        private void OnClickYes()
        {
            Submitted?.Invoke(true);
            Close();
        }

        private void OnClickNo()
        {
            Submitted?.Invoke(false);
            Close();
        }

        protected override void OnClickClose()
        {
            // Closing with the close button counts as no, so listeners receive false rather than
            // no event at all.
            Submitted?.Invoke(false);
            base.OnClickClose();
        }
    }
}
