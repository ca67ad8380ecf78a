/*
 * Shows a tooltip through an injected handler once the pointer has rested on the target for a
 * delay, and hides it on leave. Each enter cancels any pending show and starts a new delay that
 * can be cancelled. Leaving hides the tooltip at once and cancels the pending show. A click can
 * show it straight away, and the handler decides from the current data whether the click stops
 * propagating.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.UI.Handler;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Manipulators
{
    public class TooltipManipulator<T> : Manipulator
    {
        readonly ITooltipHandler<T> _tooltipHandler;
        readonly float _timeDelay;
        readonly bool _allowClick;

        /// <summary>
        /// Belongs to the most recent enter; cancelling it stops that enter's delayed show.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        public T TooltipData { get; set; }
        public bool Enabled { get; set; } = true;

        public TooltipManipulator(ITooltipHandler<T> tooltipHandler, T tooltipData, float timeDelay = 0.5f, bool allowClick = false)
        {
            _tooltipHandler = tooltipHandler;
            _allowClick = allowClick;
            _timeDelay = timeDelay;
            TooltipData = tooltipData;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseEnterEvent>(MouseEnter);
            target.RegisterCallback<MouseLeaveEvent>(MouseLeave);
            target.RegisterCallback<ClickEvent>(MouseClick);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseEnterEvent>(MouseEnter);
            target.UnregisterCallback<MouseLeaveEvent>(MouseLeave);
            target.UnregisterCallback<ClickEvent>(MouseClick);
        }

        async UniTask ShowTooltipAfterDelay(CancellationToken cancellationToken)
        {
            // Cancelling ends the await before ShowTooltip can run; the delay is in seconds, 0.5
            // by default.
            await UniTask.Delay(TimeSpan.FromSeconds(_timeDelay), cancellationToken: cancellationToken);
            ShowTooltip();
        }

        void MouseEnter(MouseEnterEvent e)
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            // Enabled is checked only here, so turning it off while a delay is pending does not
            // stop that show.
            if (Enabled)
            {
                ShowTooltipAfterDelay(_cancellationTokenSource.Token).Forget();
            }
        }

        void MouseLeave(MouseLeaveEvent e)
        {
            _tooltipHandler.HideTooltip();
            _cancellationTokenSource?.Cancel();
        }

        void MouseClick(ClickEvent evt)
        {
            if (_allowClick)
            {
                ShowTooltip();
            }

            if (_tooltipHandler.ShouldStopClickPropagation(TooltipData))
            {
                evt.StopImmediatePropagation();
            }
        }

        void ShowTooltip()
        {
            // Passes the element's own tooltip string along with TooltipData.
            _tooltipHandler.ShowTooltip(TooltipData, target.tooltip);
        }
    }
}
