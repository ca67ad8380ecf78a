/*
 * Home tab view made of a tutorial banner and five item lists: staff picks, recent files, liked
 * items, featured items and LEGO sets. Staff picks and liked items share the gallery item type.
 * Each list is filled from its item's InitializationData. Flags toggle four of the lists, and
 * three view-more events come from staff picks, likes and LEGO sets.
 */
using System;

using Studio.UI.Components;
using Studio.View.Data;
using Studio.View.SubComponents.HomeScreen.Items;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
  public interface IHomeScreenHomeTabViewComponent
  {
    ITutorialBannerViewComponent TutorialBannerViewComponent { get; }
    
    IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> StaffPickItems { get; }
    IListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent> RecentFileItems { get; }
    IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> LikedItems { get; }
    IListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent> FeaturedItems { get; }
    IListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent> LEGOSetItems { get; }

    /// <summary>
    /// Both readable and settable, so a scroll position can be read and later restored.
    /// </summary>
    float ScrollPosition { set; get; }
    bool ShowLikedItems { get; set; }
    bool ShowStaffPicks { get; set; }
    bool ShowFeaturedItems { get; set; }
    bool ShowLEGOSetItems { get; set; }
    bool IsLoggedIn { get; set; }

    event Action ViewMoreStaffPicksButtonPressed;
    event Action ViewMoreLikedItemsButtonPressed;
    event Action ViewMoreLEGOSetsButtonPressed;
  }
}
