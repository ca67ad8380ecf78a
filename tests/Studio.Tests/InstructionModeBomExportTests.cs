using System;
using System.IO;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Instruction mode's export dialog (the start's prefab) writing the parts list of the pages, on a model of the shipped parts.</summary>
    public partial class ShippedDataTests
    {
        /// <summary>With a page range that shows its warning, the dialog's Export refuses instead of exporting the earlier valid range.</summary>
        [Fact]
        public void ExportWithAnInvalidPageRangeIsRefused()
        {
            OpenForExportDialog();
            _container.Bind<Studio.View.Overlay.IOverlayShadowRoot>().To<ShadowRoot>().AsSingle();
            try
            {
                var dialog = Ins_ExportDialog.Instantiate();
                var submitted = 0;
                dialog.onSubmit = (ret, path, pages) => submitted++;
                EngineLoop.RunFrame(0.02f);

                // Page 1 is typed first, then the range is edited into one the dialog warns about.
                EventDelegate.Execute(dialog.m_RadioButton_Pages_Range.onClick);
                dialog.m_Input_Pages_Range.value = "1";
                dialog.m_Input_Pages_Range.value = "1-";
                EventDelegate.Execute(dialog.transform.Find("Panel").Find("Export").GetComponent<SBButton>().onClick);

                Assert.Equal(0, submitted);
            }
            finally
            {
                Ins_ExportDialog.current = null;
                Ins_PageDesign_PageCardList.Current = null;
                Ins_PageDesign_PageView.Current = null;
            }
        }

        /// <summary>The dialog's BOM button, answered by the save dialog, writes the CSV with a row for each step's part.</summary>
        [Fact]
        public void ExportBomWritesACsvRowForEachStepsPart()
        {
            OpenForExportDialog();
            // Page design's page list, injected as its scene's context does, lists the pages.
            var cardList = Ins_PageDesign_PageCardList.Current;
            MenuHandlerTests.BindNothingForTheOtherServicesOf(_container, typeof(Ins_PageDesign_PageCardList), typeof(FileBrowserHelper));
            _container.Inject(cardList);
            cardList.UpdatePageMetaList(true);
            _container.Bind<Studio.View.Overlay.IOverlayShadowRoot>().To<ShadowRoot>().AsSingle();
            _container.InstantiateComponentOnNewGameObject<FileBrowserHelper>("FileBrowserHelper");
            var csv = Path.Combine(_work, "bom.csv");
            Environment.SetEnvironmentVariable(SFB.Windows.StandaloneFileBrowserWindows.SaveFileVariable, csv);
            try
            {
                var dialog = Ins_ExportDialog.Instantiate();
                // As the page design toolbar's Export sets it.
                dialog.onSubmit = (ret, path, pages) => { };
                EngineLoop.RunFrame(0.02f);

                EventDelegate.Execute(dialog.m_Button_ExportBOM.onClick);

                var lines = File.ReadAllLines(csv);
                Assert.Equal("PageNum, StepNum, BLItemID, BLColorID, Qty", lines[0]);
                // Page 1, step 1: the red 2 x 2 brick, by its shipped parts-list id and colour id.
                Assert.Equal("1, 1, sbrick2x2, 2, 1", lines[1]);
            }
            finally
            {
                Environment.SetEnvironmentVariable(SFB.Windows.StandaloneFileBrowserWindows.SaveFileVariable, null);
                Ins_ExportDialog.current = null;
                Ins_PageDesign_PageCardList.Current = null;
                Ins_PageDesign_PageView.Current = null;
            }
        }

        /// <summary>
        /// The model with its instruction data, the appearance settings asset as the start fills it (read when the
        /// file dialog closes) and the UI root the dialog opens under.
        /// </summary>
        private void OpenForExportDialog()
        {
            OpenWithInsData();
            var appearance = ScriptableObject.CreateInstance<Studio.Application.Preferences.AppearancePreferences>();
            SceneBuilder.FillSerializedFields(appearance, new DataFolders(_work, "http://127.0.0.1:9"));
            _container.Rebind<Preferences>().FromInstance(new Preferences(null, null, null, null, appearance));
            EngineScene.BuildUIRoot();
            Resources.AssetSource = (path, type) => SceneBuilder.PrefabAsset(path, type, null);
        }
    }
}
