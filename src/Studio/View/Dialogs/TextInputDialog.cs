/*
 * Dialog that asks for one line of text and reports (confirmed, inputValue) once it closes. The
 * confirm button, or Enter or keypad Enter in the input field, records a confirmed result; the
 * close button records an unconfirmed one; AwaitSubmitAsync waits for the close and then returns
 * whatever was recorded.
 */
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Controls;
using Studio.UI.Utility;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.View.Dialogs
{
    public class TextInputDialog : PopupView, ITextInputDialog
    {
        private const string k_ContentLabelName = "ContentLabel";
        private const string k_InputFieldName = "UserInputField";
        private const string k_ConfirmButtonName = "OkayButton";

        private readonly ITextInputDialog.InitializationData _data;

        /// <summary>
        /// Stays (false, null) unless a confirm or close handler runs before the dialog closes.
        /// </summary>
        private (bool confirmed, string inputValue) _result;

        private Label _contentLabel;
        private TextFieldWithPlaceholder _inputField;
        private Button _confirmButton;

        public TextInputDialog(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, ITextInputDialog.InitializationData data) : base(viewRoot, shadowRoot)
        {
            _data = data;
            SetupUI(_data);
        }

        private void SetupUI(ITextInputDialog.InitializationData data)
        {
            _contentLabel = VisualElement.Q<Label>(k_ContentLabelName);
            _confirmButton = VisualElement.Q<Button>(k_ConfirmButtonName);
            _inputField = VisualElement.Q<TextFieldWithPlaceholder>(k_InputFieldName);

            TitleLabel.text = data.Title;
            _contentLabel.text = data.Content;
            _confirmButton.text = data.ConfirmButtonText;
            _inputField.PlaceholderString = data.Placeholder;

            _confirmButton.clicked += OnClickConfirm;
            _inputField.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode is KeyCode.Return or KeyCode.KeypadEnter)
                {
                    OnClickConfirm();
                    // Stops the Enter key from travelling further once it has confirmed.
                    evt.StopPropagation();
                }
            });
        }


        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI(_data);
        }

        private void OnClickConfirm()
        {
            _result = (true, _inputField.text);
            Close();
        }

        protected override void OnClickClose()
        {
            // Cancel still returns the typed text, but confirmed is false, so callers must check
            // that flag.
            _result = (false, _inputField.text);
            base.OnClickClose();
        }

        public async UniTask<(bool confirmed, string inputValue)> AwaitSubmitAsync()
        {
            // _result must already be set when the close completes, which is why both handlers
            // assign it before calling Close.
            await AwaitClose();
            return _result;
        }
    }
}
