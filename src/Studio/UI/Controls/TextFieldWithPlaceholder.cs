/*
 * A TextField with an added label child that shows PlaceholderString while the field is unfocused
 * and empty. Focus in always hides the label. Focus out shows it only if text is empty. Value
 * changes made while unfocused, such as from code, recompute it; while focused the label is
 * already hidden, so changes are ignored.
 */
using UnityEngine.UIElements;

namespace Studio.UI.Controls
{
    public class TextFieldWithPlaceholder : TextField
    {
        public new class UxmlFactory : UxmlFactory<TextFieldWithPlaceholder, UxmlTraits>
        {
        }

        public new class UxmlTraits : TextField.UxmlTraits
        {
            UxmlStringAttributeDescription _placeholderString = new UxmlStringAttributeDescription
            {
                name = "placeholder-string"
            };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                ((TextFieldWithPlaceholder)ve).PlaceholderString = _placeholderString.GetValueFromBag(bag, cc);
                // The placeholder is applied before base initialisation runs.
                base.Init(ve, bag, cc);
            }
        }

        readonly Label _placeholderLabel;

        string _placeholderString;

        bool _focused;

        public string PlaceholderString
        {
            get => _placeholderString;
            set
            {
                // Skipping an unchanged value avoids rewriting the label text.
                if (_placeholderString == value) return;
                _placeholderString = value;
                _placeholderLabel.text = value;
            }
        }

        public TextFieldWithPlaceholder()
        {
            _placeholderLabel = new Label();
            _placeholderLabel.name = "placeholder-text";
            _placeholderLabel.AddToClassList("text-field__placeholder_text");
            // Until the first focus or change event the label has no inline display set, so it
            // keeps whatever display its style gives it.
            Add(_placeholderLabel);
            RegisterCallback<FocusInEvent>(OnFocusGained);
            RegisterCallback<FocusOutEvent>(OnFocusLost);
            RegisterCallback<ChangeEvent<string>>(OnValueChanged);
        }

        void OnFocusGained(FocusInEvent evt)
        {
            _focused = true;
            _placeholderLabel.style.display = DisplayStyle.None;
        }

        void OnFocusLost(FocusOutEvent evt)
        {
            _focused = false;
            // The label reappears only when leaving an empty field; leaving with any text keeps it
            // hidden.
            _placeholderLabel.style.display = string.IsNullOrEmpty(text) ? DisplayStyle.Flex : DisplayStyle.None;
        }

        void OnValueChanged(ChangeEvent<string> evt)
        {
            // While focused the label is already hidden, so nothing needs recomputing.
            if (_focused) return;
            _placeholderLabel.style.display = string.IsNullOrEmpty(text) ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
