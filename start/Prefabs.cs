// The start's stand-in for the engine's prefab assets that the program loads from its resources:
// prefab files are engine assets that are not shipped, so each is built here in its plainest
// working form, holding the objects and components the program's scripts look up in it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Start
{
    public static class Prefabs
    {
        /// <summary>Prefabs whose scripts find their parts by name, by resources path.</summary>
        public static readonly Dictionary<string, Action<GameObject>> Built = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase)
        {
            { "ProgressBox", ProgressBox },
            { "Part", Part },
        };

        /// <summary>Prefabs that scene objects and settings refer to by a field, by the field's setting name.</summary>
        public static readonly Dictionary<string, Action<GameObject>> ByField = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase)
        {
            { "ShadowPanelPrefab", OverlayShadowPanelRoot },
            { "ShadowOverlayPanelPrefab", OverlayShadow },
            { "ViewRootPrefab", ViewRoot },
        };

        private static readonly UnityEngine.UIElements.PanelSettings s_PanelSettings = ScriptableObject.CreateInstance<UnityEngine.UIElements.PanelSettings>();

        /// <summary>The root of a UI Toolkit view: a document on the screen's panel, with its script.</summary>
        private static void ViewRoot(GameObject root)
        {
            var document = root.AddComponent<UnityEngine.UIElements.UIDocument>();
            document.panelSettings = s_PanelSettings;
            var script = root.AddComponent<Studio.UI.ViewRoot>();
            SceneBuilder.Set(script, "_uiDocument", document);
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>The panel that holds the dialogs' shadows, stretched over the UI root.</summary>
        private static void OverlayShadowPanelRoot(GameObject root)
        {
            root.AddComponent<UIWidget>();
            SceneBuilder.FillSerializedFields(root.AddComponent<UI_Script.OverlayShadowPanelRoot>(), null);
        }

        /// <summary>The shadow behind a dialog: a panel whose sprite catches clicks.</summary>
        private static void OverlayShadow(GameObject root)
        {
            var panel = root.AddComponent<UIPanel>();
            var shadow = Child(root, "Shadow");
            var sprite = shadow.AddComponent<UISprite>();
            var listener = shadow.AddComponent<UIEventListener>();
            var script = root.AddComponent<UI_Script.OverlayShadow>();
            SceneBuilder.Set(script, "_uiPanel", panel);
            SceneBuilder.Set(script, "_shadow", sprite);
            SceneBuilder.Set(script, "_eventListenerShadow", listener);
        }

        /// <summary>A brick in the world: its script, its collider and a mesh (filter and renderer) for each of its faces, low faces and edges.</summary>
        private static void Part(GameObject root)
        {
            var element = root.AddComponent<DrawableElement>();
            SceneBuilder.Set(element, "_meshCollider", root.AddComponent<MeshCollider>());
            foreach (var mesh in new[] { "Face", "FaceLow", "Edge", "ColoredFace", "ColoredFaceLow" })
            {
                var child = Child(root, mesh);
                var field = char.ToLowerInvariant(mesh[0]) + mesh.Substring(1);
                SceneBuilder.Set(element, $"_{field}MeshFilter", child.AddComponent<MeshFilter>());
                SceneBuilder.Set(element, $"_{field}MeshRenderer", child.AddComponent<MeshRenderer>());
            }
        }

        /// <summary>The progress dialog: a blocking collider, and a panel with the texts, the bar and the close button.</summary>
        private static void ProgressBox(GameObject root)
        {
            root.AddComponent<BoxCollider>();
            var contents = Child(root, "Contents");
            contents.AddComponent<UIPanel>();
            Child(contents, "Text Information").AddComponent<UILabel>();
            Child(contents, "Number Info").AddComponent<UILabel>();
            Child(contents, "Progress Bar").AddComponent<UIProgressBar>();
            Child(contents, "Close").AddComponent<UIEventListener>();
            root.AddComponent<ProgressBox>();
        }
    }
}
