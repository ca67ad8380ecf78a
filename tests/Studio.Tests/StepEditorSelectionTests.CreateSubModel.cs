/*
 * Drives the step editor's viewport through one submodel creation on the two-part tower model that
 * Install opens. It makes a step editor the static current one on that model, builds the viewport,
 * and fills the viewport's buttons through the private static Parts method of
 * InstructionModeScene. Frames are run with EngineLoop so the UI reacts, then the whole model is
 * selected, the button is clicked and the name window that opens is confirmed.
 */
using System.Linq;
using System.Reflection;
using Studio.Start;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    public partial class StepEditorSelectionTests
    {
        /// <summary>With two parts selected, the step editor's CreateSubModel button (the start's ViewportUI) shows and, named in its window, makes them a submodel.</summary>
        [Fact]
        public void CreateSubModelButtonMakesTheSelectedPartsASubmodel()
        {
            var model = Install().ActiveModel;
            var stepEdit = new GameObject("StepEdit");
            // Current is static; the Dispose in the other half of this class sets it back to null
            // after each test.
            Ins_StepEditor.Current = stepEdit.AddComponent<Ins_StepEditor>();
            _container.InjectGameObject(stepEdit);
            Ins_StepEditor.Current.ActiveModel = model;
            var ui = new GameObject("ViewportUI").AddComponent<Ins_StepEditor_Viewport_UI>();
            // The viewport's buttons as the start's instruction-mode scene gives them.
            typeof(InstructionModeScene).GetMethod("Parts", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { ui, new[]
            {
                "_mergeIntoSubmodelButton", "m_CreateSubModel", "m_DivideIntoSteps", "m_DivideIntoStepsChunk", "m_InsertToNext", "m_InsertToPrev",
                "m_LinkSubmodels", "m_MoveToNext", "m_MoveToPrev", "m_PartsOutASubModel", "sortBy",
            } });
            // The first frame runs with nothing selected, so the button must start hidden.
            EngineLoop.RunFrame(0.02f);
            Assert.False(ui.m_CreateSubModel.gameObject.activeSelf);

            _container.Resolve<SelectionManager>().addToSelection(model.SubLDrawPartsList.ToList());
            // The button shows right after the selection changes, before any further frame runs.
            Assert.True(ui.m_CreateSubModel.gameObject.activeSelf);
            UICamera.Click(ui.m_CreateSubModel.gameObject);
            // This frame lets the click open the name window, which is then found by its clone
            // name.
            EngineLoop.RunFrame(0.02f);
            // Okay is clicked without typing, so the name the window offers is kept.
            UICamera.Click(GameObject.Find("TextInputWindow(Clone)").transform.Find("Panel/Okay").gameObject);

            // Both parts now sit inside one new submodel, which is the model's only direct part.
            var submodel = Assert.Single(model.SubLDrawPartsList);
            Assert.Equal("SubModel Group 1", submodel.Model.ModelName);
            Assert.Equal(2, submodel.Model.SubLDrawPartsList.Count);
        }
    }
}
