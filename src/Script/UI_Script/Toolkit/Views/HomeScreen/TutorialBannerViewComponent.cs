/*
 * Wraps a banner's UI Toolkit element tree: the constructor looks up a dismiss button, a launch
 * button and an image element by name under the root, and forwards each button's click as one of
 * the two C# events. SetBannerImage shows a render texture as the image element's background, and
 * Dismiss hides the whole banner by setting its display to None rather than removing it.
 */
using System;
using Studio.View.SubComponents.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class TutorialBannerViewComponent : ITutorialBannerViewComponent
    {
        private const string k_DismissButtonName = "DismissButton";
        private const string k_LaunchTutorialButtonName = "LaunchTutorialButton";
        private const string k_ImageName = "Image";

        public event Action LaunchTutorialButtonPressed;
        public event Action DismissButtonPressed;

        public VisualElement RootElement { get; }
        public Button DismissButton { get; }
        public Button LaunchTutorialButton { get; }
        public VisualElement Image { get; }

        public TutorialBannerViewComponent(VisualElement rootElement)
        {
            RootElement = rootElement;
            // Q returns null when no child has the given name, so the click subscriptions below
            // would throw if the markup lacked either button.
            DismissButton = RootElement.Q<Button>(k_DismissButtonName);
            LaunchTutorialButton = RootElement.Q<Button>(k_LaunchTutorialButtonName);
            Image = RootElement.Q<VisualElement>(k_ImageName);
            
            DismissButton.clicked += OnPressDismissButton;
            LaunchTutorialButton.clicked += OnPressLaunchTutorialButton;
        }

        public void SetBannerImage(RenderTexture renderedImage)
        {
            // A null texture clears the background by assigning a null Texture2D instead of
            // building a Background.
            Image.style.backgroundImage = renderedImage != null
                ? Background.FromRenderTexture(renderedImage)
                : (Texture2D)null;
        }

        private void OnPressDismissButton()
        {
            DismissButtonPressed?.Invoke();
        }

        private void OnPressLaunchTutorialButton()
        {
            LaunchTutorialButtonPressed?.Invoke();
        }
        
        public void Dismiss()
        {
            RootElement.style.display = DisplayStyle.None;
        }
    }
}
