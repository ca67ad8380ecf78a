/*
 * Builds real program components by hand and checks their layout results directly. The first test
 * assembles a colour category (title, collapse icon, UIFlow container), adds three 40 px tiles and
 * calls UpdateFlowLayout once, then reads tile positions, flow and category sizes, the
 * resize-event count and the child count. The second test writes an instruction step layout
 * holding one corner-snapped and one free element to XML, then reads it back through the
 * XmlElement constructor and compares the fields.
 */
using System.Xml;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Build-mode panels and instruction step layouts, through the program's own classes.</summary>
    public class BuildModeTests
    {
        [Fact]
        public void ColorTilesFlowIntoRowsAndTheCategoryGrowsToFitThem()
        {
            // The scene's color category: a title with its collapse icon, and a flow container.
            var category = new GameObject("ColorCategory");
            var categoryWidget = category.AddComponent<UIWidget>();
            category.AddComponent<CollapsableWidget>();
            var title = new GameObject("Title");
            title.transform.SetParent(category.transform);
            title.AddComponent<UILabel>();
            var icon = new GameObject("CollapseIcon");
            icon.transform.SetParent(title.transform);
            icon.AddComponent<UISprite>();
            var container = new GameObject("Container");
            container.transform.SetParent(category.transform);
            var flow = container.AddComponent<UIFlow>();
            // The 100 px line limit decides the wrapping. Tile 0 sits at x 0 and tile 1 at x 40,
            // ending at 80; a third tile would end at 120, so it wraps to y -40.
            flow.maxLineLength = 100;
            var widget = category.AddComponent<ColorTileContainerWidget>();
            // This counts onResizeWidget events; a single UpdateFlowLayout call is expected to
            // raise exactly one.
            var resized = 0;
            widget.onResizeWidget += () => resized++;

            var tiles = new GameObject[3];
            for (var i = 0; i < tiles.Length; i++)
            {
                tiles[i] = new GameObject("Tile" + i);
                var tileWidget = tiles[i].AddComponent<UIWidget>();
                tileWidget.width = 40;
                tileWidget.height = 40;
                // Tiles go through addTileGO rather than being parented directly; the later
                // getChildList count of 3 depends on this.
                widget.addTileGO(tiles[i]);
            }

            widget.UpdateFlowLayout();

            // Two 40 px tiles fit in a 100 px line; the third starts the next row.
            Assert.Equal(new Vector3(0, 0, 0), tiles[0].transform.localPosition);
            Assert.Equal(new Vector3(40, 0, 0), tiles[1].transform.localPosition);
            Assert.Equal(new Vector3(0, -40, 0), tiles[2].transform.localPosition);
            // The flow's width is the widest row (two 40 px tiles = 80) and its height is two rows
            // of 40.
            Assert.Equal(80, flow.width);
            Assert.Equal(80, flow.height);
            // The category is as high as its rows plus the 30 px title.
            Assert.Equal(110, categoryWidget.height);
            Assert.Equal(1, resized);
            Assert.Equal(3, widget.getChildList().Count);
            // Destroying the category also destroys its children, so nothing from this test stays
            // in the scene.
            Object.DestroyImmediate(category);
        }

        [Fact]
        public void StepLayoutKeepsSnappedAndFreelyPlacedComponentsThroughItsXml()
        {
            // Layout elements are stored per corner; CornerT.None holds the freely placed
            // elements, which use freeOffset in place of margins.
            var layout = new Ins_StepItem_LayoutData();
            layout.GetElemList(Ins_StepItem_CornerT.RightBottom).Add(new Ins_StepItem_LayoutElemData
            {
                stepComponentType = Ins_StepItem_ComponentT.PartsList,
                snapIn = Ins_StepItem_CornerT.RightBottom,
                isVertical = true,
                marginX = 4,
                marginY = 6,
            });
            layout.GetElemList(Ins_StepItem_CornerT.None).Add(new Ins_StepItem_LayoutElemData
            {
                stepComponentType = Ins_StepItem_ComponentT.StepNumber,
                snapIn = Ins_StepItem_CornerT.None,
                freeOffset = new Vector2(12, 40),
            });
            var document = new XmlDocument();
            var root = document.CreateElement("Root");
            document.AppendChild(root);

            // WriteToXml appends a StepCompLayout element under the given parent, and the next
            // line selects exactly that element to read it back.
            layout.WriteToXml(document, root);
            var read = new Ins_StepItem_LayoutData((XmlElement)root.SelectSingleNode("StepCompLayout"));

            var snapped = Assert.Single(read.GetElemList(Ins_StepItem_CornerT.RightBottom));
            Assert.Equal(Ins_StepItem_ComponentT.PartsList, snapped.stepComponentType);
            Assert.True(snapped.isVertical);
            Assert.Equal(4, snapped.marginX);
            Assert.Equal(6, snapped.marginY);
            var free = Assert.Single(read.GetElemList(Ins_StepItem_CornerT.None));
            Assert.Equal(Ins_StepItem_ComponentT.StepNumber, free.stepComponentType);
            Assert.Equal(new Vector2(12, 40), free.freeOffset);
            // A corner that was never written comes back as an empty list.
            Assert.Empty(read.GetElemList(Ins_StepItem_CornerT.LeftTop));
        }
    }
}
