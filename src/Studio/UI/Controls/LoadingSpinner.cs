/*
 * Rotates the element continuously while it is attached to a panel and its resolved display is
 * flex. Attach, detach and geometry-change events call UpdateState, which starts or cancels a
 * single async per-frame loop tracked by a CancellationTokenSource. The loop resets the rotation,
 * measures time with a Stopwatch and sets the z angle from elapsed seconds times Speed, given in
 * degrees per second. Speed defaults to 360 and can be set from the UXML speed attribute.
 */
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;

namespace Studio.UI.Controls
{
    public class LoadingSpinner : VisualElement
    {
        public class UxmlFactory : UxmlFactory<LoadingSpinner, UxmlTraits> { }

        public class UxmlTraits : VisualElement.UxmlTraits
        {
            readonly UxmlFloatAttributeDescription _speedAttribute = new UxmlFloatAttributeDescription
            {
                name = "speed", defaultValue = 360f
            };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var spinner = (LoadingSpinner)ve;

                spinner.Speed = _speedAttribute.GetValueFromBag(bag, cc);
            }
        }

        /// <summary>
        /// The curve is linear from (0,0) to (1,1) and loops on both sides, so Evaluate returns the
        /// fractional part of its input; for example, Evaluate(2.25) is 0.25.
        /// </summary>
        static readonly AnimationCurve s_AnimationCurve = new(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1))
        {
            postWrapMode = WrapMode.Loop, preWrapMode = WrapMode.Loop
        };

        public float Speed { get; set; } = 360;

        /// <summary>
        /// This is non-null exactly while a loop is meant to be running; UpdateState uses that as
        /// the animating flag.
        /// </summary>
        CancellationTokenSource _animationToken;
        Stopwatch _stopwatch;

        bool _inPanel;

        public LoadingSpinner()
        {
            RegisterCallback<AttachToPanelEvent>(HandleAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(HandleDetachFromPanel);
            RegisterCallback<GeometryChangedEvent>(HandleGeometryChanged);
        }

        void HandleAttachToPanel(AttachToPanelEvent evt)
        {
            _inPanel = true;
            UpdateState();
        }

        void HandleDetachFromPanel(DetachFromPanelEvent evt)
        {
            _inPanel = false;
            UpdateState();
        }

        void HandleGeometryChanged(GeometryChangedEvent evt)
        {
            // Occasionally we may get a geometry changed event when not in a panel.
            if (_inPanel) UpdateState();
        }

        void UpdateState()
        {
            // Switching display to none or back changes layout, and the geometry-change handler
            // re-runs this check.
            bool shouldAnimate = resolvedStyle.display == DisplayStyle.Flex && _inPanel;
            bool animating = _animationToken != null;

            // The source is cancelled, disposed and nulled, so a later call sees the spinner as
            // idle and can start a fresh loop.
            if (animating && !shouldAnimate)
            {
                _animationToken.Cancel();
                _animationToken.Dispose();
                _animationToken = null;
            }
            else if (!animating && shouldAnimate)
            {
                _animationToken = new CancellationTokenSource();
                // AnimateTask returns UniTaskVoid, so Forget starts it without awaiting it.
                // Cancellation ends the loop either at the while check or by NextFrame throwing.
                AnimateTask(_animationToken.Token).Forget();
            }
        }

        async UniTaskVoid AnimateTask(CancellationToken token)
        {
            transform.rotation = Quaternion.identity;
            // One stopwatch is reused across restarts; Restart zeroes it so each loop begins at
            // angle 0.
            _stopwatch ??= new Stopwatch();
            _stopwatch.Restart();

            while (!token.IsCancellationRequested)
            {
                // The loop waits a frame before each update, including the first.
                await UniTask.NextFrame(token);

                float time = (float)_stopwatch.Elapsed.TotalSeconds;

                // Wall-clock time is used rather than frame counts. For example, with Speed 360 at
                // 2.25 s the curve gets 2.25, returns 0.25, and the angle is 90 degrees; with
                // Speed 720 one turn takes 0.5 s.
                transform.rotation = Quaternion.Euler(0, 0, s_AnimationCurve.Evaluate(time * Speed / 360) * 360);
            }
        }
    }
}
