// The start's stand-in for the build-mode scene's toolbars, colour panels, part utilities, side
// panels and validators: the scene file is not shipped, so each object is made here with just the
// children and components the program's scripts look up in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Script.Services;
using UnityEngine;
using Zenject;

namespace Studio.Start
{
    public static class BuildModeToolbars
    {
        /// <summary>The toolbar's buttons: each a sprite with a collider and the button the script drives, and the script.</summary>
        private static readonly (string Name, Type Script)[] Buttons =
        {
            ("Select", typeof(ToolBar_Select)),
            ("Move", typeof(ToolBar_Move)),
            ("Hinge", typeof(ToolBar_Hinge)),
            ("Clone", typeof(ToolBar_Clone)),
            ("Hide", typeof(ToolBar_Hide)),
            ("ConnectTool", typeof(ToolBar_SnapTool)),
            ("Snap", typeof(ToolBar_Snap)),
            ("Grid", typeof(ToolBar_Grid)),
            ("Collision", typeof(ToolBar_Collision)),
            ("PaintBucket", typeof(PaintBucket)),
            ("EyeDropper", typeof(EyeDropper)),
            ("StabilityTest", typeof(ToolBar_StabilityTest)),
            ("InvertSelection", typeof(Toolbar_Select_InvertSelection)),
            ("Instruction", typeof(ToolBar_Instruction)),
            ("Admin", typeof(ToolBar_Admin)),
            ("UploadToMyStudio", typeof(ToolBar_UploadToMyStudio)),
        };

        /// <summary>The build-mode scene's objects of this area, made under the UI root beside the viewports.</summary>
        public static void Build(GameObject uiRoot)
        {
            var toolbar = Prefabs.Child(uiRoot, "Toolbar");
            toolbar.AddComponent<UIPanel>();
            // Its area, which the tutorial covers with its event guard.
            toolbar.AddComponent<UIWidget>();
            foreach (var (name, script) in Buttons)
            {
                Button(toolbar, name, script);
            }
            BuildModeSignIn.Build(toolbar);
            var selectMode = Button(toolbar, "SelectMode", typeof(ToolBar_Select_DropDownButton));
            SceneBuilder.Set(selectMode.AddComponent<SBPopupListRoot>(), "_popupListPrefab", Resources.CreatePrefab("SelectPopUpList", SelectPopUpList));
            var gridType = Button(toolbar, "GridType", typeof(ToolBar_GridMedium_DropDownButton));
            SceneBuilder.Set(gridType.AddComponent<SBPopupListRoot>(), "_popupListPrefab", Resources.CreatePrefab("GridPopUpList", GridPopUpList));

            var partUtils = new GameObject("PartUtils");
            var splitMerge = Prefabs.Child(partUtils, "SplitMergeManager").AddComponent<global::PriviNex.PartUtils.SplitMergeManager>();
            var database = ScriptableObject.CreateInstance<global::PriviNex.PartUtils.SplitMergeDatabase>();
            database.csvPath = "data/SplitMerge.csv";
            SceneBuilder.Set(splitMerge, "_splitMergeDatabases", new List<global::PriviNex.PartUtils.SplitMergeDatabase> { database });
            SceneBuilder.Set(partUtils.AddComponent<global::PriviNex.PartUtils.PartUtilsBehaviour>(), "splitMergeManager", splitMerge);

            Prefabs.Built["AdminWindow"] = AdminWindow;
            Prefabs.Built["UI Elements/PopUpList/PopUpForViewport_SubModel"] = SubmodelMenu;
            BuildModeReferenceImages.Register();
            ColorPalette(uiRoot);
            BuildModePanels.Build(uiRoot);
            BuildModeRotation.Build();
            BuildModeRuler.Build();
            BuildModeStabilityTest.Build(uiRoot);
            BuildModeEditTools.Build();
            BuildModeFlexible.Build();
            new GameObject("BuildModeLog").AddComponent<BuildModeLog>();
        }

        /// <summary>
        /// The colour palette of the side panel: the current colour (its indicator opens the colour
        /// finder), the favourite colours and the colours used in the model, each a titled grid of
        /// colour tiles; a click on a tile picks its colour (and recolours the selection).
        /// </summary>
        private static void ColorPalette(GameObject uiRoot)
        {
            Prefabs.Built["ColorTile_Mini"] = root => ColorTile(root);
            Prefabs.Built["ColorTileAddColor"] = root => root.AddComponent<BoxCollider>().gameObject.AddComponent<UIEventListener>();
            var paletteObject = Prefabs.Child(uiRoot, "ColorPalette(CP)");
            paletteObject.AddComponent<UIWidget>();
            var flow = Prefabs.Child(paletteObject, "FlowLayout");
            Collapsable(paletteObject, flow);
            var current = Prefabs.Child(flow, "CurrentColor");
            var indicatorObject = Prefabs.Child(Prefabs.Child(current, "DefaultWidget"), "PrimaryColor");
            indicatorObject.AddComponent<UISprite>();
            indicatorObject.AddComponent<BoxCollider>();
            Prefabs.Child(Prefabs.Child(indicatorObject, "ColorTile"), "Color").AddComponent<UISprite>();
            Prefabs.Child(indicatorObject.transform.Find("ColorTile").gameObject, "Material").AddComponent<UISprite>();
            Prefabs.Child(indicatorObject, "Label").AddComponent<UILabel>();
            var indicator = indicatorObject.AddComponent<CP_ColorIndicator>();
            var currentColor = current.AddComponent<CP_CurrentColor>();
            var favorites = ColorGrid(flow, "MyFavoriteColors").AddComponent<ColorPalette_MyFavoriteColors>();
            var contentObject = ColorGrid(flow, "ContentColors");
            var contentColors = contentObject.AddComponent<ColorPalette_ContentColors>();
            SceneBuilder.Set(contentColors, "colorTilePrefab", Resources.CreatePrefab("ColorTile", root => ColorTile(root)).GetComponent<ColorTile>());
            SceneBuilder.Set(contentColors, "gridLayout", contentObject.transform.Find("Container/Grid").GetComponent<UIGrid>());
            SceneBuilder.Set(contentColors, "uiSprite_Collapse", contentObject.transform.Find("Title/Icon_Collapse").GetComponent<UISprite>());
            var palette = paletteObject.AddComponent<global::ColorPalette>();
            SceneBuilder.Set(palette, "colorIndicator", indicator);
            SceneBuilder.Set(palette, "flowLayout", flow.AddComponent<UIFlow>());
            SceneBuilder.Set(palette, "myFavoriteColors", favorites);
            SceneBuilder.Set(palette, "contentColors", contentColors);
            SceneBuilder.Set(palette, "currentColor", currentColor);
        }

        /// <summary>The admin window: its widget, the title it is dragged by and the button that fetches the parts' meta data.</summary>
        private static void AdminWindow(GameObject root)
        {
            root.AddComponent<UIWidget>();
            Prefabs.Child(root, "Title").AddComponent<UIDragObject>();
            var update = Prefabs.Child(Prefabs.Child(root, "Contents"), "UpdateMetaInfo");
            update.AddComponent<BoxCollider>();
            update.AddComponent<UIEventListener>();
            root.AddComponent<global::AdminWindow>();
        }

        /// <summary>A titled, collapsable grid of colour tiles.</summary>
        private static GameObject ColorGrid(GameObject parent, string name)
        {
            var grid = Prefabs.Child(parent, name);
            grid.AddComponent<UIWidget>();
            var collapse = Prefabs.Child(Prefabs.Child(grid, "Title"), "Icon_Collapse");
            collapse.AddComponent<UISprite>();
            collapse.AddComponent<UIEventListener>();
            var container = Prefabs.Child(grid, "Container");
            Prefabs.Child(container, "Grid").AddComponent<UIGrid>();
            Collapsable(grid, container);
            return grid;
        }

        /// <summary>A widget that collapses to its title (made if missing) and expands to show its container.</summary>
        private static void Collapsable(GameObject widget, GameObject container)
        {
            var collapsable = widget.AddComponent<CollapsableWidget>();
            var title = widget.transform.Find("Title")?.gameObject ?? Prefabs.Child(widget, "Title");
            title.AddComponent<UIWidget>();
            collapsable.goTitle = title;
            collapsable.goContainer = container;
        }

        /// <summary>A colour tile: the clickable tile (its menu opens on a right click) with its colour and material sprites.</summary>
        private static GameObject ColorTile(GameObject root)
        {
            root.AddComponent<UIWidget>();
            var tile = Prefabs.Child(root, "Tile");
            tile.AddComponent<UISprite>();
            tile.AddComponent<BoxCollider>();
            tile.AddComponent<UIEventListener>();
            tile.AddComponent<SBPopupListRoot>().openOn = SBPopupListRoot.OpenOn.RightClick;
            Prefabs.Child(tile, "Color").AddComponent<UISprite>();
            Prefabs.Child(tile, "Material").AddComponent<UISprite>();
            root.AddComponent<global::ColorTile>();
            return root;
        }

        /// <summary>A toolbar button: its sprite, collider and button, then its script, given the button and collider it drives.</summary>
        private static GameObject Button(GameObject toolbar, string name, Type script)
        {
            var button = Prefabs.Child(toolbar, name);
            button.AddComponent<UISprite>();
            var collider = button.AddComponent<BoxCollider>();
            var sbButton = button.AddComponent<SBButton>();
            if (script == typeof(ToolBar_Grid))
            {
                var grid = button.AddComponent<ToolBar_Grid>();
                grid.m_plateLabelGo = Prefabs.Child(button, "PlateLabel");
                grid.m_Sprite = Prefabs.Child(button, "Icon").AddComponent<UISprite>();
                return button;
            }
            var component = button.AddComponent(script);
            foreach (var (field, value) in new (string, object)[] { ("_button", sbButton), ("_boxCollider", collider) })
            {
                if (script.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic) != null)
                {
                    SceneBuilder.Set(component, field, value);
                }
            }
            return button;
        }

        /// <summary>The selection modes' drop-down list: its items, the list and the script that marks the current mode.</summary>
        private static void SelectPopUpList(GameObject list)
        {
            var items = PopUpList(list, "Default Select", "By Color", "By Type", "By Type and Color", "By Connected", "Invert Selection", "Rotate");
            var script = list.AddComponent<ToolBar_SelectPopUpList>();
            SceneBuilder.Set(script, "_popUpList", list.GetComponent<SBPopUpList>());
            SceneBuilder.Set(script, "_widget", list.GetComponent<UIWidget>());
            foreach (var (field, item) in new[] { "_default", "_color", "_type", "_colorNType", "_connected", "_invertSelection", "_rotate" }.Zip(items))
            {
                if (field != "_invertSelection")
                {
                    SceneBuilder.Set(script, field, item);
                }
            }
        }

        /// <summary>The grid types' drop-down list, which closes on a click outside it.</summary>
        private static void GridPopUpList(GameObject list)
        {
            PopUpList(list, "Grid_Coarse", "Grid_Medium", "Grid_Medium_Plate", "Grid_Fine");
            list.AddComponent<ToolBar_GridPopUpList>();
        }

        /// <summary>
        /// A drop-down list of toolbar items: the list (on its panel) with the frame its script
        /// sizes and the flow of items, each with its label, icon and indicator.
        /// </summary>
        private static SBMenuItem_Style1[] PopUpList(GameObject list, params string[] labels)
        {
            // An open list lets clicks through only to objects of its tag.
            list.tag = "PopUpList";
            list.AddComponent<UIPanel>();
            list.AddComponent<UIWidget>();
            list.AddComponent<SBPopUpList>();
            foreach (var frame in new[] { "border", "background", "shadow" })
            {
                Prefabs.Child(list, frame).AddComponent<UISprite>();
            }
            var flow = Prefabs.Child(list, "FlowLayout");
            flow.AddComponent<UIFlow>();
            return labels.Select(label =>
            {
                var item = Prefabs.Child(flow, label);
                item.tag = list.tag;
                item.AddComponent<UIWidget>().height = 24;
                item.AddComponent<BoxCollider>();
                Prefabs.Child(item, "name").AddComponent<UILabel>().text = label;
                Prefabs.Child(item, "icon").AddComponent<UISprite>();
                Prefabs.Child(item, "indicator").AddComponent<UISprite>();
                return item.AddComponent<SBMenuItem_Style1>();
            }).ToArray();
        }

        /// <summary>
        /// The viewport's right-click menu: the list with its frame, the flow of items (object name,
        /// or "object name=label" where the label the viewport dispatches differs) and its script,
        /// given the items it enables by the selection.
        /// </summary>
        public static void ViewportMenu(SBPopupListRoot root)
        {
            // The viewport opens it on a right click itself.
            root.openOn = SBPopupListRoot.OpenOn.Manual;
            SceneBuilder.Set(root, "_popupListPrefab", Resources.CreatePrefab("PopUpForViewport", list =>
            {
                var flow = ViewportMenuList(list);
                var script = list.AddComponent<PopUpForViewport>();
                foreach (var entry in new[] { "Copy", "Cut", "Paste", "Delete", "Hide", "Split", "Merge", "Replace", "Align", "SubModel=Submodel", "Orientation", "Move", "Pan to cursor", "Reset camera origin", "Add Viewport", "Delete Viewport", "Lock", "Overlay", "Reference Image", "AddToFolder=Add To Palette" })
                {
                    var menuItem = MenuItem(flow, entry);
                    var item = menuItem.gameObject;
                    if (entry.StartsWith("SubModel"))
                    {
                        // Its items open beside it when the pointer rests on it.
                        menuItem.subPopUpListPreFabName = "UI Elements/PopUpList/PopUpForViewport_SubModel";
                    }
                    if (entry is "Align" or "Orientation")
                    {
                        menuItem.subPopUpListPreFabName = BuildModeEditTools.SubMenu + entry;
                    }
                    if (entry == "Reference Image")
                    {
                        menuItem.subPopUpListPreFabName = BuildModeReferenceImages.SubMenu;
                    }
                    if (entry.StartsWith("AddToFolder"))
                    {
                        // Its items are the palettes the selection can be added to.
                        item.AddComponent<AddToFolderWithCurrentBucket>();
                    }
                    var field = entry switch { "Move" => "_translateMenuItem", "Lock" => "_lockMenuItem", "Overlay" => "_overlayMenuItem", _ => null };
                    if (field != null)
                    {
                        // A check item shows its state on its button.
                        if (entry != "Move")
                        {
                            item.AddComponent<SBButton>();
                        }
                        SceneBuilder.Set(script, field, menuItem);
                    }
                }
            }));
        }

        /// <summary>
        /// A list of the viewport menu or one of its submenus: tagged so that clicks reach it while it
        /// is open, with its panel, script and frame sprites; returns the flow that holds its items.
        /// </summary>
        internal static GameObject ViewportMenuList(GameObject list)
        {
            list.tag = "PopUpList";
            list.AddComponent<UIPanel>();
            list.AddComponent<SBPopUpList>();
            foreach (var frame in new[] { "border", "background", "shadow" })
            {
                Prefabs.Child(list, frame).AddComponent<UISprite>();
            }
            var flow = Prefabs.Child(list, "FlowLayout");
            flow.AddComponent<UIFlow>();
            return flow;
        }

        /// <summary>
        /// The viewport menu's submodel items (view, create, edit, release, unlink, link, move the
        /// selection into a submodel) and the script that enables them by the selection.
        /// </summary>
        private static void SubmodelMenu(GameObject list)
        {
            var flow = ViewportMenuList(list);
            SBMenuItem moveTo = null;
            foreach (var entry in new[] { "View", "Create", "Edit", "Release", "Unlink", "Link", "Move To" })
            {
                moveTo = MenuItem(flow, entry);
            }
            SceneBuilder.Set(list.AddComponent<PopUpForViewport_SubModel>(), "_moveToMenu", moveTo);
            // Opened by a plain Instantiate: the injecter hands it its services (Init).
            list.AddComponent<Zenject.ZenAutoInjecter>();
        }

        /// <summary>An item of the viewport's menus ("object name" or "object name=label"): its label, indicator and collider.</summary>
        internal static SBMenuItem_Style4 MenuItem(GameObject flow, string entry)
        {
            var parts = entry.Split('=');
            var item = Prefabs.Child(flow, parts[0]);
            item.tag = "PopUpList";
            item.AddComponent<UIWidget>().height = 24;
            item.AddComponent<BoxCollider>();
            Prefabs.Child(item, "Text").AddComponent<UILabel>().text = parts[parts.Length - 1];
            Prefabs.Child(item, "Indicator").AddComponent<UISprite>();
            return item.AddComponent<SBMenuItem_Style4>();
        }

        /// <summary>A right click on the scene object at that path (the input's "rightclick PATH").</summary>
        public static void RightClick(string path)
        {
            var target = SceneBuilder.FindByPath(path);
            if (target)
            {
                UICamera.Click(target, -2);
            }
            else
            {
                Debug.LogWarning($"[start] nothing to right-click at {path}");
            }
        }

    }

    /// <summary>
    /// The player's log of what an edit did: the open model's parts (colour, position, rotation),
    /// the selection, the tool settings and the viewports, each time one of them changes.
    /// </summary>
    public class BuildModeLog : MonoBehaviour
    {
        [Inject] private ILoadedFileService _loadedFileService;
        [Inject] private SelectionManager _selectionManager;
        [Inject] private Preferences _preferences;
        [Inject] private ViewportsManager _viewportsManager;
        [Inject] private Studio.Application.Services.ILoadedModelColorService _loadedModelColorService;

        private string _model;
        private string _state;

        /// <summary>A matrix entry to two places (no negative zero).</summary>
        private static string N(float value) => (Math.Round(value, 2) + 0.0).ToString(System.Globalization.CultureInfo.InvariantCulture);

        private void LateUpdate()
        {
            var parts = _loadedFileService.LoadedFile?.ActiveModel?.SubLDrawPartsList;
            if (parts == null)
            {
                return;
            }
            var model = string.Join("; ", parts.Select(part =>
            {
                var m = part.TransformMatrix;
                return $"{part.PartName} colour {part.ColorCode} at ({N(m.m03)} {N(m.m13)} {N(m.m23)}) rotation ({N(m.m00)} {N(m.m01)} {N(m.m02)} / {N(m.m10)} {N(m.m11)} {N(m.m12)} / {N(m.m20)} {N(m.m21)} {N(m.m22)})";
            }));
            var config = _preferences.BelleMexConfig;
            var state = $"{_selectionManager.SelectingCount} selected, tool {config.ToolMode}, selection mode {config.SelectionMode}, snap {config.UseSnapIn}, grid {config.GridType}, collision check {config.UseCollisionCheck}, stability test {(StabilitySimulator.Instance?.IsSimulationOn == true ? $"on ({StabilitySimulator.Instance.NumOfClutchPowerIssues} clutch power issues, {StabilitySimulator.Instance.NumOfClutchPowerWarnings} warnings, {StabilitySimulator.Instance.NumOfStablityIssues} stability issues, {StabilitySimulator.Instance.NumOfDetachedSections} detached sections)" : "off")}, {_viewportsManager.ViewportList.Count} viewport(s), camera {_viewportsManager.CurrentViewportCameraOrientation}, side panel {(RightPanelWidget.Current?.transform.Find("FlowLayout").gameObject.activeSelf == true ? "shown" : "hidden")}, building palette {(_preferences.LayoutInfo.IsBuildingPalettePanelMinimized ? "hidden" : "shown")}, colours used in the model: {string.Join(" ", _loadedModelColorService.CurrentColors)}, colliding: {string.Join(" ", parts.Where(part => GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out var de) && de.State == Studio.Presentation.World.DrawableElementState.Collision).Select(part => $"{part.PartName} colour {part.ColorCode}"))}";
            if (model != _model)
            {
                Debug.Log($"[start] model: {parts.Count} parts: {model}");
                _model = model;
            }
            if (state != _state)
            {
                Debug.Log($"[start] {state}");
                _state = state;
            }
        }
    }
}
