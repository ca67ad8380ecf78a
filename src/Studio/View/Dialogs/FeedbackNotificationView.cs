/*
 * Runs a slide-in star rating prompt. The panel rises from below while fading in, and the confirm
 * button unlocks once a rating above zero is picked. Confirm raises Confirmed with the rating and
 * plays a flip that swaps in the confirmation content, waits, then slides out and closes. Dismiss
 * raises Dismissed and only slides out before closing. A single flag lets only the first of these
 * two clicks act, and the exit tweens are tied to a token that is cancelled when the view root is
 * destroyed.
 */
using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Animation;
using Studio.UI.Utility;
using Studio.View.Manipulators;
using Studio.View.Overlay;
using Studio.View.SubComponents;
using Studio.View.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.View.Dialogs
{
    public class FeedbackNotificationView : ViewBase, IFeedbackNotificationView
    {
        [VisualElementReference]
        public VisualElement Container { get; private set; }
        [VisualElementReference]
        public Label TitleLabel { get; private set; }
        [VisualElementReference]
        public Label PromptLabel { get; private set; }
        [VisualElementReference]
        public VisualElement StarContainer { get; private set; }
        [VisualElementReference]
        public Button ConfirmButton { get; private set; }
        [VisualElementReference]
        public Button DismissButton { get; private set; }
        [VisualElementReference]
        public VisualElement ConfirmationContainer { get; private set; }
        [VisualElementReference]
        public Label ConfirmationTitleLabel { get; private set; }
        [VisualElementReference]
        public Label ConfirmationTextLabel { get; private set; }
        [VisualElementReference]
        public VisualElement ConfirmationImageElement { get; private set; }

        public StarRatingViewComponent StarRating { get; }
        public IFeedbackNotificationView.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Reads and writes the texture through the element's background style, so the image is
        /// held only on the element.
        /// </summary>
        public Texture2D ConfirmationImage
        {
            get => ConfirmationImageElement.style.backgroundImage.value.texture;
            set => ConfirmationImageElement.style.backgroundImage = value;
        }

        public event Action<int> Confirmed;
        public event Action Dismissed; 
        
        private readonly ITweenRunner _tweenRunner;
        /// <summary>
        /// Cancelled on view root destruction, so submit and dismiss tweens stop with the view.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cancellationTokenSource = new();

        private IFeedbackNotificationView.InitializationData _data;
        /// <summary>
        /// Set by the first confirm or dismiss click. Both handlers return early afterwards, so a
        /// second click during the exit animation does nothing.
        /// </summary>
        private bool _hasBeenSubmitted;

        /// <summary>
        /// Tween timings. A submit runs HalfRotationTime twice, then DelayAfterSubmit, then
        /// AppearTime: 0.2 + 0.2 + 2 + 0.5 = 2.9 before Close.
        /// </summary>
        public const float HalfRotationTime = 0.2f;
        public const float DelayAfterSubmit = 2f;
        public const float AppearTime = 0.5f;
        /// <summary>
        /// How far below its resting place the container starts when it appears; the exit reverses
        /// this.
        /// </summary>
        public const float StartYOffset = 500f;
        
        public FeedbackNotificationView(IViewRoot viewRoot, IScreenRectProviderForViewportArea screenRectProvider,
            ITweenRunner tweenRunner, IFeedbackNotificationView.InitializationData data) : base(viewRoot)
        {
            this.GetVisualElementReferences(VisualElement);
            
            _tweenRunner = tweenRunner;
            
            StarRating = new StarRatingViewComponent(StarContainer, tweenRunner);

            StarRating.RatingValue.ValueChanged += HandleRatingValueChanged;
            ConfirmButton.clicked += HandleConfirmButtonClicked;
            DismissButton.clicked += HandleDismissButtonClicked;

            // Positions the view against the screen rect supplied by the provider.
            VisualElement.AddManipulator(new ScreenRectAnchorManipulator(screenRectProvider));

            _hasBeenSubmitted = false;
            _data = data;
            // Confirm stays disabled until HandleRatingValueChanged sees a rating above zero.
            ConfirmButton.SetEnabled(false);
            // The confirmation content stays hidden until the middle of the submit flip.
            ConfirmationContainer.style.display = DisplayStyle.None;
            UpdateUI();
            // Starts the entrance animation at once. Unlike the exit tweens, it is not tied to the
            // cancellation token.
            AnimateAppear().Play(_tweenRunner);
        }
        
        protected override void HandleViewRootDestroyed()
        {
            base.HandleViewRootDestroyed();
            _cancellationTokenSource.Cancel();
        }

        private void UpdateUI()
        {
            TitleLabel.text = _data.Title;
            PromptLabel.text = _data.Prompt;
            ConfirmButton.text = _data.ConfirmText;
            DismissButton.text = _data.DismissText;
            ConfirmationTitleLabel.text = _data.ConfirmationTitle;
            ConfirmationTextLabel.text = _data.ConfirmationText;
            ConfirmationImageElement.style.display = _data.HasConfirmationImage ? DisplayStyle.Flex : DisplayStyle.None;
            // Assigned even when HasConfirmationImage is false; only the display style decides
            // whether it shows.
            ConfirmationImage = _data.ConfirmationImage;
        }

        private TweenBuilder AnimateAppear()
        {
            var translationBuilder = UIToolkitTweens.AnimateTranslation(Container,
                new Vector2(0, StartYOffset), Vector2.zero, AppearTime);

            var opacityBuilder = UIToolkitTweens.AnimateOpacity(Container, 0, 1, AppearTime);
            // The slide and the fade run side by side over the same AppearTime.
            return translationBuilder.AddConcurrent(ref opacityBuilder);
        }

        private TweenBuilder AnimateSubmit()
        {
            // First half of the flip: the container shrinks to zero width while keeping its
            // height. The callback then reveals the confirmation content while the container is
            // edge-on.
            var scaleXBuilder = UIToolkitTweens.AnimateScale(Container, null, new Vector2(0, 1), HalfRotationTime);
            scaleXBuilder = scaleXBuilder.AddCallback(() => ConfirmationContainer.style.display = DisplayStyle.Flex);
            // The second half scales back to full size, so the new content appears to turn into
            // view.
            var scaleXBuilder2 = UIToolkitTweens.AnimateScale(Container, null, Vector2.one, HalfRotationTime);
            scaleXBuilder = scaleXBuilder.AddSequential(ref scaleXBuilder2);
            scaleXBuilder = scaleXBuilder.AddDelay(DelayAfterSubmit);
            var animateAppear = AnimateAppear();
            // The reversed entrance slides the container down by StartYOffset and fades it out,
            // after which Close runs.
            animateAppear = animateAppear.Reverse();
            scaleXBuilder = scaleXBuilder.AddSequential(ref animateAppear);
            return scaleXBuilder.AddCallback(Close);
        }

        private TweenBuilder AnimateDismiss()
        {
            var appearSequence = AnimateAppear();
            appearSequence = appearSequence.Reverse();
            return appearSequence.AddCallback(Close);
        }

        private void HandleRatingValueChanged(int x, int value)
        {
            // A rating of 0 means nothing is chosen, so confirm is enabled only for ratings of 1
            // and up.
            ConfirmButton.SetEnabled(value > 0);
        }

        private void HandleConfirmButtonClicked()
        {
            if (_hasBeenSubmitted)
            {
                return;
            }
            _hasBeenSubmitted = true;
            // Reads the rating at click time and raises Confirmed before the animation, so
            // listeners do not wait out the 2.9 of tweens.
            Confirmed?.Invoke(StarRating.RatingValue.Value);
            AnimateSubmit().Play(_tweenRunner).UseCancellationToken(_cancellationTokenSource.Token);
        }

        private void HandleDismissButtonClicked()
        {
            if (_hasBeenSubmitted)
            {
                return;
            }
            _hasBeenSubmitted = true;
            Dismissed?.Invoke();
            // Dismissed is raised before the slide-out starts. Close runs only when the reversed
            // entrance finishes, unless the token cancels it first.
            AnimateDismiss().Play(_tweenRunner).UseCancellationToken(_cancellationTokenSource.Token);
        }
    }
}
