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
        };

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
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
