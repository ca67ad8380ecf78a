/*
 * Contract for the host of a view's UI Toolkit root. It is filled from a VisualTreeAsset, has a
 * sorting order, can be destroyed, and raises events when the tree reloads or the view is
 * destroyed. Factory creates it through Zenject.
 */
using System;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI
{
    public interface IViewRoot
    {
        event Action VisualTreeReloaded;

        event Action ViewDestroyed;

        float SortingOrder { get; set; }
        
        VisualElement RootVisualElement { get; }
        
        bool IsDestroyed { get; }

        void Populate(VisualTreeAsset visualTreeAsset);
        
        void Destroy();

        public class Factory : PlaceholderFactory<IViewRoot>
        {
        }
    }
}
