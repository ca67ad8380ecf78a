// Stand-in for the game engine (UnityEngine.UI): interactive controls. They react to the pointer and
// submit events delivered through ExecuteEvents and raise their UnityEvents; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3,
        }

        private bool _interactable = true;

        /// <summary>
        /// The setter here only stores the flag. When this object is currently selected and is made
        /// non-interactable, Unity's setter also clears the selection and refreshes the visual
        /// state.
        /// </summary>
        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        public Transition transition { get; set; } = Transition.ColorTint;

        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        protected bool IsPressed { get; private set; }

        protected bool IsHighlighted { get; private set; }

        // Interactable unless a parent canvas group turns interaction off.
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            // This loop reads only the first CanvasGroup on each object, and counts it even when
            // that component is disabled. Unity checks every CanvasGroup on the object and skips
            // disabled ones.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable())
            {
                Select();
            }
            IsPressed = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                IsPressed = false;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            IsHighlighted = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            IsHighlighted = false;
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [field: NonSerialized]
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;
        private ToggleGroup _group;

        [field: NonSerialized]
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public Graphic graphic { get; set; }

        /// <summary>
        /// Registration and NotifyToggleOn run here whether or not the toggle is active. Unity
        /// registers with the new group and notifies it only while the toggle is active.
        /// </summary>
        public ToggleGroup group
        {
            get { return _group; }
            set
            {
                _group?.UnregisterToggle(this);
                _group = value;
                _group?.RegisterToggle(this);
                if (_group != null && _isOn)
                {
                    _group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn
        {
            get { return _isOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        /// <summary>
        /// Turning off the last toggle in a group that does not allow all off returns here without
        /// a callback. In Unity the toggle is forced back on and onValueChanged still fires with
        /// true. This stub also notifies the group without Unity's check that the group and the
        /// toggle are active.
        /// </summary>
        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }
            // A group that does not allow all off keeps its last toggle on.
            if (!value && _group != null && !_group.allowSwitchOff && _group.IsOnlyOn(this))
            {
                return;
            }
            _isOn = value;
            if (value)
            {
                _group?.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(_isOn);
            }
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized]
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal bool IsOnlyOn(Toggle toggle)
        {
            foreach (var t in _toggles)
            {
                if (t != toggle && t.isOn)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unity throws an ArgumentException when the toggle is not in the group. This stub has no
        /// such check and just turns the other toggles off.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            var allow = allowSwitchOff;
            allowSwitchOff = true;
            try
            {
                foreach (var t in _toggles.ToArray())
                {
                    if (t != toggle)
                    {
                        if (sendCallback)
                        {
                            t.isOn = false;
                        }
                        else
                        {
                            t.SetIsOnWithoutNotify(false);
                        }
                    }
                }
            }
            finally
            {
                allowSwitchOff = allow;
            }
        }

        public bool AnyTogglesOn()
        {
            return _toggles.Exists(t => t.isOn);
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return _toggles.FindAll(t => t.isOn);
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            var allow = allowSwitchOff;
            allowSwitchOff = true;
            try
            {
                foreach (var t in _toggles.ToArray())
                {
                    if (sendCallback)
                    {
                        t.isOn = false;
                    }
                    else
                    {
                        t.SetIsOnWithoutNotify(false);
                    }
                }
            }
            finally
            {
                allowSwitchOff = allow;
            }
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3,
        }

        private float _value;
        private float _min;
        private float _max = 1f;
        private bool _wholeNumbers;

        [field: NonSerialized]
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public Direction direction { get; set; }

        public RectTransform fillRect { get; set; }

        public RectTransform handleRect { get; set; }

        public float minValue
        {
            get { return _min; }
            set
            {
                _min = value;
                Set(_value, true);
            }
        }

        public float maxValue
        {
            get { return _max; }
            set
            {
                _max = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get { return _wholeNumbers; }
            set
            {
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        public virtual float value
        {
            get { return _wholeNumbers ? (float)Math.Round(_value) : _value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Math.Abs(_max - _min) < 1e-6f ? 0f : (value - _min) / (_max - _min); }
            set { this.value = _min + (_max - _min) * Math.Max(0f, Math.Min(1f, value)); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            var lo = Math.Min(_min, _max);
            var hi = Math.Max(_min, _max);
            var clamped = Math.Max(lo, Math.Min(hi, input));
            if (_wholeNumbers)
            {
                clamped = (float)Math.Round(clamped);
            }
            if (_value == clamped)
            {
                return;
            }
            _value = clamped;
            if (sendCallback)
            {
                onValueChanged.Invoke(clamped);
            }
        }

        /// <summary>
        /// Dragging never changes the value in this stub. Unity moves the value to the pointer's
        /// position along the slider's direction.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
        }
    }

    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9,
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2,
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class EndEditEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;

        [field: NonSerialized]
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        [field: NonSerialized]
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        [field: NonSerialized]
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        public Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public ContentType contentType { get; set; }

        public LineType lineType { get; set; }

        public int characterLimit { get; set; }

        public bool readOnly { get; set; }

        public bool isFocused { get; private set; }

        public bool multiLine => lineType != LineType.SingleLine;

        public string text
        {
            get { return _text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (!multiLine)
            {
                value = value.Replace("\n", string.Empty).Replace("\r", string.Empty).Replace("\0", string.Empty);
            }
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (_text == value)
            {
                return;
            }
            _text = value;
            if (textComponent != null)
            {
                textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', value.Length) : value;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(_text);
            }
        }

        /// <summary>
        /// Focus is set at once here. Unity defers activation to a later update and also requires a
        /// text component with a font.
        /// </summary>
        public void ActivateInputField()
        {
            if (IsInteractable() && !readOnly)
            {
                isFocused = true;
            }
        }

        public void DeactivateInputField()
        {
            if (isFocused)
            {
                isFocused = false;
                onEndEdit.Invoke(_text);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            onSubmit.Invoke(_text);
            DeactivateInputField();
        }
    }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2,
        }

        private Vector2 _normalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public float scrollSensitivity { get; set; } = 1f;

        public bool inertia { get; set; } = true;

        public Vector2 velocity { get; set; }

        [field: NonSerialized]
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return _normalizedPosition; }
            set
            {
                var clamped = new Vector2(Math.Max(0f, Math.Min(1f, value.x)), Math.Max(0f, Math.Min(1f, value.y)));
                if (clamped.x == _normalizedPosition.x && clamped.y == _normalizedPosition.y)
                {
                    return;
                }
                _normalizedPosition = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return _normalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, _normalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return _normalizedPosition.y; }
            set { normalizedPosition = new Vector2(_normalizedPosition.x, value); }
        }

        public void StopMovement()
        {
            velocity = new Vector2(0f, 0f);
        }

        /// <summary>
        /// Here scrolling moves the normalized position by scrollDelta × 0.01 × scrollSensitivity,
        /// whatever the content size; for example, a scrollDelta.y of 10 adds 0.1. Unity instead
        /// moves the content's anchored position by scrollDelta × scrollSensitivity in layout
        /// units.
        /// </summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
            {
                return;
            }
            var d = data.scrollDelta * 0.01f * scrollSensitivity;
            normalizedPosition = new Vector2(
                horizontal ? _normalizedPosition.x + d.x : _normalizedPosition.x,
                vertical ? _normalizedPosition.y + d.y : _normalizedPosition.y);
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }

        public float minWidth { get; set; } = -1f;

        public float minHeight { get; set; } = -1f;

        public float preferredWidth { get; set; } = -1f;

        public float preferredHeight { get; set; } = -1f;

        public float flexibleWidth { get; set; } = -1f;

        public float flexibleHeight { get; set; } = -1f;

        public int layoutPriority { get; set; } = 1;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Both methods are empty, so no layout is ever computed. Unity recalculates the layout of
        /// the given RectTransform and its children.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
