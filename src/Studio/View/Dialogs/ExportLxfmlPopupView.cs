/*
 * Asks the user to pick an export version from radio choices. The choice is reported either
 * through the Submitted event or through the task returned by AwaitResultAsync. The choices and
 * the preselected option come from the initialization data at construction. Export raises
 * Submitted with the selected index, completes the task and then closes. Close is overridden to
 * raise Cancelled before the base close. The task is cancelled when the view root is destroyed.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Studio.View.Manipulators;
using Studio.View.Overlay;
using System;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;

namespace Studio.View.Dialogs
{
    public class ExportLxfmlPopupView : PopupView, IExportLxfmlPopupView
    {
        private const string k_ExportButtonName = "ExportButton";
        private const string k_CancelButtonName = "CancelButton";
        private const string k_HeaderInfoButtonName = "HeaderInfoButton";
        private const string k_RadioButtonGroupName = "VersionRadioButtonGroup";

        public readonly Button ExportButton;
        public readonly Button CancelButton;
        public readonly Button HeaderInfoButton;
        public readonly RadioButtonGroup RadioButtonGroup;

        public event Action<int> Submitted;
        public event Action Cancelled;

        /// <summary>
        /// Single-use completion source behind AwaitResultAsync. Its TrySet calls make any later
        /// completion a no-op, so a confirm followed by a destroy leaves the confirmed value in
        /// place.
        /// </summary>
        private readonly UniTaskCompletionSource<int> _tcs = new();

        public ExportLxfmlPopupView(IExportLxfmlPopupView.InitializationData initializationData, IViewRoot viewRoot, IOverlayShadowRoot shadowRoot,
            ITooltipHandler<TooltipViewData> tooltipHandler) : base(viewRoot, shadowRoot)
        {
            ExportButton = VisualElement.Q<Button>(k_ExportButtonName);
            CancelButton = VisualElement.Q<Button>(k_CancelButtonName);
            HeaderInfoButton = VisualElement.Q<Button>(k_HeaderInfoButtonName);
            RadioButtonGroup = VisualElement.Q<RadioButtonGroup>(k_RadioButtonGroupName);

            ExportButton.clicked += OnClickConfirm;
            CancelButton.clicked += OnClickCancel;

            // Adds hover tooltip behaviour to the header info button.
            HeaderInfoButton.AddManipulator(new StudioTooltipManipulator(tooltipHandler, null, TooltipKey.None, 0.5f, true));
            
            // RadioButtonGroup.value is an index into choices. SelectedOption is therefore an
            // index, and an index is what Submitted and the task deliver.
            RadioButtonGroup.choices = initializationData.Options;
            RadioButtonGroup.value = initializationData.SelectedOption;
        }

        private void OnClickConfirm()
        {
            var selectedValue = RadioButtonGroup.value;
            Submitted?.Invoke(selectedValue);
            // The result is set before Close, so the task already holds the value when Close runs.
            _tcs.TrySetResult(selectedValue);
            Close();
        }
        private void OnClickCancel()
        {
            // Cancel only closes. The task stays pending until the view root is destroyed.
            Close();
        }

        public override void Close()
        {
            Cancelled?.Invoke();
            base.Close();
        }
        
        protected override void HandleViewRootDestroyed()
        {
            base.HandleViewRootDestroyed();
            // Runs after the base teardown. If the task already completed with a value, this does
            // nothing.
            _tcs.TrySetCanceled();
        }
        
        public UniTask<int> AwaitResultAsync()
        {
            return _tcs.Task;
        }
    }
}
