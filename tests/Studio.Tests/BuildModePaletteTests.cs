using System;
using System.IO;
using System.Linq;
using Script.Services;
using Studio.Application.Services;
using Studio.Application.Utility;
using Script.DataModels;
using Studio.DataModel.BackendData;
using UndoRedo;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// The step list's jobs (a step added after the current one, stepping into a submodel and back)
    /// on a model opened through the loader chain, with the services bound as the installers bind
    /// them; and the wanted lists a custom palette is imported from and exported to.
    /// </summary>
    [Collection("Engine")]
    public partial class BuildModePaletteTests : BuildModeModelTests
    {
        // A house of two steps whose second step holds a wing, a submodel the file defines.
        public BuildModePaletteTests() : base("house.mpd",
            "0 FILE house.ldr", "0 House", "0 Name: house.ldr",
            "1 4 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr", "0 STEP",
            "1 1 60 0 0 1 0 0 0 1 0 0 0 1 wing.ldr", "0 STEP",
            "0 NOFILE", "0 FILE wing.ldr", "0 Wing", "0 Name: wing.ldr",
            "1 0 0 0 0 1 0 0 0 1 0 0 0 1 block.ldr",
            "0 NOFILE", "0 FILE block.ldr", "0 Block", "0 Name: block.ldr", "0 NOFILE")
        {
        }

        [Fact]
        public void AddStep_PutsAnEmptyStepAfterTheCurrentStep()
        {
            var model = _file.ActiveModel;
            var steps = model.Steps.ToList();
            // With no step chosen in the step list, the current step is the model's last.
            Assert.Same(steps[1], BelleMex.Instance.CurrentStep);

            MenuHandler.Current.HandleAddStep();

            Assert.Equal(3, model.Steps.Count);
            Assert.Equal(steps, model.Steps.Take(2));
            Assert.Empty(model.Steps[2].SubPrimitives);
            Assert.Same(model, model.Steps[2].ParentModel);
            Assert.False(_container.Resolve<IUndoRedoService>().IsUndoStackEmpty);
        }

        [Fact]
        public void SubmodelDropDown_StepsIntoTheWingAndBackToTheMainModel()
        {
            var main = _file.ActiveModel;
            var wing = main.Steps[1].SubPrimitives.OfType<LDrawPart>().Single().Model;

            SubModelViewManager.Instance.ViewSubModel(new[] { wing });

            Assert.Same(wing, _file.ActiveModel);
            Assert.True(SubModelViewManager.Instance.IsViewingSubModel);

            SubModelViewManager.Instance.ReturnToMainModel();

            Assert.Same(main, _file.ActiveModel);
            Assert.Equal(0, SubModelViewManager.Instance.HistoryCount);
        }

        [Fact]
        public void WantedList_ExportedPaletteReadsBackWithItsPartsColoursAndQuantities()
        {
            var exported = new StringWriter();
            using (var writer = new WantedListXmlWriter(exported))
            {
                writer.WriteAsync(new WantedList
                {
                    Name = "Walls",
                    Items = new System.Collections.Generic.List<WantedItem>
                    {
                        new WantedItem { ItemNumber = "sbrick2x2", ItemType = ItemType.Part, ColorId = 2, Quantity = 4 },
                        new WantedItem { ItemNumber = "splate2x4", ItemType = ItemType.Part, ColorId = 3, Quantity = 2 },
                    },
                }).GetAwaiter().GetResult();
            }

            WantedList imported;
            using (var reader = new WantedListXmlReader(new StringReader(exported.ToString())))
            {
                imported = reader.Read();
            }

            Assert.Equal(new[] { ("sbrick2x2", 2, 4), ("splate2x4", 3, 2) }, imported.Items.Select(item => (item.ItemNumber, item.ColorId, item.Quantity)));
            Assert.All(imported.Items, item => Assert.Equal(ItemType.Part, item.ItemType));
        }

        [Fact]
        public void WantedList_AnItemWithoutItsQuantityIsRefusedOnImport()
        {
            using var reader = new WantedListXmlReader(new StringReader("<INVENTORY><ITEM><ITEMTYPE>P</ITEMTYPE><ITEMID>sbrick2x2</ITEMID></ITEM></INVENTORY>"));

            Assert.Contains("Missing required elements", Assert.ThrowsAny<Exception>(() => reader.Read()).Message);
        }
    }
}
