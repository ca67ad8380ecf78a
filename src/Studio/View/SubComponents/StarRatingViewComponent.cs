using Studio.UI.Utility;
using System.Collections.Generic;
using System.Threading;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Animation;
using UnityEngine.UIElements;

namespace Studio.View.SubComponents
{
    /// <summary>
    ///   Implements a component that displays the rating of LEGO Sets as a series of stars.
    ///   Provides functionality to display a rating and to receive user-assigned ratings
    ///   from hovering over the star pattern and clicking on a specific star index.
    /// </summary>
    public class StarRatingViewComponent : IToolkitViewComponent
    {
        /// <summary>
        /// Stars are looked up as Star1, Star2, and so on; the lookup stops at the first missing
        /// number, so a gap in the numbering hides every star after it.
        /// </summary>
        public const string StarElementNameFormat = "Star{0}";
        public const string StarFilledClassName = "star-rating__star--filled";
        public const float ScaleAnimationDuration = 0.125f;
        public const float ScaleAnimationTarget = 1.25f;
        private CancellationTokenSource _animateScaleTaskCancellation;
        private readonly ITweenRunner _tweenRunner;

        ///<inheritdoc/>
        public VisualElement RootElement { get; }

        /// <summary>
        /// All the star visual elements found in the visual tree. </summary>
        /// <returns>
        /// Returns a list of all the star visual elements found in the visual tree.
        /// </returns>
        public List<VisualElement> StarElements { get; }

        /// <summary>
        /// Observable value for the rating, ranges from 0 to the maximum amount of stars there are </summary>
        public IObservableValue<int> RatingValue { get; } = new ObservableValue<int>(0);

        /// <summary>
        /// The star list is fixed here. Stars added to the tree later are never found, and stars
        /// removed later remain in the list.
        /// </summary>
        public StarRatingViewComponent(VisualElement rootElement, ITweenRunner tweenRunner)
        {
            RootElement = rootElement;
            _tweenRunner = tweenRunner;
            StarElements = new List<VisualElement>();
            var starIndex = 0;
            while (true)
            {
                var starElementName = string.Format(StarElementNameFormat, starIndex + 1);
                var starElement = rootElement.Q(starElementName);
                if (starElement == null)
                {
                    break;
                }

                StarElements.Add(starElement);
                starIndex++;
            }

            // Every star starts unfilled. This does not raise ValueChanged, because RatingValue is
            // not set.
            UpdateStarValues(0); //initialize to 0 star
            RatingValue.ValueChanged += HandleRatingValueChanged;
            RootElement.RegisterCallback<PointerMoveEvent>(HandlePointerMove);
            RootElement.RegisterCallback<ClickEvent>(HandleClick);
            RootElement.RegisterCallback<PointerLeaveEvent>(HandlePointerLeave);
        }


        private void HandleRatingValueChanged(int x, int value)
        {
            UpdateStarValues(value);
        }


        private void HandlePointerMove(PointerMoveEvent evt)
        {
            // Hovering shows a preview only. RatingValue keeps its value until a click.
            var currentStarValue = GetStarValueFromXPosition(evt.position.x);
            UpdateStarValues(currentStarValue);
        }


        private void HandleClick(ClickEvent evt)
        {
            var currentStarValue = GetStarValueFromXPosition(evt.position.x);
            // Setting the value raises ValueChanged, which refills the stars from the clicked
            // value.
            RatingValue.Value = currentStarValue;
            AnimateScale(currentStarValue);
        }


        private void HandlePointerLeave(PointerLeaveEvent evt)
        {
            // Leaving the component drops the hover preview and shows the stored rating again.
            UpdateStarValues(RatingValue.Value);
        }


        /// <summary>
        /// The result is how many stars have their worldBound.x to the left of the pointer, but
        /// never less than 1. For example, a pointer past the x of the first three stars out of
        /// five gives 3, and a pointer before the first star gives 1. Because of this, a click can
        /// never set the rating to 0.
        /// </summary>
        private int GetStarValueFromXPosition(float x)
        {
            var count = 1; //in the rare case that no star rating is found, just assume the first star
            for (var i = 0; i < StarElements.Count; i++)
            {
                var starRight = StarElements[i].worldBound.x;
                // The loop stops at the first star whose x is not passed, so the stars must be in
                // left-to-right order.
                if (!(x > starRight))
                {
                    break;
                }

                count = i + 1;
            }

            return count;
        }


        /// <summary>
        /// Stars with an index below value get the filled class, and the rest lose it. A value of 0
        /// clears all stars, and a value at or above the star count fills all of them.
        /// </summary>
        private void UpdateStarValues(int value)
        {
            for (var i = 0; i < StarElements.Count; i++)
            {
                StarElements[i].EnableInClassList(StarFilledClassName, i < value);
            }
        }


        private void AnimateScale(int starCount)
        {
            // A new click cancels the running bounce, so tweens from earlier clicks never stack on
            // the same stars.
            _animateScaleTaskCancellation?.Cancel();
            _animateScaleTaskCancellation?.Dispose();
            _animateScaleTaskCancellation = new CancellationTokenSource();

            var builder = TweenBuilder.Empty;
            for (var i = 0; i < starCount; i++)
            {
                var scaleBuilder = UIToolkitTweens.AnimateScale(StarElements[i], 1, ScaleAnimationTarget, ScaleAnimationDuration);
                // PingPong(2) plays the scale up to 1.25 and then back down, so each star returns
                // to its normal size.
                scaleBuilder = scaleBuilder.PingPong(2);
                // The tweens run concurrently, so every filled star bounces at the same time.
                builder = builder.AddConcurrent(scaleBuilder);
            }

            builder.Play(_tweenRunner)
                .UseCancellationToken(_animateScaleTaskCancellation.Token);
        }
    }
}
