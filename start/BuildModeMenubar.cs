// The start's stand-in for the build-mode scene's menu bar, overlay panels, file dialog helper,
// render world and tab bar: the scene file is not shipped, so each object is made here with the
// children and components the program's scripts look up in it.
using System;
using System.Linq;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeMenubar
    {
        /// <summary>
        /// The menus of the Windows menu bar: the menu's object, the script its drop-down list runs,
        /// and its items as "object name" or "object name=label" (the label is what the menu handler
        /// dispatches; the object name is what the list's script looks up).
        /// </summary>
        private static readonly (string Menu, Type Script, string[] Items)[] Menus =
        {
            ("File", typeof(Menubar_File), new[]
            {
                "New", "Open", "Open Recent", "Save", "Save As", "Import", "Import 3D Model", "Import Set", "Import Mosaic",
                "Export As LDraw", "Export As LXF", "Export As Collada", "Export As POV-Ray", "Export As CSV",
                "Export As Wanted List", "Mosaic File", "Export to Sketchfab", "Exit",
            }),
            ("Edit", typeof(Menubar_Edit), new[]
            {
                "Undo", "Redo", "Cut", "Copy", "Paste", "Delete", "Select All", "Invert Selection", "Preferences",
            }),
            ("Model", typeof(Menubar_Model), new[]
            {
                "Create Submodel=Create into Submodel", "Edit Submodel", "View Submodel", "Parts Out Submodel=Release Submodel",
                "Unlink Submodel", "Return to Main Model", "Return to Upper Model", "Add Step", "Remove Steps=Remove Step(s)",
                "Hide", "Show All", "Show Only Selected Bricks", "Model Info", "Stability Test", "Render Image",
                "Instruction Maker", "Part Designer", "Add to Wanted List",
            }),
            ("View", typeof(MenuBar_View), new[]
            {
                "Zoom In", "Zoom Out", "Zoom to Fit", "Perspective", "Orthogonal", "Free", "Front", "Back", "Left", "Right",
                "Top", "Bottom", "Add Viewport", "Delete Viewport", "Hide Ground", "Hide Side Panel", "Hide All Panels",
                "Expand Building Palette", "Recent Widget=Show Recently Used Parts", "Full Screen=Enter Full Screen",
            }),
            ("Account", typeof(Menubar_Privinex), new[]
            {
                "Logged in as", "Log in", "Upload to My Models", "Build Together", "Go to My Baseplate", "Log Out",
            }),
            ("Help", null, new[] { "Welcome to Studio", "About Studio" }),
        };

        /// <summary>The build-mode scene's objects of this area, made beside the UI root's viewports.</summary>
        public static void Build(GameObject uiRoot)
        {
            Menubar(uiRoot);
            TabBar(uiRoot);
            new GameObject("FileBrowserHelper").AddComponent<FileBrowserHelper>();
            var world = new GameObject("RenderTextureWorld");
            var camera = Prefabs.Child(world, "Camera").AddComponent<Camera>();
            SceneBuilder.Set(world.AddComponent<RenderTextureWorld>(), "_camera", camera);
            if (!s_LoggingTabs)
            {
                s_LoggingTabs = true;
                EngineLoop.BeforeUpdate += LogTabs;
            }
        }

        private static bool s_LoggingTabs;
        private static string s_LoggedTabs = string.Empty;

        /// <summary>The player's log of the tab bar: the tabs' labels (a modified file's ends in *) whenever they change.</summary>
        private static void LogTabs()
        {
            if (global::Tabbar.Current == null)
            {
                return;
            }
            var tabs = string.Join(", ", global::Tabbar.Current.OpenedTabMap.Values.Where(tab => tab).Select(tab => tab.transform.Find("Label").GetComponent<UILabel>().text));
            if (tabs != s_LoggedTabs)
            {
                s_LoggedTabs = tabs;
                Debug.Log($"[start] tabs: {tabs}");
            }
        }

        /// <summary>
        /// The menu bar: each menu a child with the listener the bar wires and the drop-down root
        /// whose list (its own prefab, with the menu's script) holds the items.
        /// </summary>
        private static void Menubar(GameObject uiRoot)
        {
            var bar = Prefabs.Child(uiRoot, "Menubar");
            bar.AddComponent<UIPanel>();
            foreach (var (menu, script, items) in Menus)
            {
                var menuObject = Prefabs.Child(bar, menu);
                menuObject.AddComponent<UIWidget>();
                menuObject.AddComponent<BoxCollider>();
                menuObject.AddComponent<UIEventListener>();
                var root = menuObject.AddComponent<SBPopupListRoot>();
                // The bar opens and closes its menus itself.
                root.openOn = SBPopupListRoot.OpenOn.Manual;
                SceneBuilder.Set(root, "_popupListPrefab", Resources.CreatePrefab(menu + "Menu", list => PopupList(list, script, items)));
            }
            bar.AddComponent<UIWidget>();
            bar.AddComponent<MenubarForWindow>();
        }

        /// <summary>A drop-down list: its flow of items, the frame sprites its script sizes, and the menu's script (if any).</summary>
        public static void PopupList(GameObject list, Type script, params string[] items)
        {
            list.tag = "PopUpList";
            list.AddComponent<SBPopUpList>();
            var flow = Prefabs.Child(list, "FlowLayout");
            flow.AddComponent<UIFlow>();
            foreach (var frame in new[] { "border", "background", "shadow" })
            {
                Prefabs.Child(list, frame).AddComponent<UISprite>();
            }
            SBMenuItem_Style6 fullscreen = null;
            foreach (var entry in items)
            {
                var parts = entry.Split('=');
                var item = Prefabs.Child(flow, parts[0]);
                MenuItem(item);
                item.transform.Find("Text").GetComponent<UILabel>().text = parts[parts.Length - 1];
                if (parts[0] == "Open Recent")
                {
                    item.AddComponent<OpenRecentMenuItem>();
                }
                if (parts[0] == "Full Screen")
                {
                    fullscreen = item.GetComponent<SBMenuItem_Style6>();
                }
            }
            if (script != null)
            {
                var component = list.AddComponent(script);
                if (fullscreen != null)
                {
                    SceneBuilder.Set(component, "_fullscreenMenuItem", fullscreen);
                }
            }
        }

        /// <summary>An item of a drop-down list: its widget and collider, the parts its script looks up, and the script.</summary>
        public static void MenuItem(GameObject item)
        {
            item.tag = "PopUpList";
            item.AddComponent<UIWidget>().height = 24;
            item.AddComponent<BoxCollider>();
            Prefabs.Child(item, "Icon").AddComponent<UISprite>();
            Prefabs.Child(item, "Text").AddComponent<UILabel>();
            Prefabs.Child(item, "ShortCutText").AddComponent<UILabel>();
            Prefabs.Child(item, "SubMenuIndicator").AddComponent<UISprite>();
            item.AddComponent<SBMenuItem_Style6>();
        }

        /// <summary>
        /// The tab bar: home and new-model buttons, the scroll view with the flow of tabs, the
        /// previous/next tab buttons, and the tab prefab it makes a tab of for each open file.
        /// </summary>
        private static void TabBar(GameObject uiRoot)
        {
            var bar = Prefabs.Child(uiRoot, "Tabbar");
            // Its area, which the tutorial covers with its event guard.
            bar.AddComponent<UIWidget>();
            var scrollView = Prefabs.Child(bar, "Scroll View");
            scrollView.AddComponent<UIPanel>();
            var navigation = Prefabs.Child(bar, "Navigation");
            var tabbar = bar.AddComponent<global::Tabbar>();
            SceneBuilder.Set(tabbar, "_homeButton", Button(bar, "HomeButton"));
            SceneBuilder.Set(tabbar, "_newModelButton", Button(bar, "NewModelButton"));
            SceneBuilder.Set(tabbar, "_scrollView", scrollView.AddComponent<UIScrollView>());
            SceneBuilder.Set(tabbar, "_flowLayout", Prefabs.Child(scrollView, "FlowLayout").AddComponent<UIFlow>());
            SceneBuilder.Set(tabbar, "_prevTabButton", NavigationTab(navigation, "PrevTab"));
            SceneBuilder.Set(tabbar, "_nextTabButton", NavigationTab(navigation, "NextTab"));
            SceneBuilder.Set(tabbar, "_tabItemPrefab", Resources.CreatePrefab("TabItem", TabItem));
        }

        /// <summary>A tab: its widget and toggle, the click collider, the file's label, the collaboration icon and the close button.</summary>
        private static void TabItem(GameObject tab)
        {
            tab.AddComponent<UIWidget>();
            tab.AddComponent<BoxCollider>();
            tab.AddComponent<UIToggle>();
            Prefabs.Child(tab, "Label").AddComponent<UILabel>();
            Prefabs.Child(tab, "Icon").AddComponent<UISprite>();
            var close = Prefabs.Child(tab, "Close");
            close.AddComponent<BoxCollider>();
            close.AddComponent<UIEventListener>();
            tab.AddComponent<Tabbar_TabItem>();
        }

        private static SBButton Button(GameObject parent, string name)
        {
            var button = Prefabs.Child(parent, name);
            button.AddComponent<UISprite>();
            button.AddComponent<BoxCollider>();
            return button.AddComponent<SBButton>();
        }

        private static TabBar_NavigationTab NavigationTab(GameObject parent, string name)
        {
            var button = Prefabs.Child(parent, name);
            button.AddComponent<UISprite>();
            var tab = button.AddComponent<TabBar_NavigationTab>();
            SceneBuilder.Set(tab, "_boxCollider", button.AddComponent<BoxCollider>());
            SceneBuilder.Set(tab, "_buttonColor", button.AddComponent<SBButtonColor>());
            return tab;
        }
    }
}
