/*
 * Shows a tooltip through the tooltip service after a delay, polled from Tick, which Zenject calls
 * each frame for a bound ITickable. Subclasses decide when the tooltip should show or counts as
 * dismissed; Tick starts one cancellable delayed show, re-sends the text every frame while it is
 * shown, and hides it and cancels any pending delay when showing stops.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Presentation.Services;
using Zenject;
using UnityEngine;

namespace Script.UI_Script
{
    public abstract class FloatingTooltipBase : ITickable
    {
        /// <summary>
        /// Delay in seconds before the tooltip first appears.
        /// </summary>
        protected float _timeDelay = 0.5f;
        protected string _tooltipText = "tooltip text";
        
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isOnDelay;
        private bool _isShowingTooltip;
        protected ITooltipService _tooltipService;
        protected abstract bool HasDismissed();
        protected abstract bool ShouldShowTooltip();

        public void Tick()
        {
            // Once the delay is over, the text is re-sent every frame, so a changed _tooltipText
            // is picked up.
            if (_isShowingTooltip && !_isOnDelay)
            {
                ShowTooltip();
            }

            if (!_isShowingTooltip && HasDismissed())
            {
                return;
            }
            
            if (ShouldShowTooltip())
            {
                // A non-null source means a delayed show is already running or has finished; only
                // HideTooltip clears it.
                if (_cancellationTokenSource != null)
                {
                    return;
                }

                _cancellationTokenSource = new CancellationTokenSource();
                ShowTooltipAfterDelay(_cancellationTokenSource.Token).Forget();
                return;
            }

            if (_isShowingTooltip)
            {
                HideTooltip();
            }
        }

        private async UniTask ShowTooltipAfterDelay(CancellationToken cancellationToken)
        {
            // Set before awaiting so that a hide during the delay cancels this token; on cancel
            // the await stops and ShowTooltip is not reached.
            _isShowingTooltip = true;
            _isOnDelay = true;
            await UniTask.Delay(System.TimeSpan.FromSeconds(_timeDelay), cancellationToken: cancellationToken);
            _isOnDelay = false;
            ShowTooltip();
        }

        private void ShowTooltip()
        {
            _tooltipService?.ShowTooltip(_tooltipText ?? "");
        }

        private void HideTooltip()
        {
            _tooltipService.HideTooltip();
            _isShowingTooltip = false;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = null;
        }
    }
}
