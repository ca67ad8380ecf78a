/*
 * Each test builds an engine scene, installs the signal bus and the overlay shadow root, and then
 * runs the build-mode pop-up dialog installer so that dialog factories resolve from the container.
 * A dialog is created through its factory, one 0.02-second frame is run, controls are clicked with
 * UICamera.Click, and another frame is run before the results are checked. Dispose clears the
 * static event-tag filter first and then disposes the scene.
 */
using System;
using System.IO;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.Start;
using Studio.View.Overlay;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The build-mode windows the menu bar opens, made by the pop-up dialog installer from the prefabs
    /// the start builds, clicked as the mouse would.
    /// </summary>
    [Collection("Engine")]
    public class BuildModeDialogTests : IDisposable
    {
        /// <summary>
        /// The scene also supplies the folder and container used by the constructor and tests.
        /// </summary>
        private readonly EngineScene _scene = new EngineScene("BuildMode", EngineScene.BuildUIRoot, prefabs: true, preferences: true);
        private readonly string _folder;
        private readonly DiContainer _container;

        public BuildModeDialogTests()
        {
            _folder = _scene.Folder;
            _container = _scene.Container;
            SignalBusInstaller.Install(_container);
            _container.Bind<IOverlayShadowRoot>().To<ShadowRoot>().AsSingle();
            var installer = ScriptableObject.CreateInstance<StudioBuildMode_PopUpDialog_ScriptableObjectInstaller>();
            // Fills the serialized fields the installer would otherwise get from the editor, using
            // data folders under the scene's folder.
            SceneBuilder.FillSerializedFields(installer, new DataFolders(_folder, "http://127.0.0.1:1"));
            // A Zenject installer gets its container by injection, so Inject must come before
            // InstallBindings, which adds its bindings to that container.
            _container.Inject(installer);
            installer.InstallBindings();
        }

        public void Dispose()
        {
            // This filter is static and shared by every test in the "Engine" collection, which
            // xUnit runs one at a time; clearing it keeps tags from carrying into the next test.
            UICamera.filterEventNotifyByTag.Clear();
            _scene.Dispose();
        }

        /// <summary>
        /// The chosen parts option is handed on and remembered; when it is not on offer the next
        /// time (nothing selected), the dialog proceeds with all parts.
        /// </summary>
        [Fact]
        public void AddToWantedListDialog_ProceedsWithTheChosenOptionAndFallsBackWhenItIsNotOffered()
        {
            AddToWantedListMode? chosen = null;
            var dialog = Open(selectedParts: true, mode => chosen = mode);
            // The option is chosen before Proceed; the paths name child objects under the dialog's
            // transform.
            UICamera.Click(dialog.transform.Find("Panel/SelectedPartsOnly").gameObject);
            UICamera.Click(dialog.transform.Find("Panel/Proceed").gameObject);
            // One frame lets the dialog act on the clicks and close. Assert.False uses Unity's
            // object test, which is false once the object is destroyed.
            EngineLoop.RunFrame(0.02f);
            Assert.Equal(AddToWantedListMode.SelectedParts, chosen);
            Assert.False(dialog);

            // With selectedParts false, the remembered option is not offered, so Proceed alone
            // falls back to AllParts.
            dialog = Open(selectedParts: false, mode => chosen = mode);
            UICamera.Click(dialog.transform.Find("Panel/Proceed").gameObject);
            EngineLoop.RunFrame(0.02f);
            Assert.Equal(AddToWantedListMode.AllParts, chosen);
        }

        /// <summary>
        /// A general preference's box flips the program's setting at once; closing the window and
        /// answering Don't Save puts the setting back.
        /// </summary>
        [Fact]
        public void PreferencesWindow_TheAutoRecoveryBoxChangesTheSettingAndDontSaveRestoresIt()
        {
            var folders = new DataFolders(_folder, "http://127.0.0.1:1");
            var basePlate = ScriptableObject.CreateInstance<BasePlatePreferences>();
            var priceGuide = ScriptableObject.CreateInstance<PriceGuidePreferences>();
            SceneBuilder.FillSerializedFields(basePlate, folders);
            SceneBuilder.FillSerializedFields(priceGuide, folders);
            _container.Bind<IBasePlatePreferences>().FromInstance(basePlate);
            _container.Bind<IPriceGuidePreferences>().FromInstance(priceGuide);
            // As StudioForAllInstaller binds it for the drop-down lists.
            _container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();
            new CurrencyInfoService(new FileSystemService(), priceGuide, new StudioPath.AppDataDirectory(Path.Combine(DataFolders.AppFolder, "data")));
            new StudioPath.CachedApplicationDataDirectory(_folder);
            var config = new Preferences(null, null, null, null, null).BelleMexConfig;
            // The value is captured first, so the test holds whichever value the setting starts
            // with.
            var before = config.IsEnableAutoRecovery;

            var window = _container.Resolve<PreferencesWindow_Factory>().Create();
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(window.transform.Find("Contents/General/Scroll View/flowLayout/Auto Recovery/CheckBox").gameObject);
            // The setting changes on the click itself, before anything is saved.
            Assert.Equal(!before, config.IsEnableAutoRecovery);

            UICamera.Click(window.transform.Find("Title/CloseButton").gameObject);
            EngineLoop.RunFrame(0.02f);
            // Unity names instantiated prefab copies with "(Clone)", so the confirmation that
            // Close opens is found by that name.
            UICamera.Click(GameObject.Find("SaveNoCancelMessageDialog(Clone)").transform.Find("Don't Save").gameObject);
            EngineLoop.RunFrame(0.02f);

            Assert.Equal(before, config.IsEnableAutoRecovery);
            // The window is destroyed after Don't Save, so Unity's object test is false.
            Assert.False(window);
        }

        private AddToWantedListDialog Open(bool selectedParts, Action<AddToWantedListMode> proceed)
        {
            // Only the selected-parts option depends on the caller; the not-in-palette option is
            // always off.
            var dialog = _container.Resolve<AddToWantedListDialog.Factory>().Create(new AddToWantedListDialog.InitializationData
            {
                SelectedPartsEnabled = selectedParts,
                PartsNotInSelectedPaletteEnabled = false,
            });
            // The handler is attached before the frame runs, so a proceed handled in any later
            // frame reaches the test's callback.
            dialog.OnProceed += proceed;
            // One frame sets up the dialog before the caller clicks its controls.
            EngineLoop.RunFrame(0.02f);
            return dialog;
        }
    }
}
