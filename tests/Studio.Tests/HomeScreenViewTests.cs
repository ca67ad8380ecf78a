using System;
using System.IO;
using Studio.Start;
using Studio.Startup.UIInstallers;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>The home screen (ST10, OT1) as its installers build it from the layouts the start ships.</summary>
    [Collection("Engine")]
    public class HomeScreenViewTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "homescreen-" + Guid.NewGuid().ToString("N"));

        public HomeScreenViewTests()
        {
            EngineLoop.Reset();
            EngineLoop.RegisterScene(0, "BuildMode", () => { });
            EngineLoop.Start();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void HomeScreenBuildsFromItsLayoutAndItsDisplayOnStartToggleChangesTheSetting()
        {
            var container = new DiContainer();
            container.Bind<IOverlayShadowRoot>().To<ShadowRoot>().AsSingle();
            container.BindInterfacesTo<ViewStack>().AsSingle();
            // Tooltips, the cursor and links are not reached by this click.
            container.Bind<ITooltipHandler<TooltipViewData>>().FromInstance(null);
            container.Bind<ICursorHandler<CursorState>>().FromInstance(null);
            container.Bind<ILinkHandler>().FromInstance(null);
            var folders = new DataFolders(_folder, "http://127.0.0.1:1");
            foreach (var installer in new ScriptableObjectInstaller[] { ScriptableObject.CreateInstance<ToolkitPopupScriptableObjectInstaller>(), ScriptableObject.CreateInstance<HomeScreenPopupScriptableObjectInstaller>() })
            {
                SceneBuilder.FillSerializedFields(installer, folders);
                container.Inject(installer);
                installer.InstallBindings();
            }

            var view = container.Resolve<IHomeScreenView.Factory>().Create();
            var displayOnStart = view.DisplayOnStart.Value;
            ViewInput.Click(((HomeScreenView)view).DisplayOnStartToggle);

            Assert.Equal(!displayOnStart, view.DisplayOnStart.Value);
        }
    }
}
