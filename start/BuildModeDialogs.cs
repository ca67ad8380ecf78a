// The start's stand-in for the engine's prefab assets of the build-mode windows the menu bar opens
// through the pop-up dialog installer's prefab fields (preferences, model info, wanted list, upload):
// each holds just the children and components its scripts look up (by Find path, GetComponent or
// serialized field).
using System.Linq;
using Studio.Application.Services.Backend;
using UnityEngine.UIElements;
using UnityEngine;
using static Studio.Start.DialogPrefabs;

namespace Studio.Start
{
    public static class BuildModeDialogs
    {
        /// <summary>A check box, radio or tab button of the program's own kind.</summary>
        private static SBButton Check(GameObject root, string path)
        {
            return Add<SBButton>(root, path);
        }

        /// <summary>
        /// The preferences window (a panel of its own): its title's close button, its Okay button, the tab bar and the
        /// general, appearance and input pages.
        /// </summary>
        public static void PreferencesWindow(GameObject root)
        {
            root.name = "PreferencesWindow";
            root.AddComponent<UIPanel>();
            root.AddComponent<UIWidget>();
            var window = root.AddComponent<PreferencesWindow>();
            Add<UIButton>(root, "Title/CloseButton");
            Add<UIButton>(root, "Contents/Okay");
            var tabBar = Add<PreferenceTabBar>(root, "Contents/PreferenceTabBar");
            foreach (var tab in new[] { "General", "Appearance", "Input" })
            {
                Check(tabBar.gameObject, tab);
            }
            tabBar.GeneralContent = GeneralPage(root, window);
            tabBar.AppearanceContent = AppearancePage(root, window);
            tabBar.InputContent = InputPage(root, window);
            root.AddComponent<PreferencesLog>();
        }

        /// <summary>The general page: currency, price guide, baseplate size and the editing check boxes.</summary>
        private static GameObject GeneralPage(GameObject root, PreferencesWindow window)
        {
            var page = Add<Preference_General>(root, "Contents/General");
            const string flow = "Contents/General/Scroll View/flowLayout/";
            var currency = DropDown(root, flow + "Currency/PanelforDropDownMenu/DropDownMenuForCurrency");
            SceneBuilder.Set(currency.GetComponent<SBPopupListRoot>(), "_popupListPrefab", Resources.CreatePrefab("Currency_Popup", CurrencyPopup));
            foreach (var radio in new[] { "PriceGuide/New", "PriceGuide/Used", "PriceGuide/Current", "PriceGuide/LastSixMonths", "Baseplate/AutoResize", "Baseplate/ChooseSize" })
            {
                Check(root, flow + radio + "/RadioButton");
            }
            foreach (var size in new[] { "XValue", "ZValue" })
            {
                Add<UIInput>(root, flow + "Baseplate/Size/" + size).gameObject.AddComponent<BoxCollider>();
            }
            foreach (var box in new[] { "Auto Ground Elevation", "Brick Inserting", "Auto Recovery", "Run Part Validator", "Group Similar Issues", "Price Guide Fallback" })
            {
                Check(root, flow + box + "/CheckBox");
            }
            SceneBuilder.Set(page, "expandAll_DropDown", DropDown(root, flow + "Expand All/DropDownMenu"));
            SceneBuilder.Set(page, "RunPartValidatorButton", root.transform.Find(flow + "Run Part Validator/CheckBox").GetComponent<SBButton>());
            SceneBuilder.Set(page, "GroupSimilarIssuesButton", root.transform.Find(flow + "Group Similar Issues/CheckBox").GetComponent<SBButton>());
            SceneBuilder.Set(page, "PriceGuideFallbackOptionCheckBoxButton", root.transform.Find(flow + "Price Guide Fallback/CheckBox").GetComponent<SBButton>());
            SceneBuilder.Set(page, "preferencesWindow", window);
            return page.gameObject;
        }

        /// <summary>A drop-down menu of the preference pages: the chosen item's name and the list it opens.</summary>
        private static Preference_Currency DropDown(GameObject root, string path)
        {
            Add<UILabel>(root, path + "/name");
            var node = root.transform.Find(path).gameObject;
            node.AddComponent<UIWidget>();
            node.AddComponent<BoxCollider>();
            node.AddComponent<SBPopupListRoot>();
            return node.AddComponent<Preference_Currency>();
        }

        /// <summary>The list of currencies: its script, the scroll view with the flow of items, and its frame.</summary>
        private static void CurrencyPopup(GameObject root)
        {
            root.tag = "PopUpList";
            root.AddComponent<SBPopUpList>();
            Add<UIPanel>(root, "Scroll View").gameObject.AddComponent<UIScrollView>();
            Add<UIFlow>(root, "Scroll View/FlowLayout");
            foreach (var frame in new[] { "background", "border", "shadow" })
            {
                Add<UISprite>(root, frame);
            }
            root.AddComponent<Currency_Popup>();
        }

        /// <summary>An item of a drop-down list: its label, icon and submenu indicator.</summary>
        public static void MenuItemStyle1(GameObject root)
        {
            root.tag = "PopUpList";
            root.AddComponent<UIWidget>().height = 24;
            root.AddComponent<BoxCollider>();
            Add<UILabel>(root, "name");
            Add<UISprite>(root, "icon");
            Add<UISprite>(root, "indicator");
            root.AddComponent<SBMenuItem_Style1>();
        }

        /// <summary>The appearance page: background colour, check boxes, radio pairs, the quality slider and the gizmo previews.</summary>
        private static GameObject AppearancePage(GameObject root, PreferencesWindow window)
        {
            var page = Add<Preference_Appearance>(root, "Contents/Appearance");
            const string contents = "Contents/Appearance/";
            SceneBuilder.Set(page, "_backgroundColorEventListener", Add<UIEventListener>(root, contents + "BackgroundColor"));
            SceneBuilder.Set(page, "_backgroundColorSprite", Add<UISprite>(root, contents + "BackgroundColor/Color"));
            foreach (var button in new[] { "BuildingPaletteHorizontalLayoutButton", "BuildingPaletteVerticalLayoutButton", "DuplexGroundCheckBox",
                         "GizmoSizeDefaultButton", "GizmoSizeLargeButton", "MaxFrameRate30RadioButton", "MaxFrameRate60RadioButton", "OutlineEdgeCheckBox", "ShowOriginIndicatorToggle" })
            {
                SceneBuilder.Set(page, "_" + char.ToLowerInvariant(button[0]) + button.Substring(1), Check(root, contents + button));
            }
            SceneBuilder.Set(page, "_gizmoSizeMoveToolPreview", Add<UITexture>(root, contents + "GizmoSizeMoveToolPreview"));
            SceneBuilder.Set(page, "_gizmoSizeRotationToolPreview", Add<UITexture>(root, contents + "GizmoSizeRotationToolPreview"));
            SceneBuilder.Set(page, "_renderingQualitySlider", Add<UIScrollBar>(root, contents + "RenderingQualitySlider"));
            foreach (var texture in new[] { "_defaultRotationGizmoTexture", "_defaultMoveGizmoTexture", "_largeRotationGizmoTexture", "_largeMoveGizmoTexture" })
            {
                SceneBuilder.Set(page, texture, new Texture2D(1, 1) { name = texture });
            }
            SceneBuilder.Set(page, "_preferencesWindow", window);
            return page.gameObject;
        }

        /// <summary>The keyboard shortcuts page: the scroll view with the flow of shortcuts, its messages and the reset button.</summary>
        private static GameObject InputPage(GameObject root, PreferencesWindow window)
        {
            var page = Add<Preferences_Input>(root, "Contents/Input");
            const string contents = "Contents/Input/";
            page.m_ScrollView = Add<UIPanel>(root, contents + "Scroll View").gameObject.AddComponent<UIScrollView>();
            page.m_flowlayoutTr = Add<UIFlow>(root, contents + "Scroll View/FlowLayout").transform;
            page.m_messageLabel = Add<UILabel>(root, contents + "Message");
            page.m_warningLabel = Add<UILabel>(root, contents + "Warning");
            page.m_clickableAreaSpriteOnWarningMsg = Add<UISprite>(root, contents + "Warning/ClickableArea");
            page.m_clickableAreaEventListenerOnWarningMsg = Add<UIEventListener>(root, contents + "Warning/ClickableArea");
            page.m_setToDefaultButton = Check(root, contents + "SetToDefault");
            SceneBuilder.Set(page, "preferencesWindow", window);
            return page.gameObject;
        }

        /// <summary>The header row above the shortcuts.</summary>
        public static void KeyboardShortcutHeaderItem(GameObject root)
        {
            root.AddComponent<UIWidget>().height = 32;
        }

        /// <summary>A family of shortcuts: its title (clicked to collapse) and the flow of its items.</summary>
        public static void KeyboardShortcutFamilyItem(GameObject root)
        {
            root.AddComponent<UIWidget>().height = 32;
            var family = root.AddComponent<KeyboardShortCutFamilyItem>();
            family.m_Title = Add<UILabel>(root, "Title");
            family.m_TitleEventListener = family.m_Title.gameObject.AddComponent<UIEventListener>();
            family.m_FlowLayout = Add<UIFlow>(root, "FlowLayout").transform;
            family.m_CollapsableWidget = root.AddComponent<CollapsableWidget>();
            family.m_CollapsableWidget.goTitle = family.m_Title.gameObject;
            family.m_CollapsableWidget.goContainer = family.m_FlowLayout.gameObject;
        }

        /// <summary>A shortcut: its name, its keys (clicked to edit) and the lock of a fixed one.</summary>
        public static void KeyboardShortcutItem(GameObject root)
        {
            root.AddComponent<UIWidget>().height = 24;
            var item = root.AddComponent<KeyboardShortcutItem>();
            item.m_ItemNameLabel = Add<UILabel>(root, "Name");
            item.m_KeysSprite = Add<UISprite>(root, "Keys");
            item.m_KeysLabel = Add<UILabel>(root, "Keys/Label");
            item.m_KeysEventListener = item.m_KeysSprite.gameObject.AddComponent<UIEventListener>();
            item.m_LockSprite = Add<UISprite>(root, "Lock");
        }

        /// <summary>
        /// The model information window: its title (drag handle, close button), background, resize
        /// corner and the tab bar with the submodel drop-down, the parts list and the physical information.
        /// </summary>
        public static void ModelInfoWindow(GameObject root)
        {
            root.name = "ModelInfoWindow";
            root.AddComponent<UIWidget>();
            Add<UIDragObject>(root, "Title");
            Add<UIButton>(root, "Title/CloseButton");
            Add<UISprite>(root, "background");
            Add<UIDragResize>(root, "ResizeCorner");
            var tabbar = Add<ModelInfo_Tabbar>(root, "Contents/Tabbar");
            var dropDown = Add<SBPopupListRoot>(root, "Contents/Tabbar/PanelForDropDown/DropDownMenuForInfoFor");
            dropDown.gameObject.AddComponent<DropDownList>().targetLabel = Add<UILabel>(dropDown.gameObject, "Label");
            tabbar.m_Button_Export = Check(root, "Contents/Tabbar/Export");
            var tabs = Add<SBTabControl>(root, "Contents/Tabbar/Tabs");
            tabs.m_tabButtonList.Add(Check(root, "Contents/Tabbar/Tabs/PartsList"));
            tabs.m_tabButtonList.Add(Check(root, "Contents/Tabbar/Tabs/PhysicalInfo"));
            tabbar.m_TabControl = tabs;

            var partsList = Add<ModelInfo_PartsList>(root, "Contents/PartsList");
            partsList.buttonAddToWantedList = Add<UIButton>(root, "Contents/PartsList/AddToWantedList");
            partsList.buttonClose = Add<UIButton>(root, "Contents/PartsList/Close");
            partsList.labelTotalBricks = Add<UILabel>(root, "Contents/PartsList/TotalBricks");
            partsList.labelTotalLots = Add<UILabel>(root, "Contents/PartsList/TotalLots");
            partsList.labelTotalPrice = Add<UILabel>(root, "Contents/PartsList/TotalPrice");
            partsList.eventListenerTotal = partsList.labelTotalPrice.gameObject.AddComponent<UIEventListener>();
            partsList.partsListTable = Table(root, "Contents/PartsList/Table").gameObject.AddComponent<ModelInfo_PartsList_Table>();
            tabbar.modelInfo_PartsList = partsList;

            var physicalInfo = Add<ModelInfo_PhysicalInfo>(root, "Contents/PhysicalInfo");
            Add<UIButton>(root, "Contents/PhysicalInfo/Okay Button");
            Table(root, "Contents/PhysicalInfo/ModelInfo_DimensionTable").gameObject.AddComponent<ModelInfo_PhysicalInfo_DimensionTable>();
            Table(root, "Contents/PhysicalInfo/ModelInfo_WeightTable").gameObject.AddComponent<ModelInfo_PhysicalInfo_WeightTable>();
            tabbar.modelInfo_PhysicalInfo = physicalInfo;
            tabs.m_ContentList.Add(partsList.gameObject);
            tabs.m_ContentList.Add(physicalInfo.gameObject);
            root.AddComponent<ModelInfoWindow>();
            root.AddComponent<ModelInfoLog>();
        }

        /// <summary>A table: its header row, and the scroll view (in its widget) with the flow of rows.</summary>
        internal static SBTable Table(GameObject root, string path)
        {
            var table = Add<SBTable>(root, path);
            table.trsHeader = Add<UITable>(root, path + "/Header").transform;
            Add<UIWidget>(root, path + "/Body").height = 400;
            table.trsScrollView = Add<UIPanel>(root, path + "/Body/Scroll View").transform;
            table.trsScrollView.gameObject.AddComponent<UIScrollView>();
            table.trsFlowLayout = Add<UIFlow>(root, path + "/Body/Scroll View/FlowLayout").transform;
            return table;
        }

        /// <summary>A table's row: its selection sprite and the container of its cells.</summary>
        public static void TableRow(GameObject root)
        {
            root.AddComponent<UIWidget>();
            root.AddComponent<BoxCollider>();
            Add<UISprite>(root, "SpriteForSelection");
            Add<UIWidget>(root, "Container");
            root.AddComponent<SBTable_Row>();
        }

        /// <summary>A table's cell of that script: its widget, its label, picture or colour sprite.</summary>
        public static System.Action<GameObject> TableCell<T>() where T : Component => root =>
        {
            root.AddComponent<UIWidget>();
            if (typeof(T) == typeof(SBTable_Cell_Image))
            {
                Add<UITexture>(root, "Texture");
            }
            else
            {
                Add<UILabel>(root, "Label");
            }
            if (typeof(T) == typeof(SBTable_Cell_ForColorInModelInfo))
            {
                Add<UISprite>(root, "Color");
            }
            if (typeof(T) == typeof(SBTable_CellHeader))
            {
                root.AddComponent<BoxCollider>().enabled = false;
            }
            root.AddComponent<T>();
        };

        /// <summary>The player's log of what the model information window shows, each time it changes.</summary>
        private class ModelInfoLog : MonoBehaviour
        {
            private string _shown;

            private void Update()
            {
                var partsList = GetComponentInChildren<ModelInfo_PartsList>(true);
                var rows = GetComponentsInChildren<SBTable_Row>().Select(row =>
                    string.Join(" | ", row.GetComponentsInChildren<UILabel>().Select(label => label.text).Where(text => !string.IsNullOrEmpty(text))));
                var shown = $"{partsList.labelTotalBricks.text}, {partsList.labelTotalLots.text}, {partsList.labelTotalPrice.text}; {string.Join("; ", rows)}";
                if (shown != _shown)
                {
                    _shown = shown;
                    Debug.Log("[start] model info: " + shown);
                }
            }
        }

        /// <summary>The choice of parts for a wanted list: the three options, Proceed, Cancel and the close button.</summary>
        public static void AddToWantedListDialog(GameObject root)
        {
            root.name = "AddToWantedListDialog";
            root.tag = "PopUpDialog";
            var widget = root.AddComponent<UIWidget>();
            root.AddComponent<UIDragObject>();
            var dialog = root.AddComponent<AddToWantedListDialog>();
            SceneBuilder.Set(dialog, "_panelMain", Add<UIPanel>(root, "Panel"));
            SceneBuilder.Set(dialog, "_widgetMain", widget);
            foreach (var button in new[] { "Proceed", "Cancel", "AllParts", "SelectedPartsOnly", "PartsNotInSelectedPalette" })
            {
                SceneBuilder.Set(dialog, "_button" + button, Check(root, "Panel/" + button));
            }
            SceneBuilder.Set(dialog, "_eventListenerClose", Add<UIEventListener>(root, "Panel/Title/Close"));
        }

        /// <summary>The turning wheel shown while the program waits: its sprite and its text.</summary>
        public static void ProgressCircular(GameObject root)
        {
            Add<UISprite>(root, "circular");
            Add<UILabel>(root, "text");
            root.AddComponent<ProgressCircular>();
        }

        /// <summary>The player's log of the selection sets a view's panel lists (name and part count), each time they change.</summary>
        public class SelectionSetsLog : MonoBehaviour
        {
            private string _shown;

            private void Update()
            {
                var container = GetComponent<UIDocument>()?.rootVisualElement?.Q("SelectionSetsContainer");
                if (container == null)
                {
                    return;
                }
                var shown = string.Join(", ", container.Children().Select(set =>
                    $"{set.Q<Label>().text} ({set.Q<Label>(className: "selectionSetElement__brickCountLabel")?.text} parts)"));
                if (shown != _shown)
                {
                    _shown = shown;
                    Debug.Log("[start] selection sets: " + shown);
                }
            }
        }

        /// <summary>The player's log of the stored preferences when the window opens and when it closes.</summary>
        private class PreferencesLog : MonoBehaviour
        {
            private void Start() => Log("at opening");

            private void OnDestroy() => Log("at closing");

            private static void Log(string when)
            {
                var shortcuts = KeyboardShortCutManager.current;
                if (shortcuts == null)
                {
                    return;
                }
                var config = Preferences.Instance.BelleMexConfig;
                var appearance = Preferences.Instance.Appearance;
                var first = shortcuts.FamilyNameToCustomShortcutItemListDic.Values.First().First();
                Debug.Log($"[start] preferences {when}: auto recovery {config.IsEnableAutoRecovery}, repeat inserting {config.IsRepeatToInsertingBrick}, " +
                          $"auto ground elevation {config.IsEnableAutoGroundElevation}, outline edge {appearance.OutlineEdge.Value}, duplex ground {appearance.DuplexGround.Value}, " +
                          $"currency {ICurrencyInfoService.Instance.DefaultCurrency?.Name}, shortcut {first}: {string.Join(" ", shortcuts.KeyStringToShortcutItemDic.Where(entry => entry.Value == first).Select(entry => entry.Key))}");
            }
        }
    }
}
