// The start's stand-in for the build-mode scene's building palette, part information and step list:
// the scene file is not shipped, so the objects are built here, each holding just the children and
// components the program's scripts look up (by path, GetComponent and serialized fields).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModePalette
    {
        /// <summary>The row prefabs of the step list, by resources path (the dragged row loads one too).</summary>
        private static readonly Dictionary<string, Action<GameObject>> RowPrefabs = new Dictionary<string, Action<GameObject>>
        {
            { "UI Elements/StepList/StepItem", StepItem },
            { "UI Elements/StepList/BrickItem", BrickItem },
            { "UI Elements/StepList/SubModelItem", SubModelItem },
            { "UI Elements/StepList/AddStepItem", AddStepItem },
            { "UI Elements/StepList/EmptyStepItem", EmptyStepItem },
            { "UI Elements/PopUpList/PopUpList", PopUpList },
            { "UI Elements/PopUpList/SubModelPopUpList", root => { PopUpList(root); root.AddComponent<StepList_SubModelPopUpList>(); } },
            { "UI Elements/PopUpList/MenuItem_Style2", MenuItemStyle2 },
            { "UI Elements/PopUpList/MenuItem_Style4", MenuItemStyle4 },
            { "UI Elements/PopUpList/PopUpForRecentlyUsedBricksWidget", RecentPartMenu },
            { "UI Elements/PopUpList/Separator2", root => root.AddComponent<UIWidget>() },
            { "UI Elements/PopUpList/Separator", root => root.AddComponent<UIWidget>() },
            { "CategoryTitle", root => { root.AddComponent<UIWidget>(); Add<UILabel>(root, "Label"); } },
            { "Texture_Collapsable", PartTile },
            { "PartForRender", InstructionModeScene.Part },
            { "PreferencesWindowForBuildingPalette", PaletteConfigWindow },
            { "BuildingPalette_PaletteItem", PaletteItem },
            { "UI Elements/DeleteCancelMessageDialog", DeleteCancelDialog },
            { "UI Elements/shadow", root => root.AddComponent<UISprite>() },
            { "UI Elements/PopUpList/PopUpForBrickTexture", PartTileMenu },
            { "UI Elements/AlertWindowWithCheckBox", AlertWithCheckBox },
            { "ColorFinderForBuildingPalette", PaletteColorFinder },
        };

        /// <summary>Builds the palette, part information and step list objects under the scene's UI root.</summary>
        public static void Build(GameObject uiRoot)
        {
            foreach (var prefab in RowPrefabs)
            {
                Prefabs.Built.TryAdd(prefab.Key, prefab.Value);
            }
            BuildStepList(uiRoot);
            BuildPalette(uiRoot);
            BuildPartInfo(uiRoot);
            EngineLoop.AfterLateUpdate += LogStepList;
            EngineLoop.AfterLateUpdate += LogPalette;
            EngineLoop.AfterLateUpdate += LogPartInfo;
            EngineLoop.AfterLateUpdate += LogRecentParts;
        }

        private static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var child = Prefabs.Child(parent, name);
            foreach (var component in components)
            {
                child.AddComponent(component);
            }
            return child;
        }

        private static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        private static GameObject Prefab(string path) => Resources.Load<GameObject>(path);

        // ---------------------------------------------------------------- building palette

        /// <summary>
        /// The building palette panel with its insert tab: the gallery of part tiles (its grid,
        /// category titles, description area and part designer button, in a scroll view with its
        /// scroll bar), the search box and the palette drop-down; and the world that renders the tiles.
        /// </summary>
        private static void BuildPalette(GameObject uiRoot)
        {
            // The panel the windows open on, unless the dialogs' part of the scene made it.
            if (!uiRoot.transform.Find("PanelForOverlay"))
            {
                Child(uiRoot, "PanelForOverlay", typeof(UIPanel), typeof(PanelForOverlay));
            }
            var renderWorld = new GameObject("RenderTextureWorld");
            SceneBuilder.Set(renderWorld.AddComponent<RenderTextureWorld>(), "_camera", Child(renderWorld, "Camera", typeof(Camera)).GetComponent<Camera>());

            var panelObject = Child(uiRoot, "BuildingPalettePanel", typeof(UIPanel), typeof(UIWidget));
            var insertObject = Child(panelObject, "Container_Insert");
            var insert = insertObject.AddComponent<BuildingPalettePanel_Insert>();
            var category = Child(insertObject, "Category").AddComponent<UIWidget>();
            Child(category.gameObject, "CategoryPanel");
            Child(category.gameObject, "OverlayPanelForScrollBar");
            insert.category_Widget = category;
            insert.subTitle_Widget = Add<UIWidget>(insertObject, "SubTitle");
            var title = Child(insertObject, "Title");
            // The palette's own colour, the colour of its uncoloured parts: its click opens the palette's colour finder.
            var colorTile = Child(title, "ColorTile_Mini", typeof(UIWidget), typeof(BoxCollider));
            Add<UISprite>(Child(colorTile, "Tile", typeof(UISprite)), "Color");
            var paletteColor = colorTile.AddComponent<ColorTileForBuildingPalette>();
            paletteColor.BuildingPalettePanel_Mono = insert;
            paletteColor.m_ColorTile = colorTile.AddComponent<ColorTile>();
            Add<UIWidget>(title, "TextureSize");
            insert.m_Button_Filter = Child(title, "Filter", typeof(UISprite), typeof(BoxCollider)).AddComponent<SBButton>();
            SceneBuilder.Set(insert, "_decoratedBricksTooltip", insert.m_Button_Filter.gameObject.AddComponent<ToolTipText>());

            var galleryView = Child(insertObject, "GalleryView", typeof(BoxCollider));
            var galleryWidget = galleryView.AddComponent<UIWidget>();
            galleryWidget.width = 300;
            galleryWidget.height = 400;
            insert.galleryView_Widget = galleryWidget;
            Child(Child(galleryView, "OverlayPanelForScrollBar"), "Scrollbar", typeof(UIScrollBar));
            var gallery = Child(galleryView, "Scroll View", typeof(UIPanel), typeof(UIScrollView));
            // The gallery keeps a tile for each visible cell and hides the unused ones, which keep their place.
            Child(gallery, "Grid", typeof(UIWidget)).AddComponent<UIGrid>().hideInactive = false;
            Child(gallery, "CategoryTitleContainer", typeof(UIWidget), typeof(UIGrid));
            var description = Child(gallery, "DescriptionArea", typeof(UIWidget));
            Add<UILabel>(description, "Description");
            Add<UILabel>(description, "Title");
            Add<UISprite>(description, "Icon");
            var partDesigner = Child(gallery, "PartDesigner", typeof(UIWidget));
            Child(partDesigner, "Button", typeof(UISprite), typeof(BoxCollider)).AddComponent<SBButton>();
            gallery.AddComponent<GalleryPanel>().BuildingPalettePanel_Mono = insert;

            var search = Child(insertObject, "SearchBox", typeof(UIWidget));
            Child(search, "text", typeof(UILabel), typeof(BoxCollider), typeof(UIInput));
            Child(search, "Delete", typeof(UISprite), typeof(BoxCollider), typeof(UIEventListener));
            search.AddComponent<SearchBox>().BuildingPalettePanel_Mono = insert;

            var dropDownObject = Child(insertObject, "DropDown", typeof(UIWidget), typeof(BoxCollider));
            var dropDown = dropDownObject.AddComponent<BuildingPalette_DropDown>();
            dropDown.BuildingPalettePanelInstance = insert;
            dropDown.m_Label = Add<UILabel>(dropDownObject, "Label");
            dropDown.m_popupListRoot = dropDownObject.AddComponent<SBPopupListRoot>();
            dropDown.m_popupListRoot.menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style2";

            // The bar under the My Collection palette: the time of its last sync, which a click syncs again.
            var sync = Child(insertObject, "MyCollectionSyncLabel");
            var syncContainer = Child(sync, "Container");
            var syncLabel = sync.AddComponent<BuildingPalette_MyCollectionSyncLabel>();
            SceneBuilder.Set(syncLabel, "_container", syncContainer);
            SceneBuilder.Set(syncLabel, "_label", Add<UILabel>(syncContainer, "Label"));
            SceneBuilder.Set(syncLabel, "_eventListener_Label", syncContainer.transform.Find("Label").gameObject.AddComponent<UIEventListener>());
            syncContainer.transform.Find("Label").gameObject.AddComponent<BoxCollider>();
            SceneBuilder.Set(syncLabel, "_eventListener_RefreshIcon", Child(syncContainer, "RefreshIcon", typeof(UISprite), typeof(BoxCollider)).AddComponent<UIEventListener>());

            var panel = panelObject.AddComponent<BuildingPalettePanel>();
            panel.resizeBarCollider = Child(panelObject, "ResizeBar", typeof(BoxCollider)).GetComponent<Collider>();
            panel.statusBarTrs = Child(panelObject, "StatusBar").transform;
            var tabs = panelObject.AddComponent<SBTabControl>();
            tabs.m_ContentList.Add(insertObject);
            panel.TabControl = tabs;
        }

        /// <summary>
        /// A part's tile: its picture (dragged into the world), collider, menu, frame, description and
        /// quantity labels and the flexible-part indicator.
        /// </summary>
        private static void PartTile(GameObject root)
        {
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UITexture>().autoResizeBoxCollider = true;
            root.AddComponent<BoxCollider>();
            var menu = root.AddComponent<SBPopupListRoot>();
            menu.openOn = SBPopupListRoot.OpenOn.RightClick;
            menu.popUpListPrefabName = "UI Elements/PopUpList/PopUpForBrickTexture";
            Add<UIWidget>(root, "border");
            Add<UISprite>(root, "background");
            var tile = root.AddComponent<BrickTexture>();
            tile.m_labelDesc = Add<UILabel>(Child(root, "Desc", typeof(UIWidget)), "Label");
            tile.m_Label_Qty = Add<UILabel>(root, "Qty");
            tile.m_flexibleIndicatorSprite = Add<UISprite>(root, "indicator");
            tile.blinkSprite = Add<UISprite>(root, "Blink");
            root.AddComponent<DragDropBrick>();
        }

        /// <summary>A part tile's menu: Delete (Hide in the main palette, Restore in the hidden parts) and Thumbnail angle.</summary>
        private static void PartTileMenu(GameObject root)
        {
            PopUpList(root);
            foreach (var name in new[] { "Delete", "Thumbnail angle" })
            {
                var item = Child(root.transform.Find("FlowLayout").gameObject, name);
                MenuItemStyle4(item);
                item.transform.Find("Text").GetComponent<UILabel>().text = name;
            }
            root.AddComponent<PopUpForBrickTexture>();
        }

        /// <summary>A message with a check box: its title and close button, message, check box (label and value) and Okay button; its tag lets its clicks through.</summary>
        private static void AlertWithCheckBox(GameObject root)
        {
            root.tag = "PopUpMessage";
            root.AddComponent<UIWidget>();
            var panel = Child(root, "Panel");
            var title = Child(panel, "Title");
            Add<UILabel>(title, "Label");
            Child(title, "Close", typeof(BoxCollider), typeof(UIEventListener));
            Add<UILabel>(panel, "Msg");
            var checkBox = Child(panel, "CheckBox");
            Add<UILabel>(checkBox, "Label");
            Child(checkBox, "Value", typeof(UISprite), typeof(BoxCollider), typeof(UIEventListener));
            Child(panel, "Okay", typeof(UISprite), typeof(BoxCollider), typeof(UIButton));
            root.AddComponent<AlertWindowWithCheckBox>();
        }

        /// <summary>
        /// The palette colour's finder (it injects itself when made), beside the colour tile: its search field, the
        /// colour families and tiles (the colour finder's), the favourite colours and those of the model, each a grid.
        /// </summary>
        private static void PaletteColorFinder(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<Zenject.ZenAutoInjecter>();
            var finder = root.AddComponent<ColorFinderForBuildingPalette>();
            var filter = Child(root, "CP_Filter");
            finder.eventListerner_CPFilter = filter.AddComponent<UIEventListener>();
            filter.AddComponent<CPFilter>().filterTextInput = Child(filter, "text", typeof(UILabel), typeof(BoxCollider)).AddComponent<UIInput>();
            var scrollViews = Child(root, "CP_Scroll View Parent");
            var tiles = Child(scrollViews, "ColorTilesScrollViewParent");
            Child(Child(tiles, "ColorTilesScrollView", typeof(UIPanel), typeof(UIScrollView)), "flowLayout", typeof(UIFlow));
            Child(Child(tiles, "OverlayPanelForScrollBar"), "Scrollbar", typeof(UIScrollBar));
            Child(Child(Child(scrollViews, "ColorFamiliesScrollViewParent"), "ColorFamiliesScrollView"), "flowLayout", typeof(UIFlow));
            finder.colorPaletteScrollView = scrollViews.AddComponent<ColorPaletteScrollViewPanel>();
            finder.hideUnavailableColorCheckButton = Child(root, "HideUnavailableColor", typeof(UISprite), typeof(BoxCollider)).AddComponent<SBButton>();
            var flow = Child(root, "FlowLayout");
            finder.uiFlow_mFlowLayout = flow.AddComponent<UIFlow>();
            var favorites = Child(flow, "MyFavoriteColors", typeof(UIWidget));
            finder.m_FavoriteColors = favorites.AddComponent<BuildingPalette_ColorPalette_MyFavoriteColors>();
            // Six tiles a line, as the grids lay them out (their heights are counted by it from the start).
            finder.m_FavoriteColors.gridLayout = Add<UIGrid>(favorites, "Grid");
            finder.m_FavoriteColors.gridLayout.maxPerLine = 6;
            var content = Child(flow, "ContentColors", typeof(UIWidget));
            finder.m_ContentColors = content.AddComponent<BuildingPalette_ColorPalette_ContentColors>();
            finder.m_ContentColors.gridLayout = Add<UIGrid>(content, "Grid");
            finder.m_ContentColors.gridLayout.maxPerLine = 6;
            SceneBuilder.Set(finder.m_ContentColors, "ColorTileMiniPrefab", Prefab("ColorTile_Mini").GetComponent<ColorTile>());
            var hidden = Child(root, "TempForHide");
            hidden.SetActive(false);
            finder.tempTrForHide = hidden.transform;
        }

        /// <summary>
        /// The window of custom palettes (it injects itself when made): the title it is dragged by
        /// with its close button, the button whose menu adds a palette, and the scroll view whose flow
        /// lists the palettes.
        /// </summary>
        private static void PaletteConfigWindow(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<Zenject.ZenAutoInjecter>();
            var title = Child(root, "Title", typeof(UIDragObject));
            Child(title, "CloseButton", typeof(UISprite), typeof(BoxCollider), typeof(UIButton));
            var config = root.AddComponent<BuildingPalette_Config>();
            config.m_popupListRoot = PopupRoot(root, "AddButton", "Create an empty palette", "Import a wanted list xml w/o quantity", "Import a wanted list xml w/ quantity");
            var scrollView = Child(root, "Scroll View", typeof(UIPanel));
            config.m_scrollView = scrollView.AddComponent<UIScrollView>();
            config.flowlayout = Add<UIFlow>(scrollView, "FlowLayout");
        }

        /// <summary>A custom palette in that window: its name field and its rename, delete and export buttons.</summary>
        private static void PaletteItem(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            root.AddComponent<SBButtonColor>();
            Child(root, "Label", typeof(UILabel), typeof(BoxCollider), typeof(UIInput));
            var item = root.AddComponent<BuildingPalette_FolderItem>();
            item.RenameGo = Child(root, "Rename", typeof(UISprite), typeof(BoxCollider), typeof(UIButton), typeof(UIEventListener));
            item.DeleteGo = Child(root, "Delete", typeof(UISprite), typeof(BoxCollider), typeof(UIButton), typeof(UIEventListener));
            item.ExportGo = Child(root, "Export", typeof(UISprite), typeof(BoxCollider), typeof(UIButton), typeof(UIEventListener));
        }

        /// <summary>The question before a delete: its text, the Delete and Cancel buttons and the close button; its tag lets its clicks through.</summary>
        private static void DeleteCancelDialog(GameObject root)
        {
            root.tag = "MessageDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            var panel = Child(root, "Panel");
            Add<UILabel>(panel, "descriptionLabel");
            foreach (var button in new[] { "Delete", "Cancel" })
            {
                Add<UILabel>(Child(panel, button, typeof(UISprite), typeof(BoxCollider), typeof(UIButton)), "Label");
            }
            Child(Child(panel, "Title"), "Close", typeof(BoxCollider), typeof(UIEventListener));
            root.AddComponent<DeleteCancelMessageDialog>();
        }

        private static string s_LastPalette;

        /// <summary>The player's log of the building palette: the palette shown, its search keyword, and the parts it lists by category.</summary>
        private static void LogPalette()
        {
            var insert = BuildingPalettePanel_Insert.Current;
            var gallery = GalleryPanel.current;
            if (!insert || !gallery || insert.BrickPaletteInstance == null)
            {
                return;
            }
            var titles = gallery.transform.Find("CategoryTitleContainer").Cast<Transform>().Select(title => title.Find("Label").GetComponent<UILabel>().text);
            var tiles = gallery.transform.Find("Grid").Cast<Transform>()
                .Select(tile => tile.GetComponent<Studio.DataModel.BackendData.IBrickTexture>()?.BucketItem)
                .Where(item => item != null)
                .Select(item => item.ModelFileName);
            var palettes = string.Join(", ", PaletteDataBase.Instance.Palettes.Select(palette => palette.IsPaletteReady ? $"{palette.Name} ({palette.AllBucketItemList.Count})" : palette.Name));
            var sync = insert.transform.Find("MyCollectionSyncLabel/Container");
            var synced = sync && sync.gameObject.activeSelf ? $" ({sync.Find("Label").GetComponent<UILabel>().text})" : "";
            var text = $"[start] palettes {palettes}; palette {insert.BrickPaletteInstance.Name}{synced} (search \"{insert.SearchKeyword}\"): categories {string.Join(", ", titles)}; parts {string.Join(", ", tiles)}";
            if (text != s_LastPalette)
            {
                s_LastPalette = text;
                Debug.Log(text);
            }
        }

        /// <summary>
        /// A recent part's menu (it injects itself when made): its frame and the flow with the two
        /// items whose palettes it lists, adding the part or all pinned parts to the one chosen.
        /// </summary>
        private static void RecentPartMenu(GameObject root)
        {
            PopUpList(root);
            root.AddComponent<Zenject.ZenAutoInjecter>();
            var flow = root.transform.Find("FlowLayout").gameObject;
            var menu = root.AddComponent<PopUpForRecentlyUsedBricksWidget>();
            foreach (var (name, field) in new[] { ("Add to palette", "_addToPaletteMenuItem"), ("Add all pinned to palette", "_addAllPinnedToPaletteMenuItem") })
            {
                var item = Child(flow, name);
                MenuItemStyle4(item);
                item.transform.Find("Text").GetComponent<UILabel>().text = name;
                SceneBuilder.Set(menu, field, item.GetComponent<SBMenuItem_Style4>());
            }
        }

        private static string s_LastRecentParts;

        /// <summary>The player's log of the recently used parts: each part and its colour, pinned ones marked.</summary>
        private static void LogRecentParts()
        {
            var recent = Script.UI_Script.RecentWidget.RecentWidget.Current ? PaletteDataBase.Instance?.Recent : null;
            if (recent == null)
            {
                return;
            }
            var text = "[start] recent parts: " + string.Join(", ", recent.AllBucketItemList.Select(item => $"{item.ModelFileName} colour {item.ColorCode}{(item.IsPin ? " (pinned)" : "")}"));
            if (text != s_LastRecentParts)
            {
                s_LastRecentParts = text;
                Debug.Log(text);
            }
        }

        // ---------------------------------------------------------------- part information

        /// <summary>
        /// The part information widget: one view for each kind of selection, each with the labels
        /// and buttons it refers to and the children it finds by name.
        /// </summary>
        private static void BuildPartInfo(GameObject uiRoot)
        {
            var widgetObject = Child(uiRoot, "BrickInfoWidget", typeof(UIWidget));
            var widget = widgetObject.AddComponent<BrickInfoWidget>();
            var standby = Child(widgetObject, "StandbyView");
            Add<UILabel>(standby, "Bricks Info");
            Add<UIButton>(standby, "ReturnToMainModel");
            Add<UIButton>(standby, "ReturnOneLevelUp");
            widget.biStandbyView = standby.AddComponent<BrickInfo_StandbyView>();
            var flexible = Child(widgetObject, "FlexibleElementSelectionView");
            Add<UILabel>(flexible, "BrickInfo");
            widget.biFlexibleElementSelectionView = flexible.AddComponent<BrickInfo_FlexibleElementSelectionView>();
            widget.biSingleBrickSelectionView = View<BrickInfo_SingleBrickSelectionView>(widgetObject);
            widget.biSingleBrickSelectionView.buttonMirroredCopy.name = "MirroredCopy";
            widget.biMultipleBricksSelectionView = View<BrickInfo_MultipleBricksSelection>(widgetObject);
            widget.biMultipleBricksSelectionView.btnMirroredCopy.name = "MirroredCopy";
            widget.biSubModelSelectionView = View<BrickInfo_SubModelSelectionView>(widgetObject);
            widget.biMultipleSubmodelsSelectionView = View<BrickInfo_MultipleSubmodelsSelection>(widgetObject);
            widget.biAssemblySelectionView = View<BrickInfo_AssemblySelectionView>(widgetObject);
            widget.biAssemblySelectionView.labelPartNo.gameObject.AddComponent<UIEventListener>();
            widget.biReferenceImageView = View<BrickInfo_ReferenceImageView>(widgetObject);
            widget.biReferenceImageView.transform.Find("UIButton").gameObject.AddComponent<UILabel>();
            BuildModeReferenceImages.SizeUnit(widget.biReferenceImageView);
        }

        /// <summary>A view whose labels and buttons are its own children, one for each field.</summary>
        private static T View<T>(GameObject parent) where T : MonoBehaviour
        {
            var view = Child(parent, typeof(T).Name).AddComponent<T>();
            SceneBuilder.FillSerializedFields(view, null);
            return view;
        }

        private static string s_LastPartInfo;

        /// <summary>The player's log of the part information: the view shown and its texts.</summary>
        private static void LogPartInfo()
        {
            var widget = BrickInfoWidget.Current;
            var view = widget ? widget.transform.Cast<Transform>().FirstOrDefault(child => child.gameObject.activeSelf) : null;
            if (!view)
            {
                return;
            }
            var texts = view.GetComponentsInChildren<UILabel>().Select(label => label.text).Where(text => !string.IsNullOrEmpty(text));
            var text = $"[start] part info {view.name}: {string.Join(" | ", texts)}";
            if (text != s_LastPartInfo)
            {
                s_LastPartInfo = text;
                Debug.Log(text);
            }
        }

        // ---------------------------------------------------------------- step list

        /// <summary>
        /// The step list (its scroll view of pooled rows, the drop highlights and the scroll bar),
        /// its control panel, its search box and the submodel drop-down.
        /// </summary>
        private static void BuildStepList(GameObject uiRoot)
        {
            var stepListObject = Child(uiRoot, "StepList", typeof(UIPanel));
            // In the right side panel, clear of the viewports (whose right side the layout keeps 220 pixels in).
            stepListObject.transform.localPosition = new Vector3(Screen.width / 2 - 110, 0, 0);
            var area = Child(Child(stepListObject, "Container"), "ScrollViewArea");
            var areaWidget = area.AddComponent<UIWidget>();
            areaWidget.width = 220;
            areaWidget.height = 440;
            var scrollView = Child(area, "Scroll View", typeof(UIPanel), typeof(UIScrollView));
            Child(scrollView, "Flow", typeof(UIFlow));
            foreach (var highlight in new[] { "HighlightBox", "HighlightLineItem", "HighlightLineStep" })
            {
                Add<UISprite>(scrollView, highlight);
            }
            Child(Child(area, "OverlayPanelForScrollBar"), "Scrollbar", typeof(UIScrollBar));
            var stepList = stepListObject.AddComponent<StepList>();
            stepList.StepItemPreFab = Prefab("UI Elements/StepList/StepItem");
            stepList.BrickItemPreFab = Prefab("UI Elements/StepList/BrickItem");
            stepList.SubModelItemPreFab = Prefab("UI Elements/StepList/SubModelItem");
            stepList.AddStepItemPreFab = Prefab("UI Elements/StepList/AddStepItem");
            stepList.EmptyStepItemPreFab = Prefab("UI Elements/StepList/EmptyStepItem");

            // The control panel: its buttons call it by their click events.
            var panelObject = Child(uiRoot, "StepListControlPanel", typeof(UIPanel));
            var panel = panelObject.AddComponent<StepListControlPanel>();
            foreach (var button in new[] { "CollapseALL", "ExpandALL", "NewStep", "Hide", "Delete" })
            {
                Child(panelObject, button, typeof(BoxCollider)).AddComponent<UIButton>();
            }
            panelObject.transform.Find("Delete").GetComponent<UIButton>().onClick.Add(new EventDelegate(panel, "OnClickDelete"));
            // The button that shows the model only up to the step chosen in the list (its click toggles the preference).
            var showByStep = Child(panelObject, "ShowByStep", typeof(BoxCollider));
            SceneBuilder.Set(showByStep.AddComponent<StepList_ShowByStep>(), "buttonViewMode", showByStep.AddComponent<SBButtonColor>());
            panel.warningPopUpRoot = PopupRoot(panelObject, "Warning", "unavailable color", "not available from selected palette");

            var search = Child(uiRoot, "StepList_SearchBox");
            Child(search, "text", typeof(UILabel), typeof(UIInput));
            Child(search, "Delete", typeof(UISprite), typeof(UIEventListener));
            search.AddComponent<StepList_SearchBox>();

            var dropDown = Child(uiRoot, "SubModelDropDown", typeof(UIPanel), typeof(UIWidget), typeof(BoxCollider));
            Add<UILabel>(dropDown, "name");
            dropDown.AddComponent<SBPopupListRoot>().popUpListPrefabName = "UI Elements/PopUpList/SubModelPopUpList";
            dropDown.AddComponent<StepList_SubModelSelectionDropDown>();
        }

        /// <summary>A button that opens a menu of the given items.</summary>
        private static SBPopupListRoot PopupRoot(GameObject parent, string name, params string[] items)
        {
            var root = Child(parent, name, typeof(UIWidget), typeof(BoxCollider)).AddComponent<SBPopupListRoot>();
            root.menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style2";
            root.subItems.AddRange(items);
            return root;
        }

        /// <summary>
        /// A menu: its border, background and shadow, and the flow that holds the items; tagged so
        /// that clicks reach it while it is open.
        /// </summary>
        private static void PopUpList(GameObject root)
        {
            root.tag = "PopUpList";
            foreach (var sprite in new[] { "border", "background", "shadow" })
            {
                Add<UISprite>(root, sprite);
            }
            Add<UIFlow>(root, "FlowLayout");
            root.AddComponent<SBPopUpList>();
        }

        /// <summary>A menu item: its collider, main text and sub text.</summary>
        private static void MenuItemStyle2(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            Add<UILabel>(root, "Text");
            Add<UILabel>(root, "SubText");
            root.AddComponent<SBMenuItem_Style2>();
        }

        /// <summary>A menu item that may open items of its own: its collider, text and indicator.</summary>
        private static void MenuItemStyle4(GameObject root)
        {
            root.tag = "PopUpList";
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            Add<UILabel>(root, "Text");
            Add<UISprite>(root, "Indicator");
            root.AddComponent<SBMenuItem_Style4>();
        }

        /// <summary>What every row has: its widget with the collider it sizes (on NGUI's layer, so the mouse finds it), the two state colours, its menu and its drag.</summary>
        private static void Row(GameObject root)
        {
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UIWidget>().autoResizeBoxCollider = true;
            root.AddComponent<BoxCollider>();
            root.AddComponent<SBButtonColor>();
            root.AddComponent<SBButtonColor>();
            root.AddComponent<SBPopupListRoot>();
            root.AddComponent<UIDragDropItem_StepList_Item>();
        }

        /// <summary>A button on a row: its sprite, collider and listener.</summary>
        private static SBButton RowButton(GameObject row, string name)
        {
            return Child(row, name, typeof(UISprite), typeof(BoxCollider), typeof(UIEventListener)).AddComponent<SBButton>();
        }

        private static void StepItem(GameObject root)
        {
            Row(root);
            var title = Child(root, "Title", typeof(UILabel), typeof(BoxCollider), typeof(UIEventListener));
            // The title spans the row in front of it, on NGUI's layer, so a click on the row selects the step.
            title.layer = root.layer;
            title.transform.localPosition = new Vector3(0f, 0f, -1f);
            var titleLabel = title.GetComponent<UILabel>();
            (titleLabel.width, titleLabel.height, titleLabel.autoResizeBoxCollider) = (220, 22, true);
            var indicator = Child(root, "Indicator", typeof(UISprite), typeof(UIEventListener));
            var item = root.AddComponent<StepList_StepItem>();
            item.title_tr = title.transform;
            item.title_Widget = title.GetComponent<UILabel>();
            item.uiSpriteIndicator = indicator.GetComponent<UISprite>();
            item.m_EditBtn = RowButton(root, "Edit");
            item.m_CameraBtn = RowButton(root, "Camera");
            item.m_TrashBtn = RowButton(root, "Trash");
            item.m_EditWidget = item.m_EditBtn.GetComponent<UIWidget>();
            item.m_CameraWidget = item.m_CameraBtn.GetComponent<UIWidget>();
            item.m_TrashWidget = item.m_TrashBtn.GetComponent<UIWidget>();
            // The row's right-click menu (StepList_StepItem.OnSelectMenuItem): Set Rotation opens the camera angle window.
            var menu = root.GetComponent<SBPopupListRoot>();
            menu.openOn = SBPopupListRoot.OpenOn.RightClick;
            menu.menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style2";
            menu.subItems.AddRange(new[] { "Delete", "Set Rotation", "Clear Rotation" });
        }

        private static void BrickItem(GameObject root)
        {
            Row(root);
            Add<UILabel>(root, "Label");
            Child(root, "WarningIcon", typeof(UISprite), typeof(BrickItem_WarningIcon));
            var icon = Child(root, "Icon", typeof(UISprite));
            Add<UISprite>(icon, "Icon");
            Add<UISprite>(icon, "Material");
            var item = root.AddComponent<StepList_PartItem>();
            item.m_HideButton = RowButton(root, "Hide");
            item.m_TrashButton = RowButton(root, "Trash");
        }

        private static void SubModelItem(GameObject root)
        {
            Row(root);
            var title = Child(root, "Title", typeof(UILabel), typeof(BoxCollider), typeof(UIEventListener), typeof(StepList_SubModelItem_Title));
            var item = root.AddComponent<StepList_SubModelItem>();
            item.title_tr = title.transform;
            item.m_title_Label = title.GetComponent<UILabel>();
            item.title_Collider = title.GetComponent<Collider>();
            item.uiSpriteExpand = Child(root, "Expand", typeof(UISprite), typeof(UIEventListener)).GetComponent<UISprite>();
            item.uiSpriteExpand_Background = Add<UISprite>(root, "ExpandBackground");
            item.m_HideButton = RowButton(root, "Hide");
            item.m_LockButton = RowButton(root, "Lock");
            item.m_TrashButton = RowButton(root, "Trash");
            // Its right-click menu: the items the row's script handles (Rename asks for the new name).
            var menu = root.GetComponent<SBPopupListRoot>();
            menu.openOn = SBPopupListRoot.OpenOn.RightClick;
            menu.menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style2";
            menu.subItems.AddRange(new[] { "View", "Copy", "Rename", "Delete", "Hide", "Show" });
        }

        private static void AddStepItem(GameObject root)
        {
            root.AddComponent<UIWidget>();
            Child(root, "Container", typeof(BoxCollider), typeof(UIEventListener));
            root.AddComponent<StepList_AddStep>();
        }

        private static void EmptyStepItem(GameObject root)
        {
            root.AddComponent<UIWidget>();
            Add<UILabel>(Child(root, "Container"), "Label");
            root.AddComponent<StepList_ItemForEmptyStep>();
        }

        private static string s_LastStepList;

        /// <summary>
        /// The player's log of the step list: the model it shows and its rows (steps, their parts and
        /// submodels, selected steps marked *), each time they change.
        /// </summary>
        private static void LogStepList()
        {
            var stepList = StepList.current;
            var flow = stepList ? stepList.transform.Find("Container/ScrollViewArea/Scroll View/Flow") : null;
            if (!flow)
            {
                return;
            }
            var rows = new List<string>();
            foreach (var row in flow.Cast<Transform>().OrderByDescending(row => row.localPosition.y))
            {
                if (row.GetComponent<StepList_StepItem>() is { StepItemMeta: not null } step)
                {
                    rows.Add((step.IsSelected ? "*" : "") + step.Title);
                }
                else if (row.GetComponent<StepList_SubModelItem>() is { SubModelItemMeta: not null } subModel)
                {
                    rows.Add("  [" + subModel.SubModelItemMeta.Title + "]" + (subModel.SubModelItemMeta.Part?.IsHided == true ? " (hidden)" : ""));
                }
                else if (row.GetComponent<StepList_PartItem>() is { PartItemMeta: not null } part)
                {
                    rows.Add("  " + part.PartItemMeta.Title + (part.PartItemMeta.Part?.IsHided == true ? " (hidden)" : ""));
                }
            }
            var file = Script.Services.LoadedFileService.Instance?.LoadedFile;
            var byStep = Preferences.Instance.BelleMexConfig.IsShowByStep ? " (shown up to the chosen step)" : "";
            var text = $"[start] step list of {file?.ActiveModel?.ModelName}{byStep}: {string.Join(" | ", rows)}";
            if (text != s_LastStepList)
            {
                s_LastStepList = text;
                Debug.Log(text);
            }
        }
    }
}
