/*
 * Tests the home screen view made by HomeScreenListTests.CreateView: its display-on-start toggle,
 * its slide show when the slide list shrinks, the signed-in user's name and avatar, and HTML
 * descriptions. StandIn, a DispatchProxy, fakes any interface. It matches each call by method name
 * and returns the value given for that name, or the return type's default. The avatar test builds
 * a HomeScreenPresenter from a second container, whose signal bus and loaded-file service come
 * from their installers. Every tab presenter factory in that container returns a StandIn, so only
 * the presenter's own code runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Controllers;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Presentation.UI.Presenters.HomeScreen;
using Studio.Start;
using Studio.Startup.StaticInstallers;
using Studio.Startup.UIInstallers;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>The home screen as its installers build it from the layouts the start ships.</summary>
    [Collection("Engine")]
    public class HomeScreenViewTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "homescreen-" + Guid.NewGuid().ToString("N"));

        private readonly EngineScene _scene = new EngineScene("BuildMode");

        public void Dispose()
        {
            _scene.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void HomeScreenBuildsFromItsLayoutAndItsDisplayOnStartToggleChangesTheSetting()
        {
            var view = HomeScreenListTests.CreateView(_folder);
            // The current value is read first, so the test holds whichever default the settings
            // start with.
            var displayOnStart = view.DisplayOnStart.Value;
            ViewInput.Click(view.DisplayOnStartToggle);

            Assert.Equal(!displayOnStart, view.DisplayOnStart.Value);
        }

        /// <summary>A set's images arrive with one fewer than its placeholders while the last is shown: the slide show takes the shorter list.</summary>
        [Fact]
        public void SetImagesWithOneFailedDownloadReplaceThePlaceholdersWhileTheLastIsShown()
        {
            var slideShow = HomeScreenListTests.CreateView(_folder).LEGOSetDetailsTab.ModelImageSlideShow;
            // Three slides with the last one (index 2) shown; the list then shrinks to two,
            // leaving index 2 out of range.
            slideShow.Slides = new Studio.UI.Components.ImageSlideData[3];
            slideShow.CurrentSlide.Value = 2;

            slideShow.Slides = new Studio.UI.Components.ImageSlideData[2];

            Assert.Equal(2, slideShow.SlideList.Count);
            // The new list has indices 0 and 1; -1 is also accepted as a valid current slide after
            // the shrink.
            Assert.InRange(slideShow.CurrentSlide.Value, -1, 1);
        }

        /// <summary>A signed-in user whose avatar is already in the global cache sees it, not the avatar-less placeholder.</summary>
        [Fact]
        public void SignedInUsersAvatarAlreadyCachedIsShown()
        {
            var view = HomeScreenListTests.CreateView(_folder);
            // A separate container from the view's, holding only what the presenter resolves.
            var container = new DiContainer();
            StudioSignalBusInstaller.Install(container);
            LoadedFileServiceInstaller.Install(container);
            var preferences = ScriptableObject.CreateInstance<HomeScreenPreferences>();
            SceneBuilder.FillSerializedFields(preferences, new DataFolders(_folder, "http://127.0.0.1:1"));
            var avatar = new Texture2D(2, 2);
            var user = new Studio.DataModel.BackendData.User { Username = "builder", AvatarUrl = "http://127.0.0.1:1/avatar.png" };
            // The tabs' own presenters are not reached by the avatar.
            container.BindFactory<IWebCache<Texture2D>, IWebCache<Texture2D>.Factory>().FromMethod(_ => StandIn.For<IWebCache<Texture2D>>());
            container.BindFactory<IHomeScreenPresenter, IHomeScreenHomeTabViewComponent, IWebCache<Texture2D>, IHomeScreenHomeTabPresenter, IHomeScreenHomeTabPresenter.Factory>().FromMethod((c, screen, tab, cache) => StandIn.For<IHomeScreenHomeTabPresenter>());
            container.BindFactory<IHomeScreenPresenter, IHomeScreenGalleryTabViewComponent, IWebCache<Texture2D>, IHomeScreenGalleryTabPresenter, IHomeScreenGalleryTabPresenter.Factory>().FromMethod((c, screen, tab, cache) => StandIn.For<IHomeScreenGalleryTabPresenter>());
            container.BindFactory<IHomeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioAndMyLikesTabPresenter, IHomeScreenMyStudioAndMyLikesTabPresenter.Factory>().FromMethod((c, screen, tab, cache) => StandIn.For<IHomeScreenMyStudioAndMyLikesTabPresenter>());
            container.BindFactory<IHomeScreenPresenter, IHomeScreenModelDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenModelDetailsTabPresenter, IHomeScreenModelDetailsTabPresenter.Factory>().FromMethod((c, screen, tab, cache) => StandIn.For<IHomeScreenModelDetailsTabPresenter>());
            container.BindFactory<IHomeScreenPresenter, IHomeScreenLEGOSetDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabPresenter, IHomeScreenLEGOSetDetailsTabPresenter.Factory>().FromMethod((c, screen, tab, cache) => StandIn.For<IHomeScreenLEGOSetDetailsTabPresenter>());
            container.BindFactory<IHomeScreenPresenter, IHomeScreenLEGOSetsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetsTabPresenter, IHomeScreenLEGOSetsTabPresenter.Factory>().FromMethod((c, screen, tab, cache) => StandIn.For<IHomeScreenLEGOSetsTabPresenter>());

            new HomeScreenPresenter(view, null, null, null, StandIn.For<IBffAccessTokenService>(("get_LoggedInUser", user), ("get_IsLoggedIn", true)),
                container.Resolve<Script.Services.ILoadedFileService>(), null, StandIn.For<Studio.Application.Services.Info.IAppVersionService>(), preferences,
                container.Resolve<SignalBus>(), StandIn.For<IWebCache<Texture2D>>(("GetOrDownload", UniTask.FromResult(avatar))), container.Resolve<IWebCache<Texture2D>.Factory>(),
                container.Resolve<IHomeScreenHomeTabPresenter.Factory>(), container.Resolve<IHomeScreenGalleryTabPresenter.Factory>(),
                container.Resolve<IHomeScreenMyStudioAndMyLikesTabPresenter.Factory>(), container.Resolve<IHomeScreenModelDetailsTabPresenter.Factory>(),
                container.Resolve<IHomeScreenLEGOSetDetailsTabPresenter.Factory>(), container.Resolve<IHomeScreenLEGOSetsTabPresenter.Factory>(), null, null);

            Assert.Equal("builder", view.UsernameLabel.text);
            Assert.Same(avatar, view.AvatarImage.style.backgroundImage.value.texture);
        }

        /// <summary>A model description with a named anchor (no href) still shows its text.</summary>
        [Fact]
        public void ModelDescriptionWithAnAnchorWithoutLinkShowsItsText()
        {
            var description = HomeScreenListTests.CreateView(_folder).ModelDetailsTab.ModelDescription;

            // The anchor has a name attribute but no href.
            description.AddHTML("<p>Built in <a name=\"top\">2024</a> from 40 parts.</p>");

            var label = description.ParentElement.Q<Label>();
            Assert.NotNull(label);
            // The expected text keeps the anchor's inner text and drops the markup.
            Assert.Equal("Built in 2024 from 40 parts.", label.text);
        }

        /// <summary>A stand-in whose members give the values named, or their type's default.</summary>
        public class StandIn : DispatchProxy
        {
            /// <summary>
            /// Assigned after creation because DispatchProxy.Create builds the proxy through a
            /// parameterless constructor.
            /// </summary>
            private (string Name, object Value)[] _values;

            public static T For<T>(params (string, object)[] values)
            {
                var standIn = DispatchProxy.Create<T, StandIn>();
                ((StandIn)(object)standIn)._values = values;
                return standIn;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Matching is by method name only, so overloads share one value, and the first
                // pair wins for duplicate names. With no match, the default tuple has a null Name.
                var named = _values.FirstOrDefault(value => value.Name == targetMethod.Name);
                // A value-type return gives its default, e.g. false for bool; void and reference
                // returns give null. The call's arguments are ignored.
                return named.Name != null ? named.Value
                    : targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }
    }
}
