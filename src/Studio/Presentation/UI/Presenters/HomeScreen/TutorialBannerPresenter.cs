/*
 * Drives the home screen's tutorial banner, which is shown only while the tutorial is not
 * completed and the user has not turned the banner off. Activate either dismisses the view at once
 * or starts a looping video, makes its render texture the banner image and subscribes to the
 * banner's buttons. Deactivate undoes that setup. Dismissing the banner stores that choice, so
 * later activations dismiss it immediately. A press of the launch button is only forwarded through
 * the LaunchTutorial event.
 */
using Studio.Application.Preferences;
using Studio.Presentation.VideoPlayback;
using Studio.View.SubComponents.HomeScreen;
using System;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class TutorialBannerPresenter : ITutorialBannerPresenter
    {
        public event Action LaunchTutorial;

        private readonly ITutorialBannerViewComponent _tutorialBannerViewComponent;
        private readonly ITutorialState _tutorialState;
        private readonly ITutorialBannerPreferences _tutorialBannerPreferences;

        private readonly ITutorialBannerPresenter.InitializationData _initData;

        private readonly IPlayingVideoFactory<RenderTexture> _videoToRenderTextureFactory;
        private IPlayingVideo<RenderTexture> _bannerVideo;

        /// <summary>
        /// Set only when Activate builds the video and the subscriptions, so Deactivate tears them
        /// down once and never touches a video that was never created.
        /// </summary>
        private bool _isInitialized;

        private bool ShowBanner => !_tutorialState.CompletedSnailTutorial.Value && _tutorialBannerPreferences.ShowBanner.Value;
            
        public TutorialBannerPresenter(
            ITutorialBannerViewComponent tutorialBannerViewComponent,
            ITutorialState tutorialState,
            ITutorialBannerPreferences tutorialBannerPreferences,
            ITutorialBannerPresenter.InitializationData initData,
            IPlayingVideoFactory<RenderTexture> videoToRenderTextureFactory
        )
        {
            _tutorialBannerViewComponent = tutorialBannerViewComponent;
            _tutorialState = tutorialState;
            _tutorialBannerPreferences = tutorialBannerPreferences;
            _videoToRenderTextureFactory = videoToRenderTextureFactory;
            _initData = initData;
        }

        public void Activate()
        {
            if (!ShowBanner)
            {
                // If show banner is false, just dismiss the banner (it isn't active) and return
                _tutorialBannerViewComponent.Dismiss();
                return;
            }

            _isInitialized = true;
            InitializeBannerImages();
            SubscribeToEvents();
        }

        public void Deactivate()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Cleared first, so a later Deactivate call, such as one after the dismiss handler has
            // already run, returns early.
            _isInitialized = false;
            UnsubscribeFromEvents();
            _bannerVideo.Dispose();
            // The view's image is cleared after the video is disposed, so the banner no longer
            // references the video's output.
            _tutorialBannerViewComponent.SetBannerImage(null);
        }

        private void SubscribeToEvents()
        {
            _tutorialBannerViewComponent.LaunchTutorialButtonPressed += OnStartTutorialButtonPressed;
            _tutorialBannerViewComponent.DismissButtonPressed += OnDismissedButtonPressed;
        }

        private void UnsubscribeFromEvents()
        {
            _tutorialBannerViewComponent.DismissButtonPressed -= OnDismissedButtonPressed;
            _tutorialBannerViewComponent.LaunchTutorialButtonPressed -= OnStartTutorialButtonPressed;    
        }

        private void OnDismissedButtonPressed()
        {
            // Saving the preference first makes ShowBanner false for every later Activate.
            _tutorialBannerPreferences.ShowBanner.Value = false;
            
            Deactivate();
            
            _tutorialBannerViewComponent.Dismiss();
        }

        private void OnStartTutorialButtonPressed()
        {
            LaunchTutorial?.Invoke();
        }

        private void InitializeBannerImages()
        {
            // The video is rendered at the clip's own width and height, loops, and is set to play
            // on awake.
            _bannerVideo = _videoToRenderTextureFactory.CreateFromClip(_initData.VideoClip,
                new VideoPlaybackSettings()
                {
                    Width = (int) _initData.VideoClip.width,
                    Height = (int) _initData.VideoClip.height,
                    IsLooping = true,
                    PlayOnAwake = true
                });
            _tutorialBannerViewComponent.SetBannerImage(_bannerVideo.Output);
        }
    }
}
