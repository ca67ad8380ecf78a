// Instruction mode's page design (scene 2) as the scene and its prefab files would hold it: the page
// view, the page card list, the left panel, navigator, properties, floating menu and toolbar, and the
// page, slot, step and card prefabs they make. Each object holds the parts its script's fields name
// and the paths it finds; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Studio.Start
{
    public static class InstructionModePageDesign
    {
        /// <summary>The page design panel's parts; the toolbar goes to the main menu's field.</summary>
        public static void Build(GameObject pageDesign, Ins_MainMenu mainMenu)
        {
            Panel<Ins_PageDesign_PageView>(pageDesign, "PageView", 1200, 900);
            var list = Panel<Ins_PageDesign_PageCardList>(pageDesign, "PageCardList", 300, 900);
            list.uiPanel = list.scrollView.gameObject.AddComponent<UIPanel>();
            Button(list.info.gameObject, "Trash");
            Panel<Ins_PageDesign_LeftPanel_Menu>(pageDesign, "LeftPanelMenu", 300, 40);
            Panel<Ins_PageDesign_Navigator>(pageDesign, "Navigator", 300, 900);
            InstructionModeProperties.Build(pageDesign);
            var floatingMenu = Panel<Ins_PageDesign_PageView_FloatingMenu>(pageDesign, "FloatingMenu", 300, 40);
            SceneBuilder.Set(floatingMenu.m_PopUpRoot_Insert, "_popupListPrefab", Resources.CreatePrefab("Ins_InsertMenu",
                list => BuildModeMenubar.PopupList(list, null, "Image...", "Text", "Arrow", "Flip", "Size Guide", "Color Guide", "Bill of Materials")));
            SceneBuilder.Set(mainMenu, "_pageDesignToolBar", Panel<Ins_PageDesign_ToolBar>(pageDesign, "ToolBar", 600, 40));
            if (!s_Logging)
            {
                // The list's events outlive the scene: the player logs the pages each time they or the current page change.
                s_Logging = true;
                Ins_PageDesign_PageCardList.onChangedPageCardList += LogPages;
                Ins_PageDesign_PageCardList.onChangedCurrentPageCard += LogPages;
                Ins_PageDesign_PageView.OnSelectingComponentChanged += LogPages;
            }
        }

        private static bool s_Logging;
        private static string s_Logged;

        /// <summary>The pages with the steps of their slots (a locked page marked), and the current one.</summary>
        private static void LogPages()
        {
            var list = Ins_PageDesign_PageCardList.Current;
            if (list == null)
            {
                return;
            }
            var pages = list.PageItemMetaList.Select(page => "[" + string.Join(" ", page.PageItemData.SlotDataList
                .Select(slot => slot.StepItemData?.SerializedStep?.LDrawStep is LDrawStep step ? $"step {step.ParentModel.Steps.IndexOf(step) + 1}" : "empty"))
                + (page.PageItemData.IsLocked ? " locked" : "") + "]");
            var current = list.CurrentPageCardMeta == null ? 0 : list.GetPageIndex(list.CurrentPageCardMeta.PageItemMeta) + 1;
            var setup = Ins_InsData.Current?.PageSetupData;
            var paper = setup == null ? "" : $" ({setup.PaperType} {(setup.IsPortrait ? "portrait" : "landscape")} {setup.GetPaperSize()} px, margins {setup.GetMargins()} px, unit {setup.LengthUnit})";
            var text = $"[start] pages {list.GetTotalNumPages()}{paper}, current {current}, selected {list.SelectedPageCardMetaList.Count}: {string.Join(" ", pages)}";
            if (text != s_Logged)
            {
                s_Logged = text;
                Debug.Log(text);
            }
        }

        /// <summary>Prefabs the page design's fields name, by the field's setting name.</summary>
        public static readonly Dictionary<string, Action<GameObject>> PrefabsByField = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase)
        {
            { "PageItemPrefab", PageItem },
            { "PageItemForRenderPrefab", PageItem },
            { "PageCardItemPrefab", PageCardItem },
            { "SlotItemPrefab", root => Item<Ins_PageDesign_SlotItem>(root).GetComponent<UIWidget>().pivot = UIWidget.Pivot.BottomLeft },
            { "StepItemPrefab", StepItem },
            { "StepItemPartItemPrefab", root => Item<Ins_PageDesign_StepItem_PartItem>(root) },
            { "ResizeBarPrefab", ResizeBar },
            { "TextItemPrefab", TextItem },
            { "ImageItemPrefab", root => Content<Ins_PageDesign_ImageItem>(root) },
            { "ArrowItemPrefab", root => Content<Ins_PageDesign_ArrowItem>(root) },
            { "SegmentPrefab", root => Item<Ins_PageDesign_ArrowItem_Segment>(root) },
            { "SizeGuideItemPrefab", root => Content<Ins_PageDesign_SizeGuideItem>(root)._itemPrefab = GuideEntry(root, "Texture", "LengthIndicator", "LengthIndicator/Label") },
            { "ColorGuideItemPrefab", root => Content<Ins_PageDesign_ColorGuideItem>(root).m_ItemPrefab = GuideEntry(root, "Icon", "Texture", "Texture/Material", "Label") },
            { "BomItemPrefab", root => Content<Ins_PageDesign_BOMItem>(root) },
            { "BomItemPartItemPrefab", root => Item<Ins_PageDesign_BOMItem_PartItem>(root) },
            { "CalloutItemPrefab", root => Item<Ins_PageDesign_StepItem_Callout>(root) },
            { "CalloutStepItemPrefab", CalloutStepItem },
            { "CalloutArrowItemPrefab", CalloutArrowItem },
        };

        /// <summary>The prefab of that setting name.</summary>
        public static GameObject Prefab(string name) => Resources.CreatePrefab(name, PrefabsByField[name]);

        /// <summary>A panel of the page design: its widget of that size and its script with its parts.</summary>
        public static T Panel<T>(GameObject parent, string name, int width, int height) where T : MonoBehaviour
        {
            var gameObject = Prefabs.Child(parent, name);
            var widget = gameObject.AddComponent<UIWidget>();
            widget.width = width;
            widget.height = height;
            var script = gameObject.AddComponent<T>();
            Fill(script);
            return script;
        }

        /// <summary>An item prefab: its widget, collider, event listener and depth control, and its script with its parts.</summary>
        private static T Item<T>(GameObject root) where T : MonoBehaviour
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            root.AddComponent<UIEventListener>();
            if (typeof(Script.InstructionMaker.IDepthSetter).IsAssignableFrom(typeof(T)))
            {
                // Items whose depth the page keeps (arranged by the depth root that owns them).
                root.AddComponent<DepthController>();
            }
            var script = root.GetComponent<T>() ?? root.AddComponent<T>();
            Fill(script);
            // An item's main widget is its own.
            var main = typeof(T).GetField("m_MainWidget") ?? typeof(T).GetField("_mainWidget");
            if (main?.GetValue(script) is UIWidget child)
            {
                UnityEngine.Object.DestroyImmediate(child.gameObject);
                main.SetValue(script, root.GetComponent<UIWidget>());
            }
            return script;
        }

        /// <summary>An item a page's slot holds: an item that the mouse drags, placed from its bottom-left corner.</summary>
        private static T Content<T>(GameObject root) where T : MonoBehaviour
        {
            root.AddComponent<UIDragObject>();
            var script = Item<T>(root);
            root.GetComponent<UIWidget>().pivot = UIWidget.Pivot.BottomLeft;
            return script;
        }

        /// <summary>The entry a guide item copies for each part: the part's picture (with its colour's sprite), its mark and colour name, or its length in studs in a circle.</summary>
        private static GameObject GuideEntry(GameObject root, params string[] parts)
        {
            var entry = Prefabs.Child(root, "Item");
            entry.AddComponent<UIWidget>();
            foreach (var part in parts)
            {
                switch (part)
                {
                    case "Texture":
                        DialogPrefabs.Add<UITexture>(entry, part);
                        break;
                    case "LengthIndicator":
                        DialogPrefabs.Add<UIWidget>(entry, part).gameObject.AddComponent<SBCircle>();
                        break;
                    case "Label":
                    case "LengthIndicator/Label":
                        DialogPrefabs.Add<UILabel>(entry, part).ambigiousFont = new Font("Font");
                        break;
                    default:
                        DialogPrefabs.Add<UISprite>(entry, part);
                        break;
                }
            }
            return entry;
        }

        /// <summary>A step in a callout: its picture takes clicks and has a collider.</summary>
        private static void CalloutStepItem(GameObject root)
        {
            var picture = Item<Ins_PageDesign_CalloutStepItem>(root).m_texture.gameObject;
            picture.AddComponent<BoxCollider>();
            picture.AddComponent<UIEventListener>();
        }

        /// <summary>A callout's arrow: its end controllers, lines' colliders and head take clicks and drags; the head's two arrow sprites (empty and filled).</summary>
        private static void CalloutArrowItem(GameObject root)
        {
            var arrow = Item<Ins_PageDesign_CalloutArrowItem>(root);
            foreach (var part in new[] { arrow.m_StartController.gameObject, arrow.m_EndController.gameObject, arrow.m_EndHead.gameObject,
                Prefabs.Child(arrow.m_StartLine.gameObject, "Collider"), Prefabs.Child(arrow.m_EndLine.gameObject, "Collider") })
            {
                part.AddComponent<UIEventListener>();
            }
            foreach (var head in new[] { "Arrow1", "Arrow2" })
            {
                // The head's sprite name, which the script turns to its half-size form for thin arrows.
                DialogPrefabs.Add<UISprite>(arrow.m_EndHead.gameObject, head).spriteName = head;
            }
        }

        /// <summary>A text on a page: its rect that the mouse drags, its border's texture, and its field with the label it edits.</summary>
        private static void TextItem(GameObject root)
        {
            var text = Content<Ins_PageDesign_TextItem>(root);
            text.m_Rect.gameObject.AddComponent<UIEventListener>();
            text.m_RoundedRect_Border.gameObject.AddComponent<UITexture>();
            var label = Prefabs.Child(text.m_Input.gameObject, "Label").AddComponent<UILabel>();
            label.ambigiousFont = new Font("Arial");
            text.m_Input.label = label;
        }

        /// <summary>The page: the panning overlay on its root, its slot container and content, its widgets and prefabs.</summary>
        private static void PageItem(GameObject root)
        {
            var overlay = root.AddComponent<OverlayPanelForPanning>();
            // The slots' container is the root of the depths of the items below it (their controllers find it among their parents).
            var page = root.AddComponent<Ins_PageDesign_PageItem>();
            var slots = Prefabs.Child(root, "SlotContainer");
            // The slots, the steps in them and the steps' pictures are placed from their bottom-left corners (SetRect(0, 0, ...) fills the parent).
            var slotsWidget = slots.AddComponent<UIWidget>();
            slotsWidget.pivot = UIWidget.Pivot.BottomLeft;
            SceneBuilder.Set(page, "_slotContainer", slotsWidget);
            SceneBuilder.Set(page, "_depthRoot", slots.AddComponent<DepthControlRoot>());
            page = Item<Ins_PageDesign_PageItem>(root);
            SceneBuilder.Set(page, "_uiWidget", root.GetComponent<UIWidget>());
            SceneBuilder.Set(page, "_collider", root.GetComponent<BoxCollider>());
            Fill(overlay);
        }

        /// <summary>The bar between a page's slots: dragged to resize them, with its horizontal and vertical sprites.</summary>
        private static void ResizeBar(GameObject root)
        {
            var bar = Item<Resizebar>(root);
            root.AddComponent<UIDragObject>();
            root.AddComponent<SBButtonColor>();
            bar.m_GameObject_HorizontalSprite.AddComponent<UISprite>();
            bar.m_GameObject_VerticalSprite.AddComponent<UISprite>();
        }

        /// <summary>A page's card in the list: its parts and the more menus' backgrounds and delete labels.</summary>
        private static void PageCardItem(GameObject root)
        {
            var card = Item<Ins_PageDesign_PageCardItem>(root);
            foreach (var menu in new[] { card.m_moreMenuWidget, (UIWidget)Field(card, "_moreMenuForMultiplePagesWidget") })
            {
                Prefabs.Child(menu.gameObject, "Background").AddComponent<UISprite>();
            }
            foreach (var button in new[] { card.m_deleteButton, (SBButton)Field(card, "_deleteMultiplePagesButton") })
            {
                Prefabs.Child(button.gameObject, "Label").AddComponent<UILabel>();
            }
        }

        /// <summary>A step on a page: its parts, the snap-in guide with its corners and the submodel preview's texture.</summary>
        private static void StepItem(GameObject root)
        {
            // The step number is one label with its listener, depth control and depth setter.
            var number = Prefabs.Child(root, "StepNo");
            var label = number.AddComponent<UILabel>();
            label.ambigiousFont = new Font("Font");
            var step = root.AddComponent<Ins_PageDesign_StepItem>();
            step.m_StepNoWidget = step.m_StepNoLabel = label;
            step.m_StepNoEventListener = number.AddComponent<UIEventListener>();
            step.m_StepNoDepthContoller = number.AddComponent<DepthController>();
            // Its depth, once arranged, is kept in the step's data.
            SceneBuilder.Set(number.AddComponent<Ins_PageDesign_StepItem_StepNumber>(), "_parentStepItem", step);
            step = Item<Ins_PageDesign_StepItem>(root);
            root.GetComponent<UIWidget>().pivot = UIWidget.Pivot.BottomLeft;
            step.m_PartList.m_Widget = step.m_PartList.GetComponent<UIWidget>();
            step.m_SubmodelPreviewWidget = step.m_SubmodelPreview.GetComponent<UIWidget>();
            // The parts list and the submodel preview wake once the step shows them, its data set.
            step.m_PartList.gameObject.SetActive(false);
            step.m_SubmodelPreview.gameObject.SetActive(false);
            var guide = (GameObject)Field(step, "m_GameObject_OverlayPanelForSnapInGuide");
            Prefabs.Child(guide, "SnapInGuide").AddComponent<UISprite>();
            var corners = Prefabs.Child(guide, "Corners");
            foreach (var corner in new[] { "LeftTop", "LeftBottom", "RightTop", "RightBottom" })
            {
                Prefabs.Child(corners, corner).AddComponent<UIWidget>();
            }
            Prefabs.Child(step.m_SubmodelPreview.gameObject, "Texture").AddComponent<UITexture>();
            // The step's picture is its own widget, whose listener takes clicks on its parts (buffer exchange): its collider spans the picture, on NGUI's layer.
            var preview = step.m_StepPreview;
            UnityEngine.Object.DestroyImmediate(preview.m_Widget.gameObject);
            UnityEngine.Object.DestroyImmediate(preview.m_EventListener.gameObject);
            preview.m_Widget = preview.GetComponent<UIWidget>();
            preview.m_Widget.pivot = UIWidget.Pivot.BottomLeft;
            preview.m_Widget.autoResizeBoxCollider = true;
            preview.m_EventListener = preview.GetComponent<UIEventListener>();
            preview.gameObject.layer = LayerMask.NameToLayer("UI");
            preview.gameObject.AddComponent<BoxCollider>();
        }

        /// <summary>
        /// Gives a script the parts its fields name that are still empty: a prefab field its prefab, an
        /// object field a child named after it, a component field a child with that component (a page
        /// design script in turn gets its own parts). Public fields of the page design's scripts without
        /// a field prefix are set by the code, not the scene.
        /// </summary>
        internal static void Fill(MonoBehaviour script)
        {
            for (var type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var fieldType = field.FieldType;
                    var serialized = field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
                    if (!serialized || !(fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType)) ||
                        field.GetValue(script) is UnityEngine.Object existing && existing)
                    {
                        continue;
                    }
                    var name = SceneBuilder.SettingName(field.Name.StartsWith("m_") ? field.Name.Substring(2) : field.Name);
                    var program = fieldType.Assembly == typeof(Ins_MainMenu).Assembly;
                    if (program && fieldType.Name.StartsWith("Ins_") && field.IsPublic && !field.Name.StartsWith("m_") && !field.Name.StartsWith("_"))
                    {
                        continue;
                    }
                    if (PrefabsByField.TryGetValue(name, out var build))
                    {
                        var prefab = Prefab(name);
                        field.SetValue(script, fieldType == typeof(GameObject) ? prefab : prefab.GetComponent(fieldType));
                        continue;
                    }
                    if (name.EndsWith("Prefab"))
                    {
                        continue;
                    }
                    var child = Prefabs.Child(script.gameObject, name);
                    if (fieldType == typeof(GameObject))
                    {
                        field.SetValue(script, child);
                        continue;
                    }
                    if (fieldType == typeof(Transform))
                    {
                        field.SetValue(script, child.transform);
                        continue;
                    }
                    if (fieldType == typeof(SBButton) || fieldType == typeof(SBPopupListRoot))
                    {
                        child.AddComponent<BoxCollider>();
                        child.AddComponent<UIWidget>();
                    }
                    var part = program && (fieldType.Name.StartsWith("Ins_") || fieldType == typeof(OverlayPanelForPanning));
                    if (part)
                    {
                        // A part of a page item: its widget, its event listener and (for a part whose depth the step keeps) its depth control beside its script.
                        child.AddComponent<UIWidget>();
                        child.AddComponent<UIEventListener>();
                        if (typeof(Script.InstructionMaker.IDepthSetter).IsAssignableFrom(fieldType))
                        {
                            child.AddComponent<DepthController>();
                        }
                    }
                    var component = child.AddComponent(fieldType == typeof(Collider) ? typeof(BoxCollider) : fieldType);
                    field.SetValue(script, component);
                    if (component is UILabel label)
                    {
                        label.ambigiousFont = new Font("Font");
                        child.AddComponent<UIEventListener>();
                    }
                    if (part)
                    {
                        Fill((MonoBehaviour)component);
                    }
                }
            }
        }

        /// <summary>
        /// The page setup dialog: its panel with the title's close button, Apply and Cancel, the custom
        /// size (width, height, switch) and margin fields, the unit and colour table tabs, the paper size
        /// list with its name and the colour table's edit button.
        /// </summary>
        public static void PageSetupDialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIPanel>();
            root.AddComponent<UIWidget>();
            foreach (var button in new[] { "Panel/Apply", "Panel/Cancel", "Panel/Title/Close", "Panel/Container/CustomSize/Switch" })
            {
                DialogPrefabs.Add<BoxCollider>(root, button);
                DialogPrefabs.Add<SBButton>(root, button);
            }
            foreach (var input in new[] { "CustomSize/Width", "CustomSize/Height", "Margins/Top", "Margins/Bottom", "Margins/Left", "Margins/Right" })
            {
                DialogPrefabs.Add<BoxCollider>(root, $"Panel/Container/{input}/Input");
                DialogPrefabs.Add<UIInput>(root, $"Panel/Container/{input}/Input").label = DialogPrefabs.Add<UILabel>(root, $"Panel/Container/{input}/Input/Label");
            }
            var dialog = root.AddComponent<Ins_PageSetupDialog>();
            dialog.UnitsTabControl = Tabs(DialogPrefabs.Add<Transform>(root, "Panel/Container/Units").gameObject, Enum.GetNames(typeof(Ins_StyleHelper.LengthUnitT)));
            dialog.ColorTableTabControl = Tabs(DialogPrefabs.Add<Transform>(root, "Panel/Container/ColorTable").gameObject, "RGB", "CMYK");
            dialog.m_Button_EditColorTable = Button(DialogPrefabs.Add<Transform>(root, "Panel/Container/ColorTable").gameObject, "Edit");
            DialogPrefabs.Add<UIWidget>(root, "Panel/Container/PaperSize");
            dialog.PaperSizePopupListRoot = DialogPrefabs.Add<SBPopupListRoot>(root, "Panel/Container/PaperSize");
            // The paper sizes open in a list with its own panel, each size an item that marks the chosen one.
            dialog.PaperSizePopupListRoot.valueLabel = DialogPrefabs.Add<UILabel>(root, "Panel/Container/PaperSize/name");
            dialog.PaperSizePopupListRoot.CreateNewPanel = true;
            dialog.PaperSizePopupListRoot.menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style8";
        }

        /// <summary>A drop-down list with its own panel: its frame, and the scroll view with the flow of items.</summary>
        public static void PopUpListWithPanel(GameObject root)
        {
            root.tag = "PopUpList";
            root.AddComponent<UIPanel>();
            foreach (var frame in new[] { "border", "background", "shadow" })
            {
                DialogPrefabs.Add<UISprite>(root, frame);
            }
            DialogPrefabs.Add<UIPanel>(root, "Scroll View");
            DialogPrefabs.Add<UIScrollView>(root, "Scroll View");
            DialogPrefabs.Add<UIFlow>(root, "Scroll View/FlowLayout");
            root.AddComponent<SBPopUpList>();
        }

        /// <summary>An item of a list that marks the chosen one: its name and its mark.</summary>
        public static void MenuItemStyle8(GameObject root)
        {
            root.AddComponent<UIWidget>().height = 24;
            root.AddComponent<BoxCollider>();
            DialogPrefabs.Add<UILabel>(root, "name");
            DialogPrefabs.Add<UISprite>(root, "icon");
            root.AddComponent<SBMenuItem_Style8>();
        }

        /// <summary>
        /// The export dialog: its parts (page range, format and size tabs, transparent-background box,
        /// save path and folder button, the bill-of-materials button, hidden until the developer mode
        /// file is there) and the panel's Export, Cancel and close buttons.
        /// </summary>
        public static void ExportDialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            foreach (var button in new[] { "Panel/Export", "Panel/Cancel", "Panel/Title/Close" })
            {
                DialogPrefabs.Add<BoxCollider>(root, button);
                DialogPrefabs.Add<SBButton>(root, button);
            }
            var dialog = root.AddComponent<Ins_ExportDialog>();
            dialog.m_TabControl_Format = Tabs(Prefabs.Child(root, "Format"), "PDF", "PNG");
            dialog.m_TabControl_Size = Tabs(Prefabs.Child(root, "Size"), "1x", "2x", "4x");
            Fill(dialog);
            dialog.m_Input_Pages_Range.label = dialog.m_Input_Pages_Range.gameObject.AddComponent<UILabel>();
            dialog.m_Input_Save_Path.label = dialog.m_Input_Save_Path.gameObject.AddComponent<UILabel>();
            dialog.m_Button_ExportBOM.gameObject.SetActive(false);
        }

        /// <summary>
        /// The page layout dialog: its close button, Apply, Apply to following pages, Cancel, the
        /// keep-empty box and the grid of templates (each clicked to choose it) with the custom layouts' grid.
        /// </summary>
        public static void PageLayoutDialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            const string contents = "Container/Contents_Default";
            foreach (var button in new[] { "Title/Close", $"{contents}/Apply", $"{contents}/ApplyToFollowings", $"{contents}/Cancel", $"{contents}/CheckBox" })
            {
                DialogPrefabs.Add<BoxCollider>(root, button);
                DialogPrefabs.Add<SBButton>(root, button);
            }
            DialogPrefabs.Add<UIScrollView>(root, $"{contents}/Scroll View");
            DialogPrefabs.Add<UIGrid>(root, $"{contents}/Scroll View/Grid");
            DialogPrefabs.Add<UIGrid>(root, $"{contents}/Scroll View/Grid/GridCustom");
            foreach (var template in new[] { "1x1", "1x2", "1x3", "2x1", "3x1", "2x2", "2x2_Col", "2x3", "3x2" })
            {
                var option = $"{contents}/Scroll View/Grid/{template}";
                DialogPrefabs.Add<BoxCollider>(root, option);
                DialogPrefabs.Add<UIWidget>(root, option);
                DialogPrefabs.Add<UIEventListener>(root, option);
                DialogPrefabs.Add<SBButton>(root, option);
            }
            Fill(root.AddComponent<Ins_PageDesign_PageLayoutDialog>());
        }

        /// <summary>The colour guide's part selection: the table of the model's parts with their boxes, the note when there are none, and Create, Cancel and close.</summary>
        public static void ColorGuideSelectionDialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            var dialog = root.AddComponent<Ins_PageDesign_ColorGuideSelectionDialog>();
            dialog.m_Table = BuildModeDialogs.Table(root, "Table");
            Fill(dialog);
        }

        /// <summary>The size guide's part selection: as the colour guide's, with the size guide's script.</summary>
        public static void SizeGuideSelectionDialog(GameObject root)
        {
            root.tag = "PopUpDialog";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            var dialog = root.AddComponent<Ins_PageDesign_SizeGuideSelectionDialog>();
            SceneBuilder.Set(dialog, "_table", BuildModeDialogs.Table(root, "Table"));
            Fill(dialog);
        }

        /// <summary>A table's check box cell: clicked to check its row.</summary>
        public static void CheckBoxCell(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            Button(root, "CheckBox");
            root.AddComponent<SBTable_Cell_CheckBox>();
        }

        /// <summary>The note that the export is done: its panel, the Yes and No buttons and the close button.</summary>
        public static void ExportingSuccessWindow(GameObject root)
        {
            root.tag = "PopUpMessage";
            root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            DialogPrefabs.Add<UIPanel>(root, "Panel");
            foreach (var button in new[] { "Yes", "No" })
            {
                DialogPrefabs.Add<BoxCollider>(root, $"Panel/{button}");
                DialogPrefabs.Add<UIButton>(root, $"Panel/{button}");
            }
            DialogPrefabs.Add<BoxCollider>(root, "Panel/Title/Close");
            DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close");
            root.AddComponent<Ins_ExportingSuccessWindow>();
        }

        /// <summary>Tabs: a button each, in order.</summary>
        private static SBTabControl Tabs(GameObject gameObject, params string[] tabs)
        {
            var control = gameObject.AddComponent<SBTabControl>();
            foreach (var tab in tabs)
            {
                control.m_tabButtonList.Add(Button(gameObject, tab));
            }
            return control;
        }

        /// <summary>The older yes/no window: its panel, title with close button, message, and the Yes and No buttons with their labels.</summary>
        public static void YesNoWindow(GameObject root)
        {
            root.tag = "PopUpMessage";
            var widget = root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            var window = root.AddComponent<global::YesNoWindow>();
            SceneBuilder.Set(window, "widgetMain", widget);
            SceneBuilder.Set(window, "panelMain", DialogPrefabs.Add<UIPanel>(root, "Panel"));
            SceneBuilder.Set(window, "labelTitle", DialogPrefabs.Add<UILabel>(root, "Panel/Title/Label"));
            SceneBuilder.Set(window, "eventListenerClose", DialogPrefabs.Add<UIEventListener>(root, "Panel/Title/Close"));
            SceneBuilder.Set(window, "labelMsg", DialogPrefabs.Add<UILabel>(root, "Panel/Msg"));
            foreach (var answer in new[] { "Yes", "No" })
            {
                DialogPrefabs.Add<BoxCollider>(root, $"Panel/{answer}");
                SceneBuilder.Set(window, $"widget{answer}", DialogPrefabs.Add<UISprite>(root, $"Panel/{answer}"));
                SceneBuilder.Set(window, $"button{answer}", DialogPrefabs.Add<UIButton>(root, $"Panel/{answer}"));
                SceneBuilder.Set(window, $"label{answer}", DialogPrefabs.Add<UILabel>(root, $"Panel/{answer}/Label"));
            }
        }

        private static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

        private static SBButton Button(GameObject parent, string name)
        {
            var button = Prefabs.Child(parent, name);
            button.AddComponent<BoxCollider>();
            return button.AddComponent<SBButton>();
        }
    }
}
