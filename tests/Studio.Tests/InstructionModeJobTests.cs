/*
 * Tests instruction mode's step editor panels, the Reset menu item, page setup reading and the
 * page setup dialog, each on a fresh engine scene with a UI root, prefabs and preferences. Each
 * test binds the services instruction mode's installers would, builds or injects the objects under
 * test, then drives them through EventDelegate.Execute, UICamera.Click and EngineLoop.RunFrame
 * before checking the model or instruction data. NewInsData supplies instruction data from the
 * same factories the installer binds.
 */
using System;
using System.Linq;
using Script.LDrawFiles;
using Studio.Start;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>Instruction mode's step editor panels as the start builds them, on the program's services.</summary>
    [Collection("Engine")]
    public class InstructionModeJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own scene, and Dispose
        /// tears it down.
        /// </summary>
        private readonly EngineScene _scene = new EngineScene(build: EngineScene.BuildUIRoot, prefabs: true, preferences: true);

        public void Dispose()
        {
            _scene.Dispose();
            // The step editor is a static, so it is cleared here so that it does not reach the
            // next test in the "Engine" collection.
            Ins_StepEditor.Current = null;
        }

        /// <summary>A number typed in the left panel goes to that step (past the last, the last); the navigator goes back one.</summary>
        [Fact]
        public void StepNumberGoesToThatStepAndPreviousGoesBack()
        {
            // Three steps, each adding one brick higher than the last (y 0, -24, -48), so
            // Steps[0..2] are distinct objects to compare by reference.
            var model = _scene.OpenModel("tower.ldr",
                "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP",
                "1 2 0 -48 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP", "0 NOFILE").ActiveModel;
            // As the instruction maker's installer binds it.
            _scene.Container.BindFactory<Script.UI_Script.PopUpDialog.YesNoDialogInitializationData, YesNoDialog, Script.UI_Script.PopUpDialog.YesNoDialog_Factory>();
            // Both submodel services are bound as single shared instances behind their interfaces,
            // for the step editor's injection.
            _scene.Container.BindInterfacesTo<Services.SubmodelService>().AsSingle();
            _scene.Container.BindInterfacesTo<Services.SubmodelInteractionService>().AsSingle();
            var stepEdit = new GameObject("StepEdit");
            // Current is set before injection and before the panels are built, so anything reading
            // the static while they start finds this editor.
            Ins_StepEditor.Current = stepEdit.AddComponent<Ins_StepEditor>();
            _scene.Container.InjectGameObject(stepEdit);
            Ins_StepEditor.Current.ActiveModel = model;
            Ins_StepEditor.Current.CurrentStep = model.Steps[0];
            var menu = InstructionModePageDesign.Panel<Ins_StepEditor_LeftPanel_Menu>(stepEdit, "LeftPanelMenu", 300, 40);
            var navigator = InstructionModePageDesign.Panel<Ins_StepEditor_Navigator>(stepEdit, "Navigator", 600, 40);
            // One frame lets the freshly built panels start before their inputs are used.
            EngineLoop.RunFrame(0.02f);

            // "9" is past the three steps, so the editor should land on the last one, Steps[2].
            menu.m_UIInput_currentStep.value = "9";
            EventDelegate.Execute(menu.m_UIInput_currentStep.onSubmit);
            Assert.Same(model.Steps[2], Ins_StepEditor.Current.CurrentStep);

            UICamera.Click(navigator.m_PrevStep.gameObject);
            // Previous from the third step gives Steps[1], and the label counts from one, so it
            // reads "Step 2".
            Assert.Same(model.Steps[1], Ins_StepEditor.Current.CurrentStep);
            Assert.Equal("Step 2", navigator.m_StepLabel.text);
        }

        /// <summary>Edit > Reset, answered Yes, drops the model's instruction customizations.</summary>
        [Fact]
        public void ResetAnsweredYesDropsTheInstructionData()
        {
            var file = _scene.OpenModel("tower.ldr", "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP", "0 NOFILE");
            var container = _scene.Container;
            file.SetInsData(NewInsData());
            // Every Init parameter type with no binding yet is bound to a null instance, so
            // injecting the handler resolves without the services this test does not use.
            foreach (var service in typeof(Ins_MenuHandler).GetMethod("Init").GetParameters().Select(p => p.ParameterType)
                .Where(s => !container.HasBinding(s)))
            {
                container.Bind(service).FromInstance(null);
            }
            var handlerObject = new GameObject("Ins_MenuHandler");
            var handler = handlerObject.AddComponent<Ins_MenuHandler>();
            container.InjectGameObject(handlerObject);

            // Reset only opens the yes/no dialog; the frame lets it appear before Yes is clicked
            // by its path under the overlay panel.
            handler.handleMenuSelection("Reset");
            EngineLoop.RunFrame(0.02f);
            UICamera.Click(SceneBuilder.FindByPath("UI Root/PanelForOverlay/YesNoWindow(Clone)/Panel/Yes"));

            // No instruction data left on the file means Reset removed it.
            Assert.False(file.TryGetInsData(out _));
        }

        /// <summary>Page setup margins saved with decimal commas (a comma-decimal system's file) are read at their size, as the instruction data reads its PageSetup element.</summary>
        [Fact]
        public void PageSetupMarginsWithDecimalCommasAreReadAtTheirSize()
        {
            var doc = new System.Xml.XmlDocument();
            // "12,5" and "7,5" use a comma as the decimal mark; the four margins must come out as
            // 12.5, 12.5, 10 and 7.5 in that order.
            doc.LoadXml("<PageSetup><PaperType>A4</PaperType><LengthUnit>Millimeters</LengthUnit><Margins>12,5 12,5 10 7,5</Margins></PageSetup>");

            var pageSetup = new Ins_PageSetupData(doc.DocumentElement);

            Assert.Equal(new Vector4(12.5f, 12.5f, 10f, 7.5f), pageSetup.Margins);
        }

        /// <summary>A custom page setup wider than tall, with no IsPortrait element, is read as a landscape page of that size.</summary>
        [Fact]
        public void PageSetupCustomSizeWiderThanTallIsReadAsThatLandscapePage()
        {
            var doc = new System.Xml.XmlDocument();
            // 842 wide by 595 tall with no IsPortrait element; the width exceeding the height is
            // what should make the page landscape.
            doc.LoadXml("<PageSetup><PaperType>Custom</PaperType><LengthUnit>Pixels</LengthUnit><CustomSize>842 595</CustomSize></PageSetup>");

            var pageSetup = new Ins_PageSetupData(doc.DocumentElement);

            Assert.False(pageSetup.IsPortrait);
            // The paper size keeps the given width and height as they are.
            Assert.Equal(new Vector2(842, 595), pageSetup.GetPaperSize());
        }

        /// <summary>The page setup dialog (the start's prefab, through its factory) turns the page to portrait on Apply.</summary>
        [Fact]
        public void PageSetupSwitchAndApplyTurnThePage()
        {
            var file = _scene.OpenModel("tower.ldr", "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 brick2x2.dat", "0 STEP", "0 NOFILE");
            var insData = NewInsData();
            file.SetInsData(insData);
            var container = _scene.Container;
            // As the program's installers bind them.
            container.BindInterfacesTo<Studio.Application.Services.InstructionMaker.InstructionModeStateService>().AsSingle();
            container.BindFactory<GameObject, SBPopUpList, SBPopUpList_Factory>().FromFactory<PrefabFactory<SBPopUpList>>();
            // The dialog comes from a prefab built from InstructionModePageDesign.PageSetupDialog,
            // so the clicks below find the same child paths.
            container.BindFactory<Ins_PageSetupDialog, Ins_PageSetupDialog_Factory>().FromComponentInNewPrefab(Resources.CreatePrefab("InsPageSetupDialogPrefab", InstructionModePageDesign.PageSetupDialog));
            // Unbound Init parameters are bound to null for the same reason as in the Reset test.
            foreach (var service in typeof(Ins_PageSetupDialog).GetMethod("Init").GetParameters().Select(p => p.ParameterType)
                .Where(s => !container.HasBinding(s)))
            {
                container.Bind(service).FromInstance(null);
            }
            var dialog = container.Resolve<Ins_PageSetupDialog_Factory>().Create();
            EngineLoop.RunFrame(0.02f);
            // New instruction data starts landscape, so portrait afterwards can only come from the
            // dialog.
            Assert.False(insData.PageSetupData.IsPortrait);

            UICamera.Click(dialog.transform.Find("Panel/Container/CustomSize/Switch").gameObject);
            // The check follows Apply, as the Switch click alone is not what this test asserts on.
            UICamera.Click(dialog.transform.Find("Panel/Apply").gameObject);

            Assert.True(insData.PageSetupData.IsPortrait);
        }

        /// <summary>New instruction data, made by the factories the program's installer binds.</summary>
        private Ins_InsData NewInsData()
        {
            var container = _scene.Container;
            // The three factories are bound as the installer binds them, so Create builds the data
            // with its content item collection and page factories.
            container.BindFactory<Ins_InsData, Ins_InsData.Factory>();
            container.BindFactory<Ins_InsData, Script.InstructionMaker.DataV2.ContentItemCollectionData, Script.InstructionMaker.DataV2.ContentItemCollectionData.Factory>();
            container.BindFactory<Ins_InsData, Ins_PageItemData, Ins_PageItemData.Factory>();
            return container.Resolve<Ins_InsData.Factory>().Create();
        }
    }
}
