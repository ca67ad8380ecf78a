/*
 * Shared base for dialogs with one Okay button that report a typed result. Okay and close both
 * build a TSubmit through GetSubmitData, raise Submitted and complete the awaited task;
 * destruction of the view root cancels the task if neither happened first. Subclasses supply
 * GetSubmitData and may extend SetupUI, which runs on injection and again on every view reload.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Utility;
using Studio.View.Overlay;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.Dialogs
{
    public abstract class OkayDialogBase<TData, TSubmit> : PopupView, IOkayDialog<TSubmit>
        where TData : struct, IOkayDialogInitializationData
    {
        public event Action<TSubmit> Submitted;

        [VisualElementReference]
        public Label ContentLabel { get; private set; }
        [VisualElementReference]
        public Button OkayButton { get; private set; }
        protected TData Data { get; }

        /// <summary>
        /// Created lazily by AwaitResultAsync; while it is null, results reach listeners only
        /// through Submitted.
        /// </summary>
        private UniTaskCompletionSource<TSubmit> _completionSource;
        /// <summary>
        /// Set once a result is delivered, so a later view-root destruction leaves the completed
        /// task alone.
        /// </summary>
        private bool _isCompleted;

        public OkayDialogBase(IViewRoot viewRoot, IOverlayShadowRoot shadowRoot, TData data)
            : base(viewRoot, shadowRoot)
        {
            Data = data;

            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
        }

        /// <summary>
        /// Zenject calls this after the constructor, so Data and the element references are already
        /// set.
        /// </summary>
        [Inject]
        protected virtual void SetupUI()
        {
            TitleLabel.text = Data.Title;
            ContentLabel.text = Data.Content;

            // A null or empty OkayButtonText keeps the button label from the layout.
            if (!string.IsNullOrEmpty(Data.OkayButtonText))
            {
                OkayButton.text = Data.OkayButtonText;
            }

            OkayButton.clicked += OnClickOkay;
        }

        public UniTask<TSubmit> AwaitResultAsync()
        {
            // Repeat calls share one source; only a call made before the dialog finishes receives
            // a result.
            _completionSource ??= new UniTaskCompletionSource<TSubmit>();

            return _completionSource.Task;
        }

        protected abstract TSubmit GetSubmitData(bool isOkay);

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();

            VisualElementUtility.GetVisualElementReferences(this, VisualElement);

            SetupUI();
        }

        private void OnClickOkay()
        {
            TSubmit submitData = GetSubmitData(true);
            Submitted?.Invoke(submitData);
            _completionSource?.TrySetResult(submitData);
            _isCompleted = true;
            Close();
        }

        protected override void OnClickClose()
        {
            TSubmit submitData = GetSubmitData(false);
            Submitted?.Invoke(submitData);
            _completionSource?.TrySetResult(submitData);
            _isCompleted = true;
            base.OnClickClose();
        }

        protected override void HandleViewRootDestroyed()
        {
            base.HandleViewRootDestroyed();

            if (!_isCompleted)
            {
                _completionSource?.TrySetCanceled();
                _isCompleted = true;
            }
        }
    }
}
