/*
 * Tests the step editor's actions on a real engine scene that has a UI Root, prefabs and
 * preferences, through the scene's dependency container. Each test calls Install to open a
 * two-step tower model and bind the submodel services. Dispose tears the scene down and clears the
 * static current step editor so the next test starts clean. The xunit collection keeps these tests
 * from running alongside other tests in the "Engine" collection.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>The step editor's move of the selected parts between steps, on the program's services.</summary>
    [Collection("Engine")]
    public partial class StepEditorSelectionTests : IDisposable
    {
        /// <summary>
        /// Field initializers run once per test, because xunit makes a new instance of the class
        /// for each test.
        /// </summary>
        private readonly EngineScene _scene = new EngineScene(build: () => new GameObject("UI Root").AddComponent<UIRoot>(), prefabs: true, preferences: true);
        private readonly DiContainer _container;

        public StepEditorSelectionTests()
        {
            _container = _scene.Container;
        }

        public void Dispose()
        {
            _scene.Dispose();
            // Current is static and would otherwise still point at the destroyed scene's editor.
            Ins_StepEditor.Current = null;
        }

        /// <summary>The instruction maker's menu handler adds a step to the model.</summary>
        [Fact]
        public void MenuAddsAStep()
        {
            var file = Install();
            var model = file.ActiveModel;
            // Each type that Ins_MenuHandler.Init takes and the container cannot supply is bound
            // to null, so injecting the handler does not fail on services this test does not use.
            foreach (var service in typeof(Ins_MenuHandler).GetMethod("Init").GetParameters().Select(p => p.ParameterType)
                .Where(s => !_container.HasBinding(s)))
            {
                _container.Bind(service).FromInstance(null);
            }
            var handlerObject = new GameObject("Ins_MenuHandler");
            var handler = handlerObject.AddComponent<Ins_MenuHandler>();
            _container.InjectGameObject(handlerObject);
            handler.handleMenuSelection("Add Step");
            // The tower has two steps, so one added step gives three.
            Assert.Equal(3, model.Steps.Count);
        }

        /// <summary>The selected part of step 1 goes to step 2, and the last step's part to a new step after it.</summary>
        [Fact]
        public void SelectedPartsMoveToTheNextStepOrANewStep()
        {
            var file = Install();
            var editorObject = new GameObject("StepEdit");
            Ins_StepEditor.Current = editorObject.AddComponent<Ins_StepEditor>();
            _container.InjectGameObject(editorObject);
            var model = file.ActiveModel;
            var selection = _container.Resolve<SelectionManager>();
            // first is the only part of step 1.
            var first = model.Steps[0].SubParts[0];
            Ins_StepEditor.Current.CurrentStep = model.Steps[0];

            selection.addToSelection(first);
            Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep();

            // Step 1 is left empty once its only part has moved.
            Assert.Empty(model.Steps[0].SubParts);
            Assert.Contains(first, model.Steps[1].SubParts);
            Ins_StepEditor.Current.CurrentStep = model.Steps[1];
            // The part is selected again because each move clears the selection, as the last
            // assert shows.
            selection.addToSelection(first);
            Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep();

            // A move from the last step adds a new last step that holds only the moved part.
            Assert.Equal(new[] { first }, model.Steps.Last().SubParts.ToArray());
            Assert.Equal(0, selection.SelectingCount);
        }

        private LDrawFile Install()
        {
            // Each type 1 line places block.ldr with a color, a position and an identity 3x3
            // matrix, the second 24 units up on y; each STEP closes a step, giving two steps of
            // one part each, and block.ldr is an empty file.
            var file = _scene.OpenModel("tower.ldr",
                "0 FILE tower.ldr", "0 Name: tower.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
                "0 NOFILE", "0 FILE block.ldr", "0 Name: block.ldr", "0 NOFILE");
            // As the instruction maker's installer binds it.
            _container.BindFactory<Script.UI_Script.PopUpDialog.YesNoDialogInitializationData, YesNoDialog, Script.UI_Script.PopUpDialog.YesNoDialog_Factory>();
            // Both submodel services are bound to their interfaces as one shared instance each.
            _container.BindInterfacesTo<Services.SubmodelService>().AsSingle();
            _container.BindInterfacesTo<Services.SubmodelInteractionService>().AsSingle();
            return file;
        }
    }
}
