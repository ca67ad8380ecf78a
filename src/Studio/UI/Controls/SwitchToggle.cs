/*
 * A Toggle whose own text shows OnText or OffText for its current value. The text is refreshed at
 * construction, when either string changes, on ChangeEvent<bool>, and in SetValueWithoutNotify,
 * which raises no change event. SwitchToggleSmall reuses this and moves the toggle's input and
 * text label into a new Container child so they can be laid out together.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Controls
{
    public class SwitchToggle : Toggle
    {
        public class UxmlTraits : Toggle.UxmlTraits
        {
            readonly UxmlStringAttributeDescription _onText = new()
            {
                name = "on-text", defaultValue = "On"
            };

            readonly UxmlStringAttributeDescription _offText = new()
            {
                name = "off-text", defaultValue = "Off"
            };

            public override void Init(VisualElement element, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(element, bag, cc);

                var toggle = (SwitchToggle)element;

                // Missing attributes fall back to "On" and "Off", matching the field defaults.
                toggle.OnText = _onText.GetValueFromBag(bag, cc);
                toggle.OffText = _offText.GetValueFromBag(bag, cc);
            }
        }

        public class UxmlFactory : UxmlFactory<SwitchToggle, UxmlTraits> { }

        const string k_UssClassName = "switch-toggle";

        public string OnText
        {
            get => _onText;
            set
            {
                _onText = value;
                UpdateText();
            }
        }

        public string OffText
        {
            get => _offText;
            set
            {
                _offText = value;
                UpdateText();
            }
        }

        /// <summary>
        /// These defaults match the UXML defaults, so code-created and markup-created toggles read
        /// the same.
        /// </summary>
        string _onText = "On", _offText = "Off";

        public SwitchToggle()
        {
            AddToClassList(k_UssClassName);
            UpdateText();
            // Value changes made through the value property arrive here and refresh the text.
            RegisterCallback<ChangeEvent<bool>>(_ => UpdateText());
        }

        void UpdateText()
        {
            // If either string is null or empty, the previously shown text stays as it is; for
            // example, setting OffText to "" freezes whatever was displayed.
            if (string.IsNullOrEmpty(_onText) || string.IsNullOrEmpty(_offText)) return;
            text = value ? _onText : _offText;
        }

        /// <summary>
        /// The override is needed because setting the value without notification fires no
        /// ChangeEvent, so the handler above would miss it.
        /// </summary>
        public override void SetValueWithoutNotify(bool newValue)
        {
            base.SetValueWithoutNotify(newValue);
            UpdateText();
        }
    }

    public class SwitchToggleSmall : SwitchToggle
    {
        /// <summary>
        /// This empty subclass reuses the on-text and off-text attributes while keeping a
        /// UxmlTraits type nested in this class for the factory.
        /// </summary>
        public new class UxmlTraits : SwitchToggle.UxmlTraits
        {
        }

        public new class UxmlFactory : UxmlFactory<SwitchToggleSmall, UxmlTraits>
        {
        }

        public SwitchToggleSmall()
        {
            // This runs after the SwitchToggle constructor, which has already set the class and
            // text, so both queried parts are present.
            var container = new VisualElement { name = "Container" };
            Add(container);
            container.AddToClassList("switch-toggle__container");

            // The query returns the first descendant with the built-in toggle input class; the
            // code dereferences it without a null check.
            var input = this.Q<VisualElement>(className: "unity-toggle__input");
            // An auto flex basis lets the input size to its content inside the new container.
            input.style.flexBasis = StyleKeyword.Auto;
            input.parent.Remove(input);
            container.Add(input);

            var label = this.Q<Label>(className: "unity-toggle__text");
            label.parent.Remove(label);
            container.Add(label);
        }
    }
}
