using System;
using System.IO;
using System.Linq;
using Script.Services;
using Script.UI_Script.RightPanel.StepList;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    public partial class BuildModePaletteTests
    {
        /// <summary>
        /// Filter: "wing" typed in the step list's search box, as the start builds the step list,
        /// leaves the step that holds the wing and the wing's row; the cleared box lists every step again, the wing opened by the search staying open.
        /// </summary>
        [Fact]
        public void StepListSearch_KeepsTheStepHoldingTheWingUntilTheBoxIsCleared()
        {
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
            var uiRoot = new GameObject("UI Root");
            BuildModePalette.Build(uiRoot);
            // The step list's services, as the build-mode installers bind them.
            _container.Rebind<StepListFilterConfig>().FromInstance(ScriptableObject.CreateInstance<StepListFilterConfig>());
            _container.Rebind<Preferences>().FromInstance(new Preferences(null, null, null, null, null));
            _container.Rebind<Studio.Application.Services.IReferenceImageService>().To<ReferenceImageService>().AsSingle();
            _container.Bind<StepList_ReferenceImageItem_Factory>().FromInstance(null);
            var colors = new StudioColorLibrary(new StudioPath.CustomColorDirectory(Path.GetDirectoryName(_files.Write("colors", ""))),
                new StudioPath.AppDirectory(Path.Combine(AppContext.BaseDirectory, "Data")), _container.Resolve<StudioPath.CachedApplicationDataDirectory>(), _container.Resolve<IFileSystemService>());
            colors.Initialize();
            _container.Rebind<Studio.Application.Services.IColorLibrary>().FromInstance(colors);
            _container.InjectGameObject(uiRoot.transform.Find("StepList").gameObject);
            EngineLoop.RunFrame(0.02f);
            // The step list lists the open model once it is fully loaded, as on opening a file.
            _container.Resolve<Zenject.SignalBus>().Fire(new Studio.Application.Signals.FileState.FileFullyLoadedSignal());
            EngineLoop.RunFrame(0.02f);
            var search = uiRoot.transform.Find("StepList_SearchBox/text").GetComponent<UIInput>();

            search.value = "wing";
            EngineLoop.RunFrame(0.02f);
            Assert.Equal(new[] { "Step 2", "[wing.ldr]" }, Rows(uiRoot));

            search.value = "";
            EngineLoop.RunFrame(0.02f);
            Assert.Equal(new[] { "Step 1", "Step 2", "[wing.ldr]", "Step 1" }, Rows(uiRoot));
        }

        /// <summary>The step list's rows from the top: steps by title, submodels in brackets.</summary>
        private static string[] Rows(GameObject uiRoot) => uiRoot.transform.Find("StepList/Container/ScrollViewArea/Scroll View/Flow").Cast<Transform>()
            .Where(row => row.gameObject.activeSelf).OrderByDescending(row => row.localPosition.y)
            .Select(row => row.GetComponent<StepList_StepItem>()?.StepItemMeta?.Title ?? (row.GetComponent<StepList_SubModelItem>()?.SubModelItemMeta is { } subModel ? $"[{subModel.Title}]" : null))
            .Where(row => row != null).ToArray();
    }
}
