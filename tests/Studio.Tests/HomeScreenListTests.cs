/*
 * Tests the home screen's gallery list and featured cards as the real popup installers build them.
 * CreateView, which HomeScreenViewTests also calls, gives the view its own DiContainer. That
 * container binds the overlay shadow root and the view stack, and binds null for the tooltip,
 * cursor and link handlers. It then runs the toolkit and home-screen popup installers on settings
 * filled from the given folder and resolves the view's factory. Featured cards get presenters
 * built by hand whose link handler appends each opened link to _links, so the test can check which
 * links the clicks opened and in what order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Studio.Application.Mapping;
using Studio.Application.Preferences;
using Studio.BFF.Model;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.Start;
using Studio.Startup.UIInstallers;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>The home screen's lists as its installers build them from the layouts the start ships.</summary>
    [Collection("Engine")]
    public class HomeScreenListTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance, so settings written by one test are not read by
        /// another.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "homelists-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared by reference with each RecordingLinkHandler, in the order the links were opened.
        /// </summary>
        private readonly List<string> _links = new List<string>();
        private readonly EngineScene _scene = new EngineScene("BuildMode");

        public void Dispose()
        {
            _scene.Dispose();
            // A test may never write to the folder, and Directory.Delete throws on a directory
            // that does not exist.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        /// <summary>The home screen as its installers build it, with the start's settings in the given folder.</summary>
        internal static HomeScreenView CreateView(string folder)
        {
            var container = new DiContainer();
            container.Bind<IOverlayShadowRoot>().To<ShadowRoot>().AsSingle();
            container.BindInterfacesTo<ViewStack>().AsSingle();
            // Tooltips, the cursor and links are not reached by the tests' clicks.
            container.Bind<ITooltipHandler<TooltipViewData>>().FromInstance(null);
            container.Bind<ICursorHandler<CursorState>>().FromInstance(null);
            container.Bind<ILinkHandler>().FromInstance(null);
            var folders = new DataFolders(folder, "http://127.0.0.1:1");
            // The toolkit installer runs before the home-screen one; each is injected before
            // InstallBindings so its injected members are set when it binds.
            foreach (var installer in new ScriptableObjectInstaller[] { ScriptableObject.CreateInstance<ToolkitPopupScriptableObjectInstaller>(), ScriptableObject.CreateInstance<HomeScreenPopupScriptableObjectInstaller>() })
            {
                SceneBuilder.FillSerializedFields(installer, folders);
                container.Inject(installer);
                installer.InstallBindings();
            }
            // The cast gives the tests the concrete view's tab members; it throws
            // InvalidCastException if the factory makes any other IHomeScreenView.
            return (HomeScreenView)container.Resolve<IHomeScreenView.Factory>().Create();
        }

        /// <summary>A page of gallery models shows every card, not just the first (the list is as wide and high as its layout).</summary>
        [Fact]
        public void GalleryListShowsEachModelOfThePage()
        {
            var gallery = CreateView(_folder).GalleryTab.GalleryItems;
            var bound = new List<int>();
            // Records the index of each item the list binds, whatever order it binds them in.
            gallery.BindAction = (item, index) => bound.Add(index);

            gallery.ItemCount = 7;
            gallery.Refresh();

            Assert.Equal(7, gallery.VisibleItems.Count());
            // Sorted before comparing, so the order the list binds items in does not matter; each
            // of 0 to 6 must be bound exactly once.
            Assert.Equal(Enumerable.Range(0, 7), bound.OrderBy(i => i));
        }

        /// <summary>The gallery's card sizing: a list 1128 wide fits four cards of the 270 minimum with their three 16 gaps.</summary>
        [Fact]
        public void GalleryListFitsAsManyColumnsAsItsWidthHolds()
        {
            // 4 columns × 270 + 3 gaps × 16 = 1080 + 48 = 1128, so the width holds exactly four
            // minimum-width cards.
            HomeScreenView.GalleryItemSizing.GetItemSizingInfo(1128f, HomeScreenView.GalleryItemSpacingVector, out var columns, out var itemSize);

            Assert.Equal(4, columns);
            Assert.Equal(270f, itemSize.x, 3);
        }

        /// <summary>A click on a featured card shown on the desktop opens its link; a survey card opens its form and is dismissed.</summary>
        [Fact]
        public void FeaturedCardClickOpensItsLinkAndTheSurveyIsDismissed()
        {
            var featured = CreateView(_folder).HomeTab.FeaturedItems;
            var dismissed = new DismissedFeaturedItemPreferences();
            // Both cards share one preferences object, so dismissing the survey can be checked not
            // to mark the house card.
            var survey = Card(featured, "Tell us", FeaturedItemDisplayModeDTO.NPS, "http://127.0.0.1:1/pages/Survey", dismissed);
            var house = Card(featured, "Tiny house", FeaturedItemDisplayModeDTO.DESKTOP_ONLY, "http://127.0.0.1:1/pages/House", dismissed);
            var surveyDismissed = false;
            survey.Dismissed += () => surveyDismissed = true;

            // The house card is clicked first, which fixes the expected order of _links.
            ViewInput.Click(((FeaturedItemViewComponent)house.ViewComponent).ImageButton);
            ViewInput.Click(((FeaturedItemViewComponent)survey.ViewComponent).ImageButton);

            Assert.Equal(new[] { "http://127.0.0.1:1/pages/House", "http://127.0.0.1:1/pages/Survey" }, _links);
            Assert.True(surveyDismissed && dismissed.IsDismissed("Tell us") && !dismissed.IsDismissed("Tiny house"));
        }

        private FeaturedItemPresenter Card(Studio.UI.Components.IListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent> list,
            string title, FeaturedItemDisplayModeDTO mode, string link, DismissedFeaturedItemPreferences dismissed)
        {
            var item = new FeaturedItemDTO
            {
                Title = title, FeaturedItemDisplayMode = mode, Url = new LinkDTO { Text = "Open", Href = link },
                MediaFile = new MediaFileDTO { MediaType = MediaTypeDTO.IMAGE, Url = link + ".png" },
            }.MapToDataModel();
            // The null arguments are dependencies the clicks never reach; the initializer sets
            // ViewComponent after the constructor runs.
            return new FeaturedItemPresenter(item, null, dismissed, null, null, null, new RecordingLinkHandler(_links), null)
            {
                ViewComponent = list.CreateItem(default),
            };
        }

        internal sealed class RecordingLinkHandler : ILinkHandler
        {
            private readonly List<string> _links;

            public RecordingLinkHandler(List<string> links) => _links = links;

            public void OpenLink(string link) => _links.Add(link);
        }
    }
}
