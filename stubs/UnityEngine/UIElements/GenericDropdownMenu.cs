// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: the generic
// dropdown menu. Its items live in a scroll view; DropDown puts the menu into the target's panel, a click on an
// enabled item runs its action and hides the menu. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class GenericDropdownMenu
    {
        public static readonly string ussClassName = "unity-base-dropdown";
        public static readonly string itemUssClassName = ussClassName + "__item";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string containerInnerUssClassName = ussClassName + "__container-inner";
        public static readonly string checkmarkUssClassName = ussClassName + "__checkmark";
        public static readonly string separatorUssClassName = ussClassName + "__separator";

        private readonly VisualElement _menuContainer;
        private readonly ScrollView _scrollView;
        private readonly List<VisualElement> _items = new List<VisualElement>();
        private VisualElement _targetElement;

        public GenericDropdownMenu()
        {
            _menuContainer = new VisualElement();
            _menuContainer.AddToClassList(ussClassName);
            var outer = new VisualElement();
            _menuContainer.Add(outer);
            _scrollView = new ScrollView();
            _scrollView.AddToClassList(containerInnerUssClassName);
            outer.Add(_scrollView);
            // Only a pointer down on the container itself or a click on an enabled item closes the
            // menu here. The engine's menu also closes when it loses focus and moves through its
            // items with navigation keys, which this stub does not do.
            _menuContainer.RegisterCallback<PointerDownEvent>(OnPointerDownOutside);
        }

        public VisualElement contentContainer => _scrollView.contentContainer;

        internal bool IsShown => _menuContainer.panel != null;

        public void AddItem(string itemName, bool isChecked, Action action)
        {
            var item = CreateItem(itemName, isChecked, true);
            item.RegisterCallback<ClickEvent>(_ =>
            {
                Hide(true);
                action?.Invoke();
            });
        }

        public void AddItem(string itemName, bool isChecked, Action<object> action, object data)
        {
            var item = CreateItem(itemName, isChecked, true);
            item.RegisterCallback<ClickEvent>(_ =>
            {
                Hide(true);
                action?.Invoke(data);
            });
        }

        public void AddDisabledItem(string itemName, bool isChecked)
        {
            CreateItem(itemName, isChecked, false);
        }

        public void AddSeparator(string path)
        {
            var separator = new VisualElement();
            separator.AddToClassList(separatorUssClassName);
            separator.pickingMode = PickingMode.Ignore;
            contentContainer.Add(separator);
        }

        private VisualElement CreateItem(string itemName, bool isChecked, bool isEnabled)
        {
            var item = new VisualElement { name = itemName, userData = itemName };
            item.AddToClassList(itemUssClassName);
            item.SetEnabled(isEnabled);
            var checkmark = new VisualElement();
            checkmark.AddToClassList(checkmarkUssClassName);
            checkmark.style.display = isChecked ? DisplayStyle.Flex : DisplayStyle.None;
            item.Add(checkmark);
            var label = new Label(itemName);
            label.AddToClassList(labelUssClassName);
            item.Add(label);
            contentContainer.Add(item);
            _items.Add(item);
            return item;
        }

        /// <summary>Shows the menu in the target's panel at <paramref name="position"/> (width of the target when asked).</summary>
        public void DropDown(Rect position, VisualElement targetElement = null, bool anchored = false)
        {
            _targetElement = targetElement;
            var root = targetElement?.panel?.visualTree;
            if (root == null)
            {
                Debug.LogError("Could not determine the panel of the dropdown's target element.");
                return;
            }
            _menuContainer.style.position = Position.Absolute;
            _menuContainer.style.left = position.x;
            _menuContainer.style.top = position.yMax;
            if (anchored) _menuContainer.style.width = position.width;
            root.Add(_menuContainer);
            _menuContainer.focusable = true;
            _menuContainer.Focus();
        }

        private void OnPointerDownOutside(PointerDownEvent evt)
        {
            if (evt.target == _menuContainer) Hide(true);
        }

        private void Hide(bool giveFocusBack = false)
        {
            _menuContainer.RemoveFromHierarchy();
            if (giveFocusBack && _targetElement != null && _targetElement.canGrabFocus) _targetElement.Focus();
            _targetElement = null;
        }
    }
}
