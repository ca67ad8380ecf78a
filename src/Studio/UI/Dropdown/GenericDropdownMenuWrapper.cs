/*
 * Adapts UI Toolkit's GenericDropdownMenu to the IDropdown shape that the custom dropdowns use.
 * Item, separator and drop-down calls pass straight through, with the target element and the width
 * flag fixed at construction.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    public class GenericDropdownMenuWrapper : IDropdown
    {
        public GenericDropdownMenu InnerMenu { get; }
        public VisualElement TargetElement { get; set; }
        bool UseTargetWidth { get; set; }

        /// <summary>
        /// Walks up from the menu's content container through its parents and returns the first
        /// ScrollView it meets, or null if none is found.
        /// </summary>
        public ScrollView ScrollView
        {
            get
            {
                var content = InnerMenu.contentContainer;
                while (content != null)
                {
                    if (content is ScrollView scrollView)
                    {
                        return scrollView;
                    }
                    content = content.parent;
                }
                return null;
            }
        }

        public GenericDropdownMenuWrapper(VisualElement targetElement, bool useTargetWidth = false)
        {
            InnerMenu = new GenericDropdownMenu();
            TargetElement = targetElement;
            UseTargetWidth = useTargetWidth;
        }

        public void DropDown(Rect position)
        {
            InnerMenu.DropDown(position, TargetElement, UseTargetWidth);
        }

        public void Hide(bool giveFocusBack = false)
        {
            // Reached by reflection on a non-public instance method named Hide that takes the
            // focus flag; if GetMethod finds no such method it returns null and the Invoke call
            // throws.
            typeof(GenericDropdownMenu).GetMethod("Hide", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(InnerMenu, new object[] { giveFocusBack });
        }

        public void AddItem(string itemName, bool isChecked, Action action)
        {
            InnerMenu.AddItem(itemName, isChecked, action);
        }

        public void AddItem(string itemName, bool isChecked, Action<object> action, object data)
        {
            InnerMenu.AddItem(itemName, isChecked, action, data);
        }

        public void AddDisabledItem(string itemName, bool isChecked = false)
        {
            InnerMenu.AddDisabledItem(itemName, isChecked);
        }

        public void AddSeparator(string path = "")
        {
            InnerMenu.AddSeparator(path);
        }
    }
}
