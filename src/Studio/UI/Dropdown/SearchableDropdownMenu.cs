/*
 * Adds a text filter on top of the custom dropdown menu. The search field is built once and placed
 * at the top of each new container's panel on DropDown. Each text change hides the items whose
 * names lack the text, ignoring case, and scrolls back to the top. Once the menu has opened, focus
 * moves to the field in the editor and in desktop players.
 */
using System;
using Studio.UI.Controls;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    using Application = UnityEngine.Application;
    public class SearchableDropdownMenu : CustomDropdownMenu, ISearchableDropdownMenu
    {
        public string SearchTextPlaceholder
        {
            get => SearchField.PlaceholderString;
            set => SearchField.PlaceholderString = value;
        }
        
        public TextFieldWithPlaceholder SearchField { get; }

        public SearchableDropdownMenu(CustomDropdownContainer.Factory containerFactory)
            : base(new VisualElement(), containerFactory)
        {
            SearchField = new TextFieldWithPlaceholder();
            SearchField.RegisterValueChangedCallback(HandleSearchTextChanged);
            SearchField.AddToClassList("custom-dropdown-menu__search-field");
            SearchField.AddToClassList("text-field");
            var icon = new VisualElement();
            icon.AddToClassList("search-field__icon");
            icon.pickingMode = PickingMode.Ignore;
            SearchField.Add(icon);
        }

        public override void DropDown(Rect position)
        {
            base.DropDown(position);
            
            // Inserting at index 0 of the scroll view's parent puts the field before the list,
            // inside the same panel.
            Container.ScrollView.parent.Insert(0, SearchField);
            Container.DropdownContainer.AddToClassList("searchable-dropdown-menu");
        }
        
        void HandleSearchTextChanged(ChangeEvent<string> evt)
        {
            var filteredItemName = SearchField.value;
            foreach (var item in Items)
            {
                // Empty text matches every name, so clearing the field shows all items; "ap" keeps
                // both "Apple" and "Map".
                item.Element.style.display = item.Name.Contains(filteredItemName, StringComparison.OrdinalIgnoreCase) ? DisplayStyle.Flex : DisplayStyle.None;
            }

            Container.ScrollView.scrollOffset = Vector2.zero;
        }

        protected override void HandleFullyOpen(GeometryChangedEvent e)
        {
            base.HandleFullyOpen(e);

            // On any other platform the menu opens without focusing the field.
            if (Application.isEditor ||
                Application.platform == RuntimePlatform.WindowsPlayer ||
                Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.LinuxPlayer)
            {
                SearchField.Focus();
            }
        }
    }
}
