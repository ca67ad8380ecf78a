/*
 * A dropdown list of buttons built once into RootElement and moved into each new container's
 * scroll content on DropDown. Each button runs its action and then closes the dropdown. On the
 * first geometry change of the opened scroll view, the menu can scroll to the first checked item
 * and fixes the panel width. It then unregisters that handler, so it runs once per opening.
 */
using System;
using System.Collections.Generic;
using Studio.UI.Factories;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    public class CustomDropdownMenu : CustomDropdownBase, ICustomDropdownMenu
    {
        readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// The first button added as checked; later checked items never replace it, and nothing
        /// here resets it.
        /// </summary>
        VisualElement _firstCheckedItem;

        public IReadOnlyList<Item> Items => _items;
        public bool ScrollToFirstCheckedItem { get; set; }

        public CustomDropdownMenu(VisualElement rootElement, CustomDropdownContainer.Factory containerFactory)
            : base(rootElement, containerFactory)
        {
            RootElement.AddToClassList("custom-dropdown-menu__content");
        }

        public override void DropDown(Rect position)
        {
            base.DropDown(position);

            // Container is the new instance that base.DropDown just created; the previous
            // container cleared its scroll content on hide, so RootElement can be added again.
            Container.ScrollView.contentContainer.Add(RootElement);

            Container.ScrollView.RegisterCallback<GeometryChangedEvent>(HandleFullyOpen);
        }

        public void AddItem(string itemName, bool isChecked, Action action)
        {
            var button = new Button(() =>
            {
                action();
                // Hide runs after the action, so the action still sees the dropdown open.
                Hide();
            });
            button.AddToClassList("custom-dropdown-menu__item");
            if (isChecked)
            {
                button.AddToClassList("custom-dropdown-menu__item--checked");
                if (_firstCheckedItem == null)
                {
                    _firstCheckedItem = button;
                }
            }
            
            var indicator = new VisualElement();
            indicator.AddToClassList("custom-dropdown-menu__item-checkmark");
            button.Add(indicator);

            var label = new Label(itemName);
            label.AddToClassList("custom-dropdown-menu__item-label");
            button.Add(label);
            
            RootElement.Add(button);

            // Stored with its name so subclasses can filter the items by label.
            _items.Add(new Item {Element = button, Name = itemName});
        }

        protected virtual void HandleFullyOpen(GeometryChangedEvent e)
        {
            //  scroll to checked item AFTER the dropdown is fully open
            //  this will calculate the correct bounds so it is visible
            if (ScrollToFirstCheckedItem && _firstCheckedItem != null)
            {
                ScrollToItem(_firstCheckedItem);
            }
            
            // make sure the container width match the content exactly,
            // preventing text clipping due to mouse wheel scroll
            Container.DropdownContainer.style.width = Container.DropdownContainer.worldBound.width;
            
            // Unregistering keeps later layout passes, such as filtering or scrolling, from
            // scrolling back or fixing the width again.
            Container.ScrollView.UnregisterCallback<GeometryChangedEvent>(HandleFullyOpen);
        }
        
        void ScrollToItem(VisualElement item)
        {
            var itemBounds = item.worldBound;
            var contentBounds = Container.ScrollView.contentViewport.worldBound;
            // Example: item top at y 420 and viewport top at 100, so the offset grows by 320 and
            // the item lines up with the viewport's top edge; x is shifted the same way.
            Container.ScrollView.scrollOffset += itemBounds.min - contentBounds.min;
        }

        public struct Item
        {
            public VisualElement Element;
            public string Name;
        }
    }
}
