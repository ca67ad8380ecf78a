/*
 * Hosts dropdown content in a container made new by the injected factory on each DropDown. It
 * passes the container's Hidden event on as Closed after dropping its reference. Container is
 * non-null only between DropDown and that hide, so Hide does nothing when no dropdown is open.
 */
using System;
using Studio.UI.Factories;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    public class CustomDropdownBase : ICustomDropdown
    {
        readonly CustomDropdownContainer.Factory _containerFactory;
        
        public VisualElement RootElement { get; }
        
        public CustomDropdownContainer Container { get; private set; }

        public event Action<bool> Closed;

        public CustomDropdownBase(VisualElement rootElement, CustomDropdownContainer.Factory containerFactory)
        {
            RootElement = rootElement;
            _containerFactory = containerFactory;
        }

        public virtual void DropDown(Rect position)
        {
            Container = _containerFactory.Create();
            Container.Hidden += HandleContainerHide;
            Container.DropDown(position);
        }

        public virtual void Hide(bool giveFocusBack = false)
        {
            Container?.Hide(giveFocusBack);
        }
        
        protected virtual void HandleContainerHide(bool giveFocusBack)
        {
            // Cleared before Closed fires, so handlers see the dropdown as closed and a later
            // DropDown starts with a new container.
            Container = null;
            Closed?.Invoke(giveFocusBack);
        }
    }
}
