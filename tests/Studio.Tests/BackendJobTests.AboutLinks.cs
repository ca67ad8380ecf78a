/*
 * Builds the about dialog with the same Zenject popup installer the program uses, in a child
 * container of a BackendJobTests instance, and clicks its links. Services the dialog needs but the
 * test does not check are bound to null or to small fakes. The link handler records every address
 * it is asked to open. The external-links service is first left to load its list from the back
 * end, and only then is the dialog opened.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Studio.Application.Services.Backend;
using Studio.Presentation.UI.Presenters;
using Studio.Start;
using Studio.Startup.UIInstallers;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;
using StudioPath = Studio.Application.Configuration.Path.StudioPath;

namespace Studio.Tests
{
    public sealed partial class BackendJobTests
    {
        /// <summary>
        /// The about dialog as the installers build it opens the back end's own page of
        /// each of its links (LDraw, POV-Ray, the renderer, the terms), from the back end's link list.
        /// Its views are scene objects, so it runs with the engine's tests.
        /// </summary>
        [Collection("Engine")]
        public sealed class AboutDialog : System.IDisposable
        {
            /// <summary>
            /// A nested test class does not share the outer test instance, so it makes its own
            /// BackendJobTests, whose _container, _folder and _url it uses. It disposes that
            /// instance when xUnit disposes this class.
            /// </summary>
            private readonly BackendJobTests _backend = new BackendJobTests();

            public void Dispose() => _backend.Dispose();

            [Fact]
            public void LinksOpenTheirOwnPagesOfTheBackEnd()
            {
                // The using declaration keeps the scene alive until the end of the test.
                using var scene = new EngineScene("BuildMode");
                var links = new List<string>();
                // A child container keeps these bindings out of the container owned by _backend.
                var container = _backend._container.CreateSubContainer();
                container.Bind<IOverlayShadowRoot>().To<ShadowRoot>().AsSingle();
                container.BindInterfacesTo<ViewStack>().AsSingle();
                // The tooltip and cursor handlers are bound as null instances, so injection
                // succeeds without real ones.
                container.Bind<ITooltipHandler<TooltipViewData>>().FromInstance(null);
                container.Bind<ICursorHandler<CursorState>>().FromInstance(null);
                container.Bind<ILinkHandler>().FromInstance(new HomeScreenListTests.RecordingLinkHandler(links));
                container.BindInterfacesTo<Release>().AsSingle();
                container.Bind<StudioPath.CachedApplicationDataDirectory>().FromInstance(new StudioPath.CachedApplicationDataDirectory(_backend._folder));
                container.BindInterfacesTo<ExternalLinksService>().AsSingle();
                // The installer is a ScriptableObject. SceneBuilder fills its serialized fields
                // from the data folders, and Inject supplies its dependencies; both must happen
                // before InstallBindings registers the dialog's bindings.
                var installer = ScriptableObject.CreateInstance<ToolkitPopupScriptableObjectInstaller>();
                SceneBuilder.FillSerializedFields(installer, new DataFolders(_backend._folder, _backend._url));
                container.Inject(installer);
                installer.InstallBindings();
                var externalLinks = container.Resolve<IExternalLinksService>();
                // Engine frames are stepped until the LDraw link resolves, that is until the link
                // list has arrived from the back end.
                EngineScene.RunFramesUntil(() => externalLinks.TryGetExternalLink(ExternalLinkKeyEnum.LDrawLink, out _));

                // Help > About Studio, then each of its links.
                container.Resolve<IAboutDialogPresenter.Factory>().Create();
                // The dialog is the parent of the one UIDocument root that holds an element named
                // Content. Single throws if none or several do.
                var dialog = Object.FindObjectsOfType<UIDocument>().Select(document => document.rootVisualElement.Q("Content")).Single(content => content != null).parent;
                foreach (var name in new[] { "LDrawButton", "PovRayLabel", "EyesightLabel", "TermsOfServiceLabel" })
                {
                    ViewInput.Click(dialog.Q(name));
                }

                // Each click must give exactly one address, in the order of the clicks, each under
                // the back end's /pages/ path.
                Assert.Equal(new[] { "LDraw", "PovRay", "EyesightRenderer", "TermsOfServiceLinks" }.Select(page => _backend._url + "/pages/" + page), links);
            }
        }
    }
}
