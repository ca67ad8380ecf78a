// The start's stand-in for the build-mode scene's reference-image objects (the scene file is not
// shipped): the image's view in the world, its step-list row, the lock explanation dialog and the
// viewport menu's "Reference Image" items, each with just the children and components the scripts use.
using Studio.Presentation.World;
using UnityEngine;

namespace Studio.Start
{
    public static class BuildModeReferenceImages
    {
        public const string SubMenu = "UI Elements/PopUpList/PopUpForViewport_ReferenceImage";

        public static void Register()
        {
            Prefabs.ByField["ReferenceImageViewPrefab"] = View;
            Prefabs.ByField["ReferenceImageItemPrefab"] = StepListRow;
            Prefabs.ByField["LockReferenceImageDialogPrefab"] = LockDialog;
            Prefabs.Built[SubMenu] = ViewportSubMenu;
            Prefabs.Built["ScaleTool/Scale Tool"] = root => root.AddComponent<ScaleTool>();
            Prefabs.Built["ScaleTool/Scale Tool Control"] = ScaleToolControl;
        }

        /// <summary>The image in the world: its plane, its overlay plane and its collider.</summary>
        private static void View(GameObject root)
        {
            var view = root.AddComponent<ReferenceImageView>();
            SceneBuilder.Set(view, "_meshRenderer", Renderer(root, "Image"));
            SceneBuilder.Set(view, "_overlayMeshRenderer", Renderer(root, "Overlay"));
            SceneBuilder.Set(view, "_collider", root.AddComponent<BoxCollider>());
            SceneBuilder.Set(view, "_transparentMaterial", SceneBuilder.PlaceholderMaterial("ReferenceImageTransparent"));
        }

        private static MeshRenderer Renderer(GameObject root, string name)
        {
            var renderer = Prefabs.Child(root, name).AddComponent<MeshRenderer>();
            renderer.sharedMaterial = SceneBuilder.PlaceholderMaterial(name);
            return renderer;
        }

        /// <summary>The part information's size-unit drop-down: its list root and its drop-down are one object.</summary>
        public static void SizeUnit(BrickInfo_ReferenceImageView view)
        {
            var sizeUnit = view.GetComponentInChildren<BrickInfo_ReferenceImage_SizeUnit>(true);
            var popup = (SBPopupListRoot)typeof(BrickInfo_ReferenceImage_SizeUnit).GetField("_popup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(sizeUnit);
            var dropDown = (DropDownList)typeof(BrickInfo_ReferenceImage_SizeUnit).GetField("_dropDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(sizeUnit);
            Object.DestroyImmediate(dropDown.gameObject);
            SceneBuilder.Set(sizeUnit, "_dropDown", popup.gameObject.AddComponent<DropDownList>());
            // The drop-down's sprite, by whose corners its list opens, and its collider.
            popup.gameObject.AddComponent<UISprite>();
            popup.gameObject.AddComponent<BoxCollider>();
            SceneBuilder.Set(popup, "_popupListPrefab", SizeUnitPopup());
        }

        /// <summary>The scale tool's handles: the corners and edges, each a mesh the pointer finds.</summary>
        private static void ScaleToolControl(GameObject root)
        {
            var control = root.AddComponent<global::ScaleToolControl>();
            foreach (var name in new[] { "TR", "BR", "TL", "BL", "T", "B", "R", "L" })
            {
                var handle = Prefabs.Child(root, name);
                handle.AddComponent<MeshRenderer>();
                handle.AddComponent<BoxCollider>();
                SceneBuilder.Set(control, "_handle" + name, handle.transform);
            }
            SceneBuilder.Set(control, "_defaultMaterial", SceneBuilder.PlaceholderMaterial("ScaleHandle"));
            SceneBuilder.Set(control, "_hoverMaterial", SceneBuilder.PlaceholderMaterial("ScaleHandleHover"));
        }

        /// <summary>The image's row of the step list: its title, state colours, menu and buttons.</summary>
        private static void StepListRow(GameObject root)
        {
            root.layer = LayerMask.NameToLayer("UI");
            root.AddComponent<UIWidget>().autoResizeBoxCollider = true;
            root.AddComponent<BoxCollider>();
            root.AddComponent<SBPopupListRoot>();
            var item = root.AddComponent<StepList_ReferenceImageItem>();
            SceneBuilder.Set(item, "_backgroundColor", root.AddComponent<SBButtonColor>());
            SceneBuilder.Set(item, "_titleLabelColor", root.AddComponent<SBButtonColor>());
            SceneBuilder.Set(item, "_titleLabel", Prefabs.Child(root, "Title").AddComponent<UILabel>());
            // The buttons sit at the row's right end, each in front of the row so the mouse finds them once shown.
            var x = 30f;
            foreach (var name in new[] { "Overlay", "Hide", "Lock", "Trash" })
            {
                var button = Prefabs.Child(root, name);
                button.layer = root.layer;
                button.transform.localPosition = new Vector3(x, 0f, 0f);
                x += 20f;
                button.AddComponent<UISprite>();
                button.AddComponent<BoxCollider>().size = new Vector3(16f, 16f, 8f);
                button.AddComponent<UIEventListener>();
                SceneBuilder.Set(item, "_" + name.ToLowerInvariant() + "Button", button.AddComponent<SBButton>());
            }
        }

        /// <summary>The explanation shown before the first lock: its buttons, frame and drag.</summary>
        private static void LockDialog(GameObject root)
        {
            var dialog = root.AddComponent<LockReferenceImageDialog>();
            SceneBuilder.Set(dialog, "_widget", root.AddComponent<UIWidget>());
            SceneBuilder.Set(dialog, "_dragObject", root.AddComponent<UIDragObject>());
            foreach (var (name, field) in new[] { ("Okay", "_buttonOkay"), ("Cancel", "_buttonCancel"), ("DontShowAgain", "_buttonDontShowAgain"), ("Close", "_buttonClose") })
            {
                var button = Prefabs.Child(root, name);
                button.AddComponent<BoxCollider>();
                SceneBuilder.Set(dialog, field, field.StartsWith("_buttonOkay") || field.StartsWith("_buttonCancel") ? button.AddComponent<UIButton>() : button.AddComponent<SBButton>());
            }
        }

        /// <summary>The viewport menu's "Reference Image" items and the script that enables them by the selection.</summary>
        private static void ViewportSubMenu(GameObject list)
        {
            var flow = BuildModeToolbars.ViewportMenuList(list);
            var script = list.AddComponent<PopUpForViewport_ReferenceImageSubMenu>();
            foreach (var entry in new[] { "Overlay", "Lock", "Scale" })
            {
                var item = BuildModeToolbars.MenuItem(flow, entry);
                // Overlay and lock are check items that show their state on their button.
                item.gameObject.AddComponent<SBButton>();
                SceneBuilder.Set(script, "_" + entry.ToLowerInvariant() + "MenuItem", item);
            }
        }

        /// <summary>
        /// The reference image's size-unit list, which its drop-down in the part information opens: the
        /// list (tagged so its items take clicks, on the panel it raises) with its frame, the flow of items
        /// and the menu item it makes one of for each unit.
        /// </summary>
        public static GameObject SizeUnitPopup() => Resources.CreatePrefab("BrickInfo_ReferenceImage_SizeUnitPopup", root =>
        {
            BuildModeMenubar.PopupList(root, null);
            root.AddComponent<UIPanel>();
            var popup = root.AddComponent<BrickInfo_ReferenceImage_SizeUnitPopup>();
            SceneBuilder.Set(popup, "_popUpList", root.GetComponent<SBPopUpList>());
            SceneBuilder.Set(popup, "_flowLayout", root.transform.Find("FlowLayout").GetComponent<UIFlow>());
            SceneBuilder.Set(popup, "_trsBackGnd", root.transform.Find("background"));
            SceneBuilder.Set(popup, "_trsBorder", root.transform.Find("border"));
            SceneBuilder.Set(popup, "_menuItemPrefab", Resources.CreatePrefab("MenuItem_Style1", BuildModeDialogs.MenuItemStyle1).GetComponent<SBMenuItem_Style1>());
        });
    }
}
