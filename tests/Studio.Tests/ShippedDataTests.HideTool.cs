using System.Linq;
using Script.Services;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// The start's toolbar's Hide tool, chosen and used on a part as a viewport click in its
        /// mode uses it, hides that part (BelleMexWrapper.hideBricks) and leaves the other shown.
        /// </summary>
        [Fact]
        public void HideToolOfTheStartsToolbar_HidesThePartItIsUsedOn()
        {
            var file = Open("hide.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 1 60 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat");
            // StudioForAllInstaller binds these; the tab bar keeps the file's hidden parts.
            _container.BindInterfacesTo<SelectableHidingService>().AsSingle();
            _container.BindInterfacesAndSelfTo<TabbarManager>().AsSingle();
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(TabbarManager));
            BindEditing();
            _container.Resolve<ILoadedFileServiceSetter>().SetLoadedFile(file);
            var uiRoot = new GameObject("UI Root");
            BuildModeToolbars.Build(uiRoot);
            _container.InjectGameObject(uiRoot.transform.Find("Toolbar/Hide").gameObject);
            EngineLoop.RunFrame(0.02f);
            var parts = file.ActiveModel.SubLDrawPartsList.ToList();

            Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Hide;
            _container.Resolve<SelectionManager>().addToSelection(parts[0]);
            ToolBar_Hide.Current.PerformHide();

            Assert.Equal(new[] { true, false }, parts.Select(part => part.IsHided));
            Assert.True(ToolBar_Hide.Current.IsHideOn);
        }
    }
}
