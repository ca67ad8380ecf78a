/*
 * Two-choice dialog that reports a bool: Yes gives true, and No or the close button give false,
 * each raising Submitted and completing the awaited task before closing. If the view root is
 * destroyed before any choice, the task is canceled and Submitted is not raised.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Utility;
using Studio.View.Overlay;
using UnityEngine.UIElements;

namespace Studio.View.Dialogs
{
    public class YesNoDialog : PopupView, IYesNoDialog
    {
        private const string k_ContentLabelName = "ContentLabel";
        private const string k_YesButtonName = "YesButton";
        private const string k_NoButtonName = "NoButton";

        private readonly IYesNoDialog.InitializationData _data;

        public event Action<bool> Submitted;

        /// <summary>
        /// Created lazily by AwaitResultAsync; without it the result reaches listeners only through
        /// Submitted.
        /// </summary>
        private UniTaskCompletionSource<bool> _taskCompletionSource;
        /// <summary>
        /// True once a choice is delivered, so destruction afterwards does not try to cancel a
        /// completed task.
        /// </summary>
        private bool _isClosed;

        public UniTask<bool> AwaitResultAsync()
        {
            // Repeat calls share one source.
            _taskCompletionSource ??= new UniTaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        public Label ContentLabel { get; private set; }
        public Button YesButton { get; private set; }
        public Button NoButton { get; private set; }

        public YesNoDialog(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, IYesNoDialog.InitializationData data) : base(viewRoot, shadowRoot)
        {
            _data = data;
            SetupUI();
        }

        private void SetupUI()
        {
            ContentLabel = VisualElement.Q<Label>(k_ContentLabelName);
            YesButton = VisualElement.Q<Button>(k_YesButtonName);
            NoButton = VisualElement.Q<Button>(k_NoButtonName);

            TitleLabel.text = _data.Title;
            ContentLabel.text = _data.Content;

            // Null or empty button texts keep the labels from the layout.
            if (!string.IsNullOrEmpty(_data.YesButtonText))
            {
                YesButton.text = _data.YesButtonText;
            }

            if (!string.IsNullOrEmpty(_data.NoButtonText))
            {
                NoButton.text = _data.NoButtonText;
            }

            YesButton.clicked += OnClickYes;
            NoButton.clicked += OnClickNo;
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();

            SetupUI();
        }


        private void OnClickYes()
        {
            Submitted?.Invoke(true);
            _taskCompletionSource?.TrySetResult(true);
            _isClosed = true;
            Close();
        }

        private void OnClickNo()
        {
            Submitted?.Invoke(false);
            _taskCompletionSource?.TrySetResult(false);
            _isClosed = true;
            Close();
        }

        /// <summary>
        /// Closing counts as No: listeners and the awaited task both receive false.
        /// </summary>
        protected override void OnClickClose()
        {
            Submitted?.Invoke(false);
            _taskCompletionSource?.TrySetResult(false);
            _isClosed = true;
            base.OnClickClose();
        }

        protected override void HandleViewRootDestroyed()
        {
            base.HandleViewRootDestroyed();

            if (!_isClosed)
            {
                // Cancellation makes an awaiting caller's await throw OperationCanceledException
                // instead of returning false.
                _taskCompletionSource?.TrySetCanceled();
            }
        }
    }
}
