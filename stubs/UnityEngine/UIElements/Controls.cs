// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: the controls
// (TextElement, Label, Button, Image, BaseField<T> with TextField, Toggle, RadioButton and RadioButtonGroup, Foldout,
// GroupBox, Scroller, ScrollView, TemplateContainer). They keep their values and raise ChangeEvent<T> and `clicked`;
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.RegisterCallback(callback);
            return true;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.UnregisterCallback(callback);
            return true;
        }
    }

    public class BindableElement : VisualElement
    {
        public new class UxmlFactory : UxmlFactory<BindableElement, UxmlTraits>
        {
        }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _bindingPath = new UxmlStringAttributeDescription { name = "binding-path" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                if (ve is BindableElement b) b.bindingPath = _bindingPath.GetValueFromBag(bag, cc);
            }
        }

        public string bindingPath { get; set; }
    }

    public class TextElement : BindableElement, INotifyValueChanged<string>
    {
        public new class UxmlFactory : UxmlFactory<TextElement, UxmlTraits>
        {
        }

        public new class UxmlTraits : BindableElement.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _text = new UxmlStringAttributeDescription { name = "text" };
            private readonly UxmlBoolAttributeDescription _richText = new UxmlBoolAttributeDescription { name = "enable-rich-text", defaultValue = true };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var te = (TextElement)ve;
                te.text = _text.GetValueFromBag(bag, cc);
                te.enableRichText = _richText.GetValueFromBag(bag, cc);
            }
        }

        public static readonly string ussClassName = "unity-text-element";

        private string _text = string.Empty;

        public TextElement()
        {
            AddToClassList(ussClassName);
        }

        public virtual string text
        {
            get => _text;
            set => ((INotifyValueChanged<string>)this).value = value;
        }

        public bool enableRichText { get; set; } = true;

        string INotifyValueChanged<string>.value
        {
            get => _text;
            set
            {
                value ??= string.Empty;
                if (_text == value) return;
                var previous = _text;
                _text = value;
                // The change event is built and sent even when the element is not in a panel;
                // Unity's setter sends it only when the element has a panel, and otherwise just
                // stores the text.
                using var evt = ChangeEvent<string>.GetPooled(previous, value);
                evt.target = this;
                SendEvent(evt);
            }
        }

        void INotifyValueChanged<string>.SetValueWithoutNotify(string newValue)
        {
            _text = newValue ?? string.Empty;
        }

        private static readonly Regex s_LinkTag = new Regex("<link=(?:\"(?<id>[^\"]*)\"|(?<id>[^>]*))>(?<text>.*?)</link>", RegexOptions.Singleline);
        private static readonly Regex s_AnyTag = new Regex("<[^>]*>");

        /// <summary>
        /// Pointer events on rich text with a link tag raise the matching link-tag event. No text is laid out, so the
        /// pointer counts as over the link only when the text holds exactly one.
        /// </summary>
        protected override void ExecuteDefaultActionAtTarget(EventBase evt)
        {
            base.ExecuteDefaultActionAtTarget(evt);
            if (!enableRichText || !(evt is IPointerEvent pointer)) return;
            var matches = s_LinkTag.Matches(_text ?? string.Empty);
            if (matches.Count != 1) return;
            var id = matches[0].Groups["id"].Value;
            var linkText = s_AnyTag.Replace(matches[0].Groups["text"].Value, string.Empty);
            EventBase linkEvent = evt switch
            {
                PointerDownEvent _ => Experimental.PointerDownLinkTagEvent.GetPooled(pointer, id, linkText),
                PointerUpEvent _ => Experimental.PointerUpLinkTagEvent.GetPooled(pointer, id, linkText),
                PointerMoveEvent _ => Experimental.PointerMoveLinkTagEvent.GetPooled(pointer, id, linkText),
                PointerEnterEvent _ => Experimental.PointerOverLinkTagEvent.GetPooled(pointer, id, linkText),
                PointerLeaveEvent _ => Experimental.PointerOutLinkTagEvent.GetPooled(pointer, id, linkText),
                _ => null
            };
            if (linkEvent == null) return;
            using (linkEvent)
            {
                linkEvent.target = this;
                SendEvent(linkEvent);
            }
        }
    }

    public class Label : TextElement
    {
        public new class UxmlFactory : UxmlFactory<Label, UxmlTraits>
        {
        }

        public new class UxmlTraits : TextElement.UxmlTraits
        {
        }

        public new static readonly string ussClassName = "unity-label";

        public Label() : this(string.Empty)
        {
        }

        public Label(string text)
        {
            AddToClassList(ussClassName);
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public new class UxmlFactory : UxmlFactory<Button, UxmlTraits>
        {
        }

        public new class UxmlTraits : TextElement.UxmlTraits
        {
        }

        public new static readonly string ussClassName = "unity-button";

        private Clickable _clickable;

        public Button() : this(null)
        {
        }

        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        public Clickable clickable
        {
            get => _clickable;
            set
            {
                if (_clickable != null && _clickable.target == this) this.RemoveManipulator(_clickable);
                _clickable = value;
                if (_clickable != null) this.AddManipulator(_clickable);
            }
        }

        public event Action clicked
        {
            add
            {
                if (_clickable == null) clickable = new Clickable(value);
                else _clickable.clicked += value;
            }
            remove
            {
                if (_clickable != null) _clickable.clicked -= value;
            }
        }
    }

    public class Image : VisualElement
    {
        public new class UxmlFactory : UxmlFactory<Image, UxmlTraits>
        {
        }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
        }

        public static readonly string ussClassName = "unity-image";

        public Image()
        {
            AddToClassList(ussClassName);
        }

        public Texture image { get; set; }
        public Sprite sprite { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
    }

    public class TemplateContainer : BindableElement
    {
        public new class UxmlFactory : UxmlFactory<TemplateContainer, UxmlTraits>
        {
        }

        public new class UxmlTraits : BindableElement.UxmlTraits
        {
        }

        private VisualElement _contentContainer;

        public TemplateContainer() : this(null)
        {
        }

        public TemplateContainer(string templateId)
        {
            this.templateId = templateId;
            _contentContainer = this;
        }

        public string templateId { get; }
        public override VisualElement contentContainer => _contentContainer;

        internal void SetContentContainer(VisualElement content) => _contentContainer = content;
    }

    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>, IBaseFieldLabel
    {
        public new class UxmlTraits : BindableElement.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _label = new UxmlStringAttributeDescription { name = "label" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((BaseField<TValueType>)ve).label = _label.GetValueFromBag(bag, cc);
            }
        }

        public static readonly string ussClassName = "unity-base-field";
        public static readonly string labelUssClassName = ussClassName + "__label";
        public static readonly string inputUssClassName = ussClassName + "__input";

        private TValueType _value;
        private readonly VisualElement _visualInput;

        protected BaseField(string label, VisualElement visualInput)
        {
            AddToClassList(ussClassName);
            focusable = true;
            labelElement = new Label { name = "unity-label" };
            labelElement.AddToClassList(labelUssClassName);
            hierarchy.Add(labelElement);
            this.label = label;
            _visualInput = visualInput ?? new VisualElement();
            _visualInput.AddToClassList(inputUssClassName);
            hierarchy.Add(_visualInput);
        }

        public Label labelElement { get; }

        protected VisualElement visualInput => _visualInput;

        public string label
        {
            get => labelElement.text;
            set
            {
                labelElement.text = value;
                // An empty label is only hidden through display and stays in the hierarchy; Unity
                // removes the label element from the field when the label is empty and inserts it
                // again when text is set.
                labelElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }

        public virtual TValueType value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(_value, value)) return;
                var previous = _value;
                SetValueWithoutNotify(value);
                // As in TextElement, the event is sent even when the field has no panel; Unity's
                // BaseField sends it only when the field is in a panel, and otherwise just stores
                // the value.
                using var evt = ChangeEvent<TValueType>.GetPooled(previous, _value);
                evt.target = this;
                SendEvent(evt);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue)
        {
            _value = newValue;
        }

        protected TValueType rawValue
        {
            get => _value;
            set => _value = value;
        }

        void IBaseFieldLabel.SetLabel(string text) => label = text;
    }

    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        public new class UxmlTraits : BaseField<TValueType>.UxmlTraits
        {
            private readonly UxmlIntAttributeDescription _maxLength = new UxmlIntAttributeDescription { name = "max-length", defaultValue = -1 };
            private readonly UxmlBoolAttributeDescription _readOnly = new UxmlBoolAttributeDescription { name = "readonly" };
            private readonly UxmlBoolAttributeDescription _delayed = new UxmlBoolAttributeDescription { name = "is-delayed" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var field = (TextInputBaseField<TValueType>)ve;
                field.maxLength = _maxLength.GetValueFromBag(bag, cc);
                field.isReadOnly = _readOnly.GetValueFromBag(bag, cc);
                field.isDelayed = _delayed.GetValueFromBag(bag, cc);
            }
        }

        protected TextInputBaseField(string label) : base(label, new VisualElement { name = "unity-text-input" })
        {
        }

        public int maxLength { get; set; } = -1;
        public bool isReadOnly { get; set; }
        public bool isDelayed { get; set; }
        public abstract string text { get; set; }
    }

    public class TextField : TextInputBaseField<string>
    {
        public new class UxmlFactory : UxmlFactory<TextField, UxmlTraits>
        {
        }

        public new class UxmlTraits : TextInputBaseField<string>.UxmlTraits
        {
            private readonly UxmlBoolAttributeDescription _multiline = new UxmlBoolAttributeDescription { name = "multiline" };
            private readonly UxmlStringAttributeDescription _value = new UxmlStringAttributeDescription { name = "value" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var field = (TextField)ve;
                field.multiline = _multiline.GetValueFromBag(bag, cc);
                var text = _value.GetValueFromBag(bag, cc);
                if (!bag.TryGetAttributeValue("value", out _)) text = bag.TryGetAttributeValue("text", out var t) ? t : string.Empty;
                field.SetValueWithoutNotify(text);
            }
        }

        public new static readonly string ussClassName = "unity-text-field";

        public TextField() : this(null)
        {
        }

        public TextField(string label) : base(label)
        {
            AddToClassList(ussClassName);
            SetValueWithoutNotify(string.Empty);
        }

        public bool multiline { get; set; }

        public override string text
        {
            get => value;
            set => this.value = value;
        }

        /// <summary>Keeps the text within maxLength, as typing would.</summary>
        public override void SetValueWithoutNotify(string newValue)
        {
            newValue ??= string.Empty;
            if (maxLength >= 0 && newValue.Length > maxLength) newValue = newValue.Substring(0, maxLength);
            base.SetValueWithoutNotify(newValue);
        }

        public override string value
        {
            get => base.value;
            set => base.value = value ?? string.Empty;
        }

        private string _pendingText;

        /// <summary>
        /// Typing into the focused field: a character is added at the end, Backspace removes the last one. A delayed
        /// field keeps the typed text until Return or losing focus, then sets its value.
        /// </summary>
        protected override void ExecuteDefaultActionAtTarget(EventBase evt)
        {
            base.ExecuteDefaultActionAtTarget(evt);
            if (evt is FocusOutEvent)
            {
                CommitPending();
                return;
            }
            if (!(evt is KeyDownEvent key) || isReadOnly) return;
            var current = _pendingText ?? value;
            string edited;
            if (key.keyCode == KeyCode.Backspace)
            {
                if (current.Length == 0) return;
                edited = current.Substring(0, current.Length - 1);
            }
            else if ((key.keyCode == KeyCode.Return || key.keyCode == KeyCode.KeypadEnter) && !multiline)
            {
                CommitPending();
                return;
            }
            else if (key.character != '\0' && (!char.IsControl(key.character) || (multiline && key.character == '\n')) && !key.ctrlKey && !key.commandKey)
            {
                if (maxLength >= 0 && current.Length >= maxLength) return;
                edited = current + key.character;
            }
            else
            {
                return;
            }
            if (isDelayed) _pendingText = edited;
            else value = edited;
        }

        private void CommitPending()
        {
            if (_pendingText == null) return;
            var text = _pendingText;
            _pendingText = null;
            value = text;
        }
    }

    public abstract class BaseBoolField : BaseField<bool>
    {
        private readonly Clickable _clickable;

        protected BaseBoolField(string label) : base(label, new VisualElement())
        {
            _clickable = new Clickable(ToggleValue);
            this.AddManipulator(_clickable);
        }

        /// <summary>
        /// Only the string is stored here, and no element shows it; in Unity, setting text adds a
        /// Label to the toggle's input to display it.
        /// </summary>
        public string text { get; set; }

        /// <summary>A click on the field flips its value.</summary>
        protected virtual void ToggleValue()
        {
            value = !value;
        }
    }

    public class Toggle : BaseBoolField
    {
        public new class UxmlFactory : UxmlFactory<Toggle, UxmlTraits>
        {
        }

        public new class UxmlTraits : BaseField<bool>.UxmlTraits
        {
            private readonly UxmlBoolAttributeDescription _value = new UxmlBoolAttributeDescription { name = "value" };
            private readonly UxmlStringAttributeDescription _text = new UxmlStringAttributeDescription { name = "text" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var toggle = (Toggle)ve;
                toggle.SetValueWithoutNotify(_value.GetValueFromBag(bag, cc));
                toggle.text = _text.GetValueFromBag(bag, cc);
            }
        }

        public new static readonly string ussClassName = "unity-toggle";

        public Toggle() : this(null)
        {
        }

        public Toggle(string label) : base(label)
        {
            AddToClassList(ussClassName);
        }
    }

    public class RadioButton : BaseBoolField
    {
        public new class UxmlFactory : UxmlFactory<RadioButton, UxmlTraits>
        {
        }

        public new class UxmlTraits : BaseField<bool>.UxmlTraits
        {
            private readonly UxmlBoolAttributeDescription _value = new UxmlBoolAttributeDescription { name = "value" };
            private readonly UxmlStringAttributeDescription _text = new UxmlStringAttributeDescription { name = "text" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var radio = (RadioButton)ve;
                radio.SetValueWithoutNotify(_value.GetValueFromBag(bag, cc));
                radio.text = _text.GetValueFromBag(bag, cc);
            }
        }

        public new static readonly string ussClassName = "unity-radio-button";

        public RadioButton() : this(null)
        {
        }

        public RadioButton(string label) : base(label)
        {
            AddToClassList(ussClassName);
        }

        /// <summary>A click only selects: a selected radio button stays selected.</summary>
        protected override void ToggleValue()
        {
            if (!value) value = true;
        }

        /// <summary>Selecting one radio button clears the others of its group (the nearest group box above it).</summary>
        public override bool value
        {
            get => base.value;
            set
            {
                base.value = value;
                if (value) UncheckOthers();
            }
        }

        private void UncheckOthers()
        {
            var group = GetFirstAncestorOfType<IGroupBox>() as VisualElement;
            if (group == null) return;
            foreach (var other in group.Query<RadioButton>().ToList())
            {
                if (other != this && other.value && (other.GetFirstAncestorOfType<IGroupBox>() as VisualElement) == group) other.value = false;
            }
            (group as RadioButtonGroup)?.OnButtonSelected(this);
        }
    }

    public interface IGroupBox
    {
    }

    public class GroupBox : BindableElement, IGroupBox
    {
        public new class UxmlFactory : UxmlFactory<GroupBox, UxmlTraits>
        {
        }

        public new class UxmlTraits : BindableElement.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _text = new UxmlStringAttributeDescription { name = "text" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((GroupBox)ve).text = _text.GetValueFromBag(bag, cc);
            }
        }

        public static readonly string ussClassName = "unity-group-box";

        public GroupBox() : this(null)
        {
        }

        public GroupBox(string text)
        {
            AddToClassList(ussClassName);
            this.text = text;
        }

        public string text { get; set; }
    }

    /// <summary>A group of radio buttons; its value is the index of the selected one (-1 for none).</summary>
    public class RadioButtonGroup : BaseField<int>, IGroupBox
    {
        public new class UxmlFactory : UxmlFactory<RadioButtonGroup, UxmlTraits>
        {
        }

        public new class UxmlTraits : BaseField<int>.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _choices = new UxmlStringAttributeDescription { name = "choices" };
            private readonly UxmlIntAttributeDescription _value = new UxmlIntAttributeDescription { name = "value", defaultValue = -1 };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var group = (RadioButtonGroup)ve;
                var choices = _choices.GetValueFromBag(bag, cc);
                if (!string.IsNullOrEmpty(choices)) group.choices = choices.Split(',').Select(c => c.Trim()).ToList();
                group.SetValueWithoutNotify(_value.GetValueFromBag(bag, cc));
            }
        }

        public new static readonly string ussClassName = "unity-radio-button-group";

        private readonly VisualElement _container;
        private List<string> _choices = new List<string>();
        private bool _syncing;

        public RadioButtonGroup() : this(null)
        {
        }

        public RadioButtonGroup(string label, List<string> radioButtonChoices = null) : base(label, null)
        {
            AddToClassList(ussClassName);
            _container = visualInput;
            rawValue = -1;
            if (radioButtonChoices != null) choices = radioButtonChoices;
        }

        public override VisualElement contentContainer => _container;

        public IEnumerable<string> choices
        {
            get => _choices;
            set
            {
                foreach (var old in _container.Query<RadioButton>(className: choiceButtonClassName).ToList()) old.RemoveFromHierarchy();
                _choices = value?.ToList() ?? new List<string>();
                foreach (var choice in _choices)
                {
                    var button = new RadioButton { text = choice };
                    button.AddToClassList(choiceButtonClassName);
                    _container.Add(button);
                }
                SyncButtons();
            }
        }

        private const string choiceButtonClassName = "unity-radio-button-group__choice";

        private List<RadioButton> Buttons => _container.Query<RadioButton>().ToList().Where(b => b.GetFirstAncestorOfType<IGroupBox>() == this).ToList();

        public override void SetValueWithoutNotify(int newValue)
        {
            base.SetValueWithoutNotify(newValue);
            SyncButtons();
        }

        private void SyncButtons()
        {
            if (_syncing || _container == null) return;
            _syncing = true;
            var buttons = Buttons;
            for (var i = 0; i < buttons.Count; i++) buttons[i].SetValueWithoutNotify(i == rawValue);
            _syncing = false;
        }

        internal void OnButtonSelected(RadioButton button)
        {
            if (_syncing) return;
            var index = Buttons.IndexOf(button);
            if (index >= 0) value = index;
        }
    }

    public class Foldout : BindableElement, INotifyValueChanged<bool>
    {
        public new class UxmlFactory : UxmlFactory<Foldout, UxmlTraits>
        {
        }

        public new class UxmlTraits : BindableElement.UxmlTraits
        {
            private readonly UxmlStringAttributeDescription _text = new UxmlStringAttributeDescription { name = "text" };
            private readonly UxmlBoolAttributeDescription _value = new UxmlBoolAttributeDescription { name = "value", defaultValue = true };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                var foldout = (Foldout)ve;
                foldout.text = _text.GetValueFromBag(bag, cc);
                foldout.SetValueWithoutNotify(_value.GetValueFromBag(bag, cc));
            }
        }

        public static readonly string ussClassName = "unity-foldout";
        public static readonly string contentUssClassName = ussClassName + "__content";

        private readonly VisualElement _content;
        private bool _value = true;

        public Foldout()
        {
            AddToClassList(ussClassName);
            toggle = new Toggle { name = "unity-checkmark" };
            toggle.SetValueWithoutNotify(true);
            toggle.RegisterValueChangedCallback(e =>
            {
                value = e.newValue;
                e.StopPropagation();
            });
            hierarchy.Add(toggle);
            _content = new VisualElement { name = "unity-content" };
            _content.AddToClassList(contentUssClassName);
            hierarchy.Add(_content);
        }

        public Toggle toggle { get; }
        public override VisualElement contentContainer => _content;

        public string text
        {
            get => toggle.text;
            set => toggle.text = value;
        }

        public bool value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                var previous = _value;
                SetValueWithoutNotify(value);
                using var evt = ChangeEvent<bool>.GetPooled(previous, value);
                evt.target = this;
                SendEvent(evt);
            }
        }

        /// <summary>A closed foldout hides its content.</summary>
        public void SetValueWithoutNotify(bool newValue)
        {
            _value = newValue;
            toggle.SetValueWithoutNotify(newValue);
            _content.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    public enum SliderDirection
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class Slider : BaseField<float>
    {
        public new class UxmlFactory : UxmlFactory<Slider, UxmlTraits>
        {
        }

        /// <summary>
        /// This traits class reads no attributes of its own, so low-value, high-value, direction
        /// and value in UXML are ignored; Unity's slider reads them.
        /// </summary>
        public new class UxmlTraits : BaseField<float>.UxmlTraits
        {
        }

        public Slider() : this(null)
        {
        }

        public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal) : base(label, null)
        {
            lowValue = start;
            highValue = end;
            this.direction = direction;
        }

        /// <summary>
        /// Changing a bound here leaves the current value as it is; Unity's slider clamps its value
        /// again when either bound changes, which is why Scroller re-applies its value after
        /// setting a bound.
        /// </summary>
        public float lowValue { get; set; }
        public float highValue { get; set; }
        public SliderDirection direction { get; set; }

        /// <summary>Keeps the value within the slider's range.</summary>
        public override void SetValueWithoutNotify(float newValue)
        {
            var min = Math.Min(lowValue, highValue);
            var max = Math.Max(lowValue, highValue);
            base.SetValueWithoutNotify(Math.Max(min, Math.Min(max, newValue)));
        }

        public override float value
        {
            get => base.value;
            set
            {
                var min = Math.Min(lowValue, highValue);
                var max = Math.Max(lowValue, highValue);
                base.value = Math.Max(min, Math.Min(max, value));
            }
        }
    }

    /// <summary>A scroll bar: a value between lowValue and highValue, reported through valueChanged.</summary>
    public class Scroller : VisualElement
    {
        public new class UxmlFactory : UxmlFactory<Scroller, UxmlTraits>
        {
        }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
        }

        public static readonly string ussClassName = "unity-scroller";

        public Scroller() : this(0f, 0f, null)
        {
        }

        public Scroller(float lowValue, float highValue, Action<float> valueChanged, SliderDirection direction = SliderDirection.Vertical)
        {
            AddToClassList(ussClassName);
            slider = new Slider(null, lowValue, highValue, direction) { name = "unity-slider" };
            slider.RegisterValueChangedCallback(e =>
            {
                this.valueChanged?.Invoke(e.newValue);
                e.StopPropagation();
            });
            hierarchy.Add(slider);
            if (valueChanged != null) this.valueChanged += valueChanged;
        }

        public event Action<float> valueChanged;

        public Slider slider { get; }
        public SliderDirection direction { get => slider.direction; set => slider.direction = value; }

        public float lowValue
        {
            get => slider.lowValue;
            set
            {
                slider.lowValue = value;
                slider.SetValueWithoutNotify(slider.value);
            }
        }

        public float highValue
        {
            get => slider.highValue;
            set
            {
                slider.highValue = value;
                slider.SetValueWithoutNotify(slider.value);
            }
        }

        public float value
        {
            get => slider.value;
            set => slider.value = value;
        }
    }

    public enum ScrollViewMode
    {
        Vertical = 0,
        Horizontal = 1,
        VerticalAndHorizontal = 2
    }

    public enum ScrollerVisibility
    {
        Auto = 0,
        AlwaysVisible = 1,
        Hidden = 2
    }

    /// <summary>
    /// A viewport over a content container. The scroll range is the content's layout size beyond the viewport's;
    /// scrollOffset is kept within it and moves the content.
    /// </summary>
    public class ScrollView : VisualElement
    {
        public enum NestedInteractionKind
        {
            Default = 0,
            StopScrolling = 1,
            ForwardScrolling = 2
        }

        public enum TouchScrollBehavior
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        public new class UxmlFactory : UxmlFactory<ScrollView, UxmlTraits>
        {
        }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            private readonly UxmlEnumAttributeDescription<ScrollViewMode> _mode = new UxmlEnumAttributeDescription<ScrollViewMode> { name = "mode" };

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                ((ScrollView)ve).mode = _mode.GetValueFromBag(bag, cc);
            }
        }

        public static readonly string ussClassName = "unity-scroll-view";

        private readonly VisualElement _content;

        public ScrollView() : this(ScrollViewMode.Vertical)
        {
        }

        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList(ussClassName);
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            hierarchy.Add(contentViewport);
            _content = new VisualElement { name = "unity-content-container" };
            contentViewport.hierarchy.Add(_content);
            horizontalScroller = new Scroller(0f, 0f, v => ApplyOffset(), SliderDirection.Horizontal) { name = "unity-horizontal-scroller" };
            verticalScroller = new Scroller(0f, 0f, v => ApplyOffset(), SliderDirection.Vertical) { name = "unity-vertical-scroller" };
            hierarchy.Add(horizontalScroller);
            hierarchy.Add(verticalScroller);
            _content.RegisterCallback<GeometryChangedEvent>(_ => UpdateRanges());
            contentViewport.RegisterCallback<GeometryChangedEvent>(_ => UpdateRanges());
            // The viewport fills the scroll view and the content takes its width, as the default flex layout does.
            RegisterCallback<GeometryChangedEvent>(evt =>
            {
                if (evt.target != this) return;
                contentViewport.layout = new Rect(0f, 0f, layout.width, layout.height);
                _content.layout = new Rect(_content.layout.x, _content.layout.y, layout.width, _content.layout.height);
            });
            RegisterCallback<WheelEvent>(OnScrollWheel);
            mode = scrollViewMode;
        }

        public VisualElement contentViewport { get; }
        public override VisualElement contentContainer => _content;
        public Scroller horizontalScroller { get; }
        public Scroller verticalScroller { get; }
        /// <summary>
        /// The mode and both visibility settings are only stored: both scrollers always stay in the
        /// hierarchy, and ranges are kept for both axes; in Unity, setting the mode also changes
        /// the view's USS classes, and the visibility settings show or hide the scrollers.
        /// </summary>
        public ScrollViewMode mode { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public float horizontalPageSize { get; set; } = -1f;
        public float verticalPageSize { get; set; } = -1f;
        public float mouseWheelScrollSize { get; set; } = 18f;
        public float scrollDecelerationRate { get; set; } = 0.135f;
        public float elasticity { get; set; } = 0.1f;
        public long elasticAnimationIntervalMs { get; set; } = 16;
        public TouchScrollBehavior touchScrollBehavior { get; set; } = TouchScrollBehavior.Clamped;
        public NestedInteractionKind nestedInteractionKind { get; set; }

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            set
            {
                UpdateRanges();
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
                ApplyOffset();
            }
        }

        /// <summary>Scrolls the least distance that brings the child's rectangle inside the viewport.</summary>
        public void ScrollTo(VisualElement child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (!_content.Contains(child)) throw new ArgumentException("Cannot scroll to a VisualElement that's not a child of the ScrollView content-container.");
            var rect = _content.WorldToLocal(child.worldBound);
            var viewport = contentViewport.layout;
            var offset = scrollOffset;
            if (rect.yMin < offset.y) offset.y = rect.yMin;
            else if (rect.yMax > offset.y + viewport.height) offset.y = rect.yMax - viewport.height;
            if (rect.xMin < offset.x) offset.x = rect.xMin;
            else if (rect.xMax > offset.x + viewport.width) offset.x = rect.xMax - viewport.width;
            scrollOffset = offset;
        }

        private void UpdateRanges()
        {
            horizontalScroller.highValue = Math.Max(0f, _content.layout.width - contentViewport.layout.width);
            verticalScroller.highValue = Math.Max(0f, _content.layout.height - contentViewport.layout.height);
        }

        private void ApplyOffset()
        {
            var t = ((ITransform)_content);
            // The content is moved by the exact offset; Unity rounds the content position to the
            // pixel grid.
            t.position = new Vector3(-horizontalScroller.value, -verticalScroller.value, 0f);
        }

        /// <summary>The wheel handler (the program calls it through reflection): moves the offset by the wheel delta.</summary>
        private void OnScrollWheel(WheelEvent evt)
        {
            var offset = scrollOffset;
            // Only delta.y is used, applied to the one axis the mode selects; Unity also applies
            // delta.x to the horizontal scroller.
            if (mode == ScrollViewMode.Horizontal) offset.x += evt.delta.y * mouseWheelScrollSize;
            else offset.y += evt.delta.y * mouseWheelScrollSize;
            scrollOffset = offset;
            evt.StopPropagation();
        }
    }
}
