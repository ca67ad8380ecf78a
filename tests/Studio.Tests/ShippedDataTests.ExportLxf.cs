/*
 * Drives File > Export As LXF through the real MenuHandler in the test scene. The UI root, the
 * prefab source and the popup installers are set up, the version popup is answered with clicks,
 * and the written file and the result window are checked. The test names the save path through
 * STUDIO_SAVE_FILE, waits for that file and clears the variable in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Studio.Start;
using Studio.Startup.UIInstallers;
using Studio.UI;
using Studio.UI.Handler;
using Studio.View.Data;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    public partial class ShippedDataTests
    {
        /// <summary>
        /// File > Export As LXF asks for the version in the build-mode popup its installer binds;
        /// the legacy choice writes version 5, and the start's result window lists each part left out.
        /// </summary>
        [Fact]
        public void ExportAsLxf_WritesTheChosenLegacyVersionAndListsEachPartLeftOut()
        {
            EngineScene.BuildUIRoot();
            // Resources loads now come from SceneBuilder's prefab assets.
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            var lxfml = Path.Combine(_work, "parts.lxfml");
            Environment.SetEnvironmentVariable("STUDIO_SAVE_FILE", lxfml);
            try
            {
                Open("parts.ldr", "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "1 1 60 0 0 1 0 0 0 1 0 0 0 1 3001.dat", "1 14 0 -24 0 1 0 0 0 1 0 0 0 1 3003.dat");
                var folders = new DataFolders(_work, "http://127.0.0.1:1");
                // The appearance settings as the start fills them, read when the file dialog closes.
                var appearance = ScriptableObject.CreateInstance<Studio.Application.Preferences.AppearancePreferences>();
                SceneBuilder.FillSerializedFields(appearance, folders);
                // Preferences gets only the appearance settings; its other four arguments are
                // null.
                _container.Bind<Preferences>().FromInstance(new Preferences(null, null, null, null, appearance));
                _container.BindInterfacesTo<ViewStack>().AsSingle();
                _container.Bind<ITooltipHandler<TooltipViewData>>().FromInstance(null);
                // Each popup installer has its serialized fields filled, then gets its injections,
                // then installs its bindings, since InstallBindings needs the injected container.
                foreach (var installer in new ScriptableObjectInstaller[] { ScriptableObject.CreateInstance<ToolkitPopupScriptableObjectInstaller>(), ScriptableObject.CreateInstance<BuildModeToolkitPopupScriptableObjectInstaller>(),
                             ScriptableObject.CreateInstance<OverlayShadowPanelRoot_ScriptableObjectInstaller>() })
                {
                    SceneBuilder.FillSerializedFields(installer, folders);
                    _container.Inject(installer);
                    installer.InstallBindings();
                }
                _container.BindInterfacesAndSelfTo<BelleMexWrapper>().AsSingle();
                MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(MenuHandler), typeof(BelleMexWrapper));
                _container.InstantiateComponentOnNewGameObject<FileBrowserHelper>("FileBrowserHelper");
                _container.InstantiateComponentOnNewGameObject<MenuHandler>("MenuHandler");
                // One frame lets the new components start before the menu is used.
                EngineLoop.RunFrame(0.02f);

                MenuHandler.Current.handleMenuSelection("Export As LXF");
                // Single fails the test if no document, or more than one, holds the version group.
                var popup = UnityEngine.Object.FindObjectsOfType<UIDocument>().Select(d => d.rootVisualElement).Single(root => root.Q("VersionRadioButtonGroup") != null);
                var group = popup.Q<RadioButtonGroup>("VersionRadioButtonGroup");
                Assert.Equal(new[] { "Legacy LDD compatible (v5.0)", "All other uses (v9.0)" }, group.choices);
                // The first radio button is the legacy v5.0 choice checked above.
                ViewInput.Click(group.Query<RadioButton>().First());
                ViewInput.Click(popup.Q<Button>("ExportButton"));
                EngineScene.RunFramesUntil(() => File.Exists(lxfml));

                Assert.Equal("5", XDocument.Load(lxfml).Root.Attribute("versionMajor").Value);
                var window = SceneBuilder.FindByPath("UI Root/PanelForOverlayDepth1/ExportAsLxfResultWindow(Clone)");
                // Two rows are expected in the result window, one for each part the legacy export
                // left out.
                EngineScene.RunFramesUntil(() => window.GetComponentsInChildren<SBTable_Row>().Length == 2);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUDIO_SAVE_FILE", null);
            }
        }
    }
}
