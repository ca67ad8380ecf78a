// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: the UXML
// factories and traits that build an element from a UXML tag and its attributes.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public interface IUxmlAttributes
    {
        bool TryGetAttributeValue(string attributeName, out string value);
    }

    /// <summary>The attributes of one UXML tag.</summary>
    internal sealed class UxmlAttributeBag : IUxmlAttributes
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.Ordinal);

        public void Set(string name, string value) => _values[name] = value;

        public bool TryGetAttributeValue(string attributeName, out string value) => _values.TryGetValue(attributeName, out value);
    }

    public struct CreationContext : IEquatable<CreationContext>
    {
        public static readonly CreationContext Default = new CreationContext();

        internal CreationContext(VisualElement target, VisualTreeAsset visualTreeAsset)
        {
            this.target = target;
            this.visualTreeAsset = visualTreeAsset;
        }

        public VisualElement target { get; }
        public VisualTreeAsset visualTreeAsset { get; }

        public bool Equals(CreationContext other) => target == other.target && visualTreeAsset == other.visualTreeAsset;
        public override bool Equals(object obj) => obj is CreationContext other && Equals(other);
        public override int GetHashCode() => (target?.GetHashCode() ?? 0) ^ (visualTreeAsset?.GetHashCode() ?? 0);
    }

    public abstract class UxmlAttributeDescription
    {
        public string name { get; set; }

        /// <summary>
        /// The creation context is ignored here, unlike Unity, where a value can also come from the
        /// attribute overrides of an enclosing template.
        /// </summary>
        protected bool TryGetValueFromBag(IUxmlAttributes bag, CreationContext cc, out string value)
        {
            value = null;
            if (bag == null) return false;
            return name != null && bag.TryGetAttributeValue(name, out value);
        }
    }

    public abstract class TypedUxmlAttributeDescription<T> : UxmlAttributeDescription
    {
        public T defaultValue { get; set; }

        protected abstract bool TryParse(string text, out T value);

        public T GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
        {
            return TryGetValueFromBag(bag, cc, out var text) && TryParse(text, out var value) ? value : defaultValue;
        }
    }

    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        public UxmlStringAttributeDescription()
        {
            defaultValue = "";
        }

        protected override bool TryParse(string text, out string value)
        {
            value = text;
            return true;
        }
    }

    public class UxmlFloatAttributeDescription : TypedUxmlAttributeDescription<float>
    {
        protected override bool TryParse(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    public class UxmlIntAttributeDescription : TypedUxmlAttributeDescription<int>
    {
        protected override bool TryParse(string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    public class UxmlBoolAttributeDescription : TypedUxmlAttributeDescription<bool>
    {
        protected override bool TryParse(string text, out bool value) => bool.TryParse(text, out value);
    }

    public class UxmlEnumAttributeDescription<T> : TypedUxmlAttributeDescription<T> where T : struct, IConvertible
    {
        /// <summary>Accepts the enum name or its UXML spelling ("picking-mode" style: dashes, any case).</summary>
        protected override bool TryParse(string text, out T value)
        {
            return Enum.TryParse(text?.Replace("-", ""), true, out value);
        }
    }

    public abstract class UxmlTraits
    {

        public virtual void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
        }
    }

    public interface IUxmlFactory
    {
        string uxmlName { get; }
        string uxmlNamespace { get; }
        string uxmlQualifiedName { get; }
        Type uxmlType { get; }
        VisualElement Create(IUxmlAttributes bag, CreationContext cc);
    }

    public class UxmlFactory<TCreatedType, TTraits> : IUxmlFactory where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
        internal TTraits m_Traits = new TTraits();

        public virtual string uxmlName => typeof(TCreatedType).Name;
        public virtual string uxmlNamespace => typeof(TCreatedType).Namespace ?? string.Empty;
        public virtual string uxmlQualifiedName => string.IsNullOrEmpty(uxmlNamespace) ? uxmlName : uxmlNamespace + "." + uxmlName;
        public virtual Type uxmlType => typeof(TCreatedType);

        public virtual VisualElement Create(IUxmlAttributes bag, CreationContext cc)
        {
            var ve = new TCreatedType();
            m_Traits.Init(ve, bag, cc);
            return ve;
        }
    }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits> where TCreatedType : VisualElement, new()
    {
    }
}
