// The start's stand-in for the render window's prefabs (the render image window with its
// renderer tabs, preview and queue; the preview's axis plate and ground): engine assets that are
// not shipped, built here with the parts the scripts look up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Studio.Start
{
    public static class RenderPrefabs
    {
        /// <summary>The render window, with its queue tab (the queue list, sharing the window's preview, and its item prefab).</summary>
        public static void RenderImageWindow(GameObject root)
        {
            var window = root.AddComponent<RenderImageWindow>();
            SceneBuilder.FillSerializedFields(window, null);
            // The queue wakes with its item prefab set, as the prefab file holds it.
            var queueObject = Prefabs.Child(root, "Queue");
            queueObject.SetActive(false);
            var queue = queueObject.AddComponent<RenderImage_Queue>();
            queue.m_preview = window.m_preview;
            queue.m_ItemPrefab = Resources.CreatePrefab("RenderImage_QueueItem", item =>
            {
                // A row's height, which the queue's scrolling divides by.
                item.AddComponent<UIWidget>().height = 86;
                Prefabs.Child(item, "BottomLine").AddComponent<UISprite>();
                item.AddComponent<RenderImage_QueueItem>().m_queue = queue;
                Window<RenderImage_QueueItem>(item);
            });
            SceneBuilder.FillSerializedFields(queue, null);
            queueObject.SetActive(true);
            Window<RenderImageWindow>(root);
            // The format drop-down's items, as the prefab holds them (the animation tab's GIF and frame formats among them).
            var format = window.m_format_DropDownMenu_Tr.GetComponent<SBPopupListRoot>();
            format.gameObject.AddComponent<UIWidget>();
            format.popUpListPrefabName = "";
            format.menuItemPrefabName = "UI Elements/PopUpList/MenuItem_Style2";
            format.subItems.AddRange(new[] { ".png (8bit)", ".jpg", ".gif", ".png (8bit) transparent background" });
        }

        /// <summary>The Collada export dialog: its option and export buttons, a drag handle.</summary>
        public static void ColladaExportDialog(GameObject root)
        {
            root.AddComponent<UIDragObject>();
            Window<ColladaExportDialog>(root);
        }

        /// <summary>The axis plate the animation preview shows under the model.</summary>
        public static void RenderAnimAxis(GameObject root) => root.AddComponent<MeshRenderer>();

        /// <summary>The ground the preview shows under the model, in the floor colour.</summary>
        public static void RenderGround(GameObject root) => root.AddComponent<MeshRenderer>().sharedMaterial = SceneBuilder.PlaceholderMaterial("RenderGround");

        /// <summary>
        /// A window: its script with every part its fields name (SceneBuilder), then what the
        /// scripts look up on those parts: one preview camera (with the orbit control that turns
        /// it) for every camera field, a "name" label on each drop-down that shows its choice, a
        /// click listener on each widget, three tab buttons on each tab control, the script a
        /// part holds beside its widget, an object for each object field, and the widget of
        /// each collapsable section with its title and container.
        /// </summary>
        internal static void Window<T>(GameObject root) where T : MonoBehaviour
        {
            // A dialog's tag: while it is open, clicks reach only objects under it.
            root.tag = "PopUpDialog";
            Need<UIWidget>(root);
            var own = root.GetComponent<T>();
            SceneBuilder.FillSerializedFields(own ? own : root.AddComponent<T>(), null);
            Camera camera = null;
            OrbitControl orbit = null;
            void PreviewCamera()
            {
                if (!camera)
                {
                    var cameraObject = Prefabs.Child(root, "PreviewCamera");
                    camera = cameraObject.AddComponent<Camera>();
                    orbit = cameraObject.AddComponent<OrbitControl>();
                    orbit.parentGO = root;
                }
            }
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
            {
                foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetValue(component) is Component held && held.transform.parent == component.transform && held.name == held.GetType().Name)
                    {
                        // A part is named after the field that holds it, so a click can name it.
                        held.name = field.Name;
                    }
                    if (field.FieldType == typeof(Camera))
                    {
                        PreviewCamera();
                        field.SetValue(component, camera);
                    }
                    else if (field.FieldType == typeof(OrbitControl))
                    {
                        PreviewCamera();
                        field.SetValue(component, orbit);
                    }
                    else if ((field.FieldType == typeof(GameObject) || field.FieldType == typeof(Transform)) && (field.IsPublic || field.IsDefined(typeof(SerializeField))) &&
                             field.GetValue(component) is not UnityEngine.Object { } existing)
                    {
                        var part = Prefabs.Child(component.gameObject, field.Name);
                        field.SetValue(component, field.FieldType == typeof(GameObject) ? part : part.transform);
                    }
                }
                foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (PartScripts.TryGetValue(field.Name, out var scripts) && field.GetValue(component) is UnityEngine.Object held && held)
                    {
                        var part = held as GameObject ?? ((Component)held).gameObject;
                        foreach (var script in scripts.Where(script => !part.GetComponent(script)))
                        {
                            SceneBuilder.FillSerializedFields(part.AddComponent(script), null);
                        }
                    }
                }
                switch (component)
                {
                    case SBTabControl tabs when tabs.m_tabButtonList.Count == 0:
                        for (var i = 0; i < 3; i++)
                        {
                            var tab = Prefabs.Child(tabs.gameObject, "Tab" + i);
                            tab.AddComponent<UIWidget>();
                            tabs.m_tabButtonList.Add(tab.AddComponent<SBButton>());
                        }
                        break;
                    case UIWidget widget when widget.gameObject != root && !widget.GetComponent<UIEventListener>():
                        widget.gameObject.AddComponent<UIEventListener>();
                        break;
                    case DropDownList list when !list.GetComponent<SBPopupListRoot>():
                        list.gameObject.AddComponent<SBPopupListRoot>();
                        Prefabs.Child(list.gameObject, "name").AddComponent<UILabel>();
                        break;
                    case SBPopupListRoot popup when !popup.transform.Find("name"):
                        Prefabs.Child(popup.gameObject, "name").AddComponent<UILabel>();
                        break;
                    case CollapsableWidget collapsable:
                        Need<UIWidget>(collapsable.gameObject);
                        Need<UIWidget>(collapsable.goTitle);
                        Need<CollapsableWidget_Container>(collapsable.goContainer);
                        break;
                }
            }
        }

        /// <summary>The scripts a part holds beside the component its field names, by the field's name.</summary>
        private static readonly Dictionary<string, Type[]> PartScripts = new Dictionary<string, Type[]>
        {
            { "m_ImageSize", new[] { typeof(RenderImage_ImageSize) } },
            { "m_format_DropDownMenu_Tr", new[] { typeof(SBPopupListRoot), typeof(RenderImage_Format) } },
            { "m_LightPositionPopupRoot", new[] { typeof(RenderImage_LightPosition) } },
            { "m_MaterialEffectsStatus", new[] { typeof(UIWidget) } },
            { "m_lightPositionGuide", new[] { typeof(UISprite) } },
            { "m_saveToPath", new[] { typeof(BoxCollider), typeof(SBButton) } },
        };

        private static void Need<TComponent>(GameObject gameObject) where TComponent : Component
        {
            if (!gameObject.GetComponent<TComponent>())
            {
                gameObject.AddComponent<TComponent>();
            }
        }
    }
}
