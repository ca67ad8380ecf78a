using System;
using System.IO;
using Studio.UI;
using Studio.View.Overlay;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.Tests
{
    // The view root and overlay shadows a view is given by the screen it opens on.
    internal sealed class TreeViewRoot : IViewRoot
    {
        public TreeViewRoot(VisualElement root)
        {
            RootVisualElement = root;
        }

        public event Action VisualTreeReloaded;
        public event Action ViewDestroyed;
        public float SortingOrder { get; set; }
        public VisualElement RootVisualElement { get; }
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// The asset is cloned into the existing root element before the reload event fires.
        /// </summary>
        public void Populate(VisualTreeAsset visualTreeAsset)
        {
            visualTreeAsset.CloneTree(RootVisualElement);
            VisualTreeReloaded?.Invoke();
        }

        /// <summary>
        /// Only the flag and the event are set here; the elements stay in the tree.
        /// </summary>
        public void Destroy()
        {
            IsDestroyed = true;
            ViewDestroyed?.Invoke();
        }
    }

    internal sealed class Shadow : IOverlayShadow
    {
        public event Action<IOverlayShadow> Clicked;
        public event Action<IOverlayShadow> Closed;
        public bool Disposed { get; private set; }

        /// <summary>
        /// Each call raises Closed again; nothing stops a second Dispose.
        /// </summary>
        public void Dispose()
        {
            Disposed = true;
            Closed?.Invoke(this);
        }
    }

    internal sealed class ShadowRoot : IOverlayShadowRoot
    {
        /// <summary>
        /// Only the newest shadow is kept, and older ones are no longer reachable from here.
        /// </summary>
        public Shadow Last { get; private set; }
        public bool HasAtLeastOneOverlayShadowPanel => Last != null && !Last.Disposed;

        /// <summary>
        /// All arguments are ignored; every call makes a new Shadow and stores it as Last.
        /// </summary>
        public IOverlayShadow Create(int depth = 10000, string tag = null, bool enableShadowColor = false) => Last = new Shadow();

        /// <summary>
        /// Only the newest shadow is disposed; a null Last makes this do nothing.
        /// </summary>
        public void DestroyAll() => Last?.Dispose();
    }
    /// <summary>What a user does to a view: clicks an element; and where the dialogs' layouts are.</summary>
    internal static class ViewInput
    {
        internal static void Click(VisualElement element)
        {
            // A click is a pointer down then a pointer up at the origin, both aimed at the
            // element; the using blocks return the pooled events afterwards.
            using (var down = PointerDownEvent.GetPooled(Vector3.zero))
            {
                down.target = element;
                element.SendEvent(down);
            }
            using (var up = PointerUpEvent.GetPooled(Vector3.zero))
            {
                up.target = element;
                element.SendEvent(up);
            }
        }

        internal static string FindDialogUxml(string fileName)
        {
            // Climbs from the test binaries' folder to the file system root and returns the first
            // src/Studio/View/Dialogs match, throwing FileNotFoundException when no folder has it.
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "src", "Studio", "View", "Dialogs", fileName);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            throw new FileNotFoundException(fileName);
        }
    }
}
