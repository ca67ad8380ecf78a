/*
 * Adds like controls and a downloadable/view-only indicator to the shared model card. Elements are
 * found by name in the constructor. UpdateUI, which the base calls whenever Data is set, adds the
 * like count text, icon visibility and a liked style class to the base refresh. Like-button clicks
 * are only forwarded as LikeButtonPressed; the view never changes the like state itself.
 */
using System;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.View.Data;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
namespace Studio.View.SubComponents.HomeScreen.Items
{
    public class GalleryItemViewComponent : ModelItemViewComponent<IGalleryItemViewComponent.InitializationData>, IGalleryItemViewComponent, IModelItemViewComponent<IGalleryItemViewComponent.InitializationData>
    {
        public class Factory : PlaceholderFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent>
        {
        }

        private const string k_LikeButtonName = "LikeButton";

        private const string k_LikeButtonLabelName = "LikeButtonLabel";

        private const string k_DownloadableIconName = "IconDownload";

        private const string k_ViewOnlyIconName = "IconView";

        public const string LikeButtonLikedClass = "like-button--liked";

        public Button LikeButton { get; }

        public Label LikeButtonLabel { get; }

        public VisualElement DownloadableIcon { get; }

        public VisualElement ViewOnlyIcon { get; }

        public event Action LikeButtonPressed;

        public GalleryItemViewComponent(VisualElement rootElement, IGalleryItemViewComponent.InitializationData data, ITooltipHandler<TooltipViewData> tooltipHandler)
            : base(rootElement, data, tooltipHandler)
        {
            // Q returns null when no element has the given name, and the clicked subscription and
            // UpdateUI both need all four elements to exist in the template.
            LikeButton = rootElement.Q<Button>("LikeButton");
            LikeButtonLabel = rootElement.Q<Label>("LikeButtonLabel");
            DownloadableIcon = rootElement.Q<VisualElement>("IconDownload");
            ViewOnlyIcon = rootElement.Q<VisualElement>("IconView");
            LikeButton.clicked += OnLikeButtonPressed;
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();
            // A LikeCount of 12 shows as "12 Likes"; the same wording is used for every count.
            LikeButtonLabel.text = $"{base.Data.LikeCount} Likes";
            // Exactly one of the two icons shows: IsDownloadable true shows DownloadableIcon and
            // hides ViewOnlyIcon, and false does the reverse.
            DownloadableIcon.style.display = ((!base.Data.IsDownloadable) ? DisplayStyle.None : DisplayStyle.Flex);
            ViewOnlyIcon.style.display = ((!base.Data.IsDownloadable) ? DisplayStyle.Flex : DisplayStyle.None);
            // Both branches are needed so that reassigning Data with IsLikedByMe false drops a
            // liked class left from earlier data.
            if (base.Data.IsLikedByMe)
            {
                LikeButton.AddToClassList("like-button--liked");
            }
            else
            {
                LikeButton.RemoveFromClassList("like-button--liked");
            }
        }

        private void OnLikeButtonPressed()
        {
            this.LikeButtonPressed?.Invoke();
        }
    }
}
