// The start's stand-in for the build-mode scene's colour finder (the scene file is not shipped): the
// colour palette's pop-up of every colour, which the current colour's indicator opens, with its search
// field, its filter button and the filter dialog, its colour families and its tiles. Each object holds
// just the children and components the scripts look up.
using System.Linq;
using Script.UI_Script.RightPanel.ColorPalette;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeColorFinder
    {
        /// <summary>
        /// Builds the colour finder under the scene's UI root and joins it to the build-mode installer,
        /// which binds it (and the filter settings it shares with the installer) for the current colour.
        /// </summary>
        public static void Join(Zenject.MonoInstaller installer)
        {
            // The finder is part of the scene's UI; an installer made without it has none.
            var uiRoot = GameObject.Find("UI Root");
            if (!uiRoot)
            {
                return;
            }
            Prefabs.Built.TryAdd("ColorTile", root => Tile(root));
            Prefabs.Built.TryAdd("ColorTileContainerPrefab", Container);
            Prefabs.Built.TryAdd("ColorFamily", Family);
            var config = (ColorPaletteFilterConfig)installer.GetType().GetField("_colorPaletteFilterConfigScriptableObject", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(installer);

            var root = Prefabs.Child(uiRoot, "ColorFinder");
            root.layer = LayerMask.NameToLayer("UI");
            var panel = root.AddComponent<UIPanel>();
            Prefabs.Child(root, "Background").AddComponent<UISprite>();
            // Where the tiles and families the search leaves out wait, hidden.
            Prefabs.Child(root, "TempForHide").SetActive(false);

            var filterObject = Prefabs.Child(root, "CP_Filter");
            filterObject.AddComponent<UIEventListener>();
            var filter = filterObject.AddComponent<CPFilter>();
            filter.filterButton = Button(filterObject, "Filter");
            var text = Prefabs.Child(filterObject, "text");
            text.AddComponent<UILabel>();
            text.AddComponent<BoxCollider>();
            filter.filterTextInput = text.AddComponent<UIInput>();
            SceneBuilder.Set(filter, "colorPaletteFilterConfigPrefab", Resources.CreatePrefab("ColorPaletteFilterConfigDialog", FilterDialog));
            SceneBuilder.Set(filter, "colorPaletteFilterConfig", config);

            var scrollViews = Prefabs.Child(root, "CP_Scroll View Parent");
            var tilesParent = Prefabs.Child(scrollViews, "ColorTilesScrollViewParent");
            var tiles = Prefabs.Child(tilesParent, "ColorTilesScrollView");
            tiles.AddComponent<UIPanel>();
            tiles.AddComponent<UIScrollView>();
            Prefabs.Child(tiles, "flowLayout").AddComponent<UIFlow>();
            Prefabs.Child(Prefabs.Child(tilesParent, "OverlayPanelForScrollBar"), "Scrollbar").AddComponent<UIScrollBar>();
            var families = Prefabs.Child(Prefabs.Child(scrollViews, "ColorFamiliesScrollViewParent"), "ColorFamiliesScrollView");
            Prefabs.Child(families, "flowLayout").AddComponent<UIFlow>();
            SceneBuilder.Set(scrollViews.AddComponent<ColorPaletteScrollViewPanel>(), "colorPaletteFilterConfig", config);

            // The cheapest colour of the selected parts, applied by its button.
            var cheapestObject = Prefabs.Child(root, "CheapestColor");
            var cheapest = cheapestObject.AddComponent<ColorFinder_CheapestColor>();
            SceneBuilder.Set(cheapest, "_colorTile", Tile(Prefabs.Child(cheapestObject, "ColorTile")).GetComponent<ColorTile>());
            SceneBuilder.Set(cheapest, "_clickableAreaCollider", cheapestObject.AddComponent<BoxCollider>());
            SceneBuilder.Set(cheapest, "_applyButton", Button(cheapestObject, "Apply"));
            SceneBuilder.Set(cheapest, "_colorNotAvailableIcon", Prefabs.Child(cheapestObject, "NotAvailable"));

            var finder = root.AddComponent<ColorFinder>();
            SceneBuilder.Set(finder, "colorPaletteFilterConfig", config);
            SceneBuilder.Set(finder, "_colorFinderCheapestColor", cheapest);
            SceneBuilder.Set(finder, "uiPanelRoot", panel);
            SceneBuilder.Set(installer, "_colorFinder", finder);
            EngineLoop.AfterLateUpdate -= Log;
            EngineLoop.AfterLateUpdate += Log;
            EngineLoop.AfterLateUpdate -= LogReferenceImageRows;
            EngineLoop.AfterLateUpdate += LogReferenceImageRows;
        }

        /// <summary>A button: its sprite (the widget the dialog is placed by), collider and button.</summary>
        internal static SBButton Button(GameObject parent, string name)
        {
            var button = Prefabs.Child(parent, name);
            button.AddComponent<UISprite>();
            button.AddComponent<BoxCollider>();
            return button.AddComponent<SBButton>();
        }

        /// <summary>
        /// The filter dialog: the On and Off buttons, the two choices (each a widget with its collider
        /// and button) and the panel its shadow goes under, which closes it when clicked.
        /// </summary>
        private static void FilterDialog(GameObject root)
        {
            root.AddComponent<UIWidget>();
            var dialog = root.AddComponent<ColorPaletteFilterConfigDialog>();
            SceneBuilder.Set(dialog, "uiPanelRoot", root.AddComponent<UIPanel>());
            SceneBuilder.Set(dialog, "tabControlOnOff", root.AddComponent<SBTabControl>());
            SceneBuilder.Set(dialog, "buttonOn", Button(root, "On"));
            SceneBuilder.Set(dialog, "buttonOff", Button(root, "Off"));
            foreach (var (name, button, widget, collider) in new[]
            {
                ("ValidColorsInBL", "buttonValidColorsInBL", "uiWidgetValidPartsInBL", "boxColliderValidPartsInBL"),
                ("WithinTheSelectedBuildingPalette", "buttonWithinTheSelectedBuildingPalette", "uiWidgetWithinTheSelectedBuildingPalette", "boxColliderWithinTheSelectedBuildingPalette"),
            })
            {
                var choice = Button(root, name);
                SceneBuilder.Set(dialog, button, choice);
                SceneBuilder.Set(dialog, widget, choice.GetComponent<UIWidget>());
                SceneBuilder.Set(dialog, collider, choice.GetComponent<BoxCollider>());
            }
        }

        /// <summary>
        /// A colour tile of the finder: clicked (selected) it picks its colour; its colour and material
        /// sprites, its name, price mark and custom-colour icon with its tooltip.
        /// </summary>
        private static GameObject Tile(GameObject root)
        {
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            root.AddComponent<UIEventListener>();
            var tile = Prefabs.Child(root, "Tile");
            tile.AddComponent<UISprite>();
            Prefabs.Child(tile, "Color").AddComponent<UISprite>();
            Prefabs.Child(tile, "Material").AddComponent<UISprite>();
            var script = root.AddComponent<ColorTile>();
            script.m_Label_Text = Prefabs.Child(root, "Text").AddComponent<UILabel>();
            script.m_Label_SubText = Prefabs.Child(root, "SubText").AddComponent<UILabel>();
            script.m_GO_CustomColor = Prefabs.Child(root, "CustomColor");
            script.m_GO_CustomColor.AddComponent<ToolTipText>();
            return root;
        }

        /// <summary>A category of tiles: its title (label and collapse icon) over the flow of its tiles.</summary>
        private static void Container(GameObject root)
        {
            root.AddComponent<UIWidget>();
            var title = Prefabs.Child(root, "Title");
            title.AddComponent<UIWidget>();
            Prefabs.Child(title, "Label").AddComponent<UILabel>();
            var icon = Prefabs.Child(title, "CollapseIcon");
            icon.AddComponent<UISprite>();
            icon.AddComponent<UIEventListener>();
            var container = Prefabs.Child(root, "Container");
            container.AddComponent<UIFlow>();
            var collapsable = root.AddComponent<CollapsableWidget>();
            collapsable.goTitle = title;
            collapsable.goContainer = container;
            root.AddComponent<ColorTileContainerWidget>();
        }

        /// <summary>A colour family's button: its colour sprite and name, clicked through its collider.</summary>
        private static void Family(GameObject root)
        {
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            Prefabs.Child(root, "Sprite").AddComponent<UISprite>();
            Prefabs.Child(root, "Label").AddComponent<UILabel>();
            root.AddComponent<ColorPalette_ColorFamily>();
        }

        private static string s_State;
        private static string s_Rows;

        /// <summary>The player's log of the colour finder each time it changes: shown or not, its search, its filter and the tiles it shows.</summary>
        private static void Log()
        {
            var finder = ColorFinder.current;
            if (!finder)
            {
                return;
            }
            var config = (ColorPaletteFilterConfig)typeof(ColorFinder).GetField("colorPaletteFilterConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(finder);
            var flow = finder.transform.Find("CP_Scroll View Parent/ColorTilesScrollViewParent/ColorTilesScrollView/flowLayout");
            var tiles = flow.Cast<Transform>().SelectMany(container => container.Find("Container").Cast<Transform>()).Select(tile => tile.name);
            var state = $"{(finder.IsHide ? "hidden" : "shown")}, search \"{finder.mLastKeyword}\", filter {(config.IsOn ? "on" : "off")}" +
                        $"{(config.AvailableColorsInBL ? " (available colours)" : "")}{(config.WithinTheSelectedBuildingPalette ? " (within the building palette)" : "")}, " +
                        $"filter dialog {(Object.FindObjectOfType<ColorPaletteFilterConfigDialog>() ? "open" : "closed")}, tiles: {string.Join(" ", tiles)}";
            if (state != s_State)
            {
                Debug.Log($"[start] colour finder {state}");
                s_State = state;
            }
        }

        /// <summary>The step list's reference-image rows each time they change: each image and the screen point of its row (its Trash button is 90 pixels right of it).</summary>
        private static void LogReferenceImageRows()
        {
            var camera = Object.FindObjectOfType<UICamera>()?.GetComponent<Camera>();
            if (!camera)
            {
                return;
            }
            var rows = string.Join(", ", Object.FindObjectsOfType<StepList_ReferenceImageItem>().Where(row => row.ReferenceImage != null).Select(row =>
            {
                var point = camera.WorldToScreenPoint(row.transform.position);
                return $"{row.ReferenceImage.ImageName} at {point.x:0} {point.y:0}";
            }));
            if (rows != s_Rows)
            {
                Debug.Log($"[start] reference-image rows: {rows}");
                s_Rows = rows;
            }
        }
    }
}
