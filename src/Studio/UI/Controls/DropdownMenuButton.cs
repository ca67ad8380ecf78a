/*
 * A clickable element showing a text label and an arrow. On each click it builds a dropdown menu
 * and opens it against the button's worldBound. The menu comes from CreateMenuCallback, or from a
 * fixed placeholder menu when the callback is unset or returns null. A text attribute in UXML is
 * routed through UxmlTraits into the inner label.
 */
using System;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Studio.UI.Controls
{
    public class DropdownMenuButton : VisualElement
    {
        /// <summary>
        /// Registers the element with UXML so it can be declared in markup with a text attribute.
        /// </summary>
        public class UxmlFactory : UxmlFactory<DropdownMenuButton, UxmlTraits> { }

        public class UxmlTraits : VisualElement.UxmlTraits
        {
            readonly UxmlStringAttributeDescription _textAttribute = new UxmlStringAttributeDescription { name = "text" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                // The factory creates the element through the parameterless constructor, so the
                // inner label already exists when Text is set here.
                var dropdown = (DropdownMenuButton)ve;

                dropdown.Text = _textAttribute.GetValueFromBag(bag, cc);
            }
        }

        readonly Label _textElement;
        readonly VisualElement _arrowElement;

        const string k_USSClassName = "dropdown-button";
        const string k_TextUSSClassName = k_USSClassName + "__text";
        const string k_ArrowUSSClassName = k_USSClassName + "__arrow";
        const string k_MenuUSSClassName = k_USSClassName + "__menu";

        public string Text
        {
            get => _textElement.text;
            set => _textElement.text = value;
        }

        /// <summary>
        /// The callback runs on every click, so each opening gets a newly built menu.
        /// </summary>
        public Func<IDropdown> CreateMenuCallback { get; set; }

        /// <summary>
        /// UxmlFactory needs a parameterless constructor; this one starts with a null label until
        /// Text is set.
        /// </summary>
        public DropdownMenuButton() : this(null) { }

        public DropdownMenuButton(string label)
        {
            AddToClassList(k_USSClassName);

            _textElement = new Label(label);
            // Both children ignore picking, so pointer hits land on the button itself.
            _textElement.pickingMode = PickingMode.Ignore;
            _textElement.AddToClassList(k_TextUSSClassName);

            _arrowElement = new VisualElement();
            _arrowElement.AddToClassList(k_ArrowUSSClassName);
            _arrowElement.pickingMode = PickingMode.Ignore;

            // Apparently this openly-documented method of adding classes doesn't work,
            // need to call AddToClassList above as well for it to take effect.
            AddToClassList(k_USSClassName);

            Add(_textElement);
            Add(_arrowElement);

            // The click handler is on the button as a whole, which is why the children were made
            // unpickable.
            RegisterCallback<ClickEvent>(OnClick);
        }

        void OnClick(ClickEvent evt)
        {
            ShowMenu();
        }

        IDropdown CreatePlaceholderMenu()
        {
            // Sample menu with plain, disabled and separator entries, all with null actions.
            var menu = new Dropdown.GenericDropdownMenuWrapper(this, false);
            menu.AddDisabledItem("DISABLED", false);
            menu.AddItem("Item 1", false, null);
            menu.AddItem("Item 2", true, null);
            menu.AddSeparator(null);
            menu.AddDisabledItem("Disabled 2", true);
            menu.AddItem("Item 3", false, null);
            menu.AddItem("Item 4", true, null);
            return menu;
        }

        void ShowMenu()
        {
            // The ?? covers both an unset callback and a callback that returns null.
            var menu = CreateMenuCallback?.Invoke() ?? CreatePlaceholderMenu();
            menu.DropDown(worldBound);
        }
    }
}
