// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: style values
// (StyleLength, StyleFloat, StyleColor, StyleEnum<T>, StyleBackground, Length, Translate, Scale, ...), the inline
// style an element keeps and the resolved style computed from it. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword
    {
        Undefined = 0,
        Null = 1,
        Auto = 2,
        None = 3,
        Initial = 4
    }

    public enum LengthUnit
    {
        Pixel = 0,
        Percent = 1
    }

    public enum DisplayStyle
    {
        Flex = 0,
        None = 1
    }

    public enum Visibility
    {
        Visible = 0,
        Hidden = 1
    }

    public enum Position
    {
        Relative = 0,
        Absolute = 1
    }

    public enum FlexDirection
    {
        Column = 0,
        ColumnReverse = 1,
        Row = 2,
        RowReverse = 3
    }

    public enum Align
    {
        Auto = 0,
        FlexStart = 1,
        Center = 2,
        FlexEnd = 3,
        Stretch = 4
    }

    public enum Overflow
    {
        Visible = 0,
        Hidden = 1
    }

    public enum TextOverflow
    {
        Clip = 0,
        Ellipsis = 1
    }

    public enum PickingMode
    {
        Position = 0,
        Ignore = 1
    }

    /// <summary>
    /// The engine declares ScaleMode in the UnityEngine namespace, not in UnityEngine.UIElements.
    /// </summary>
    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    public struct Length : IEquatable<Length>
    {
        public Length(float value) : this(value, LengthUnit.Pixel)
        {
        }

        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);

        public static implicit operator Length(float value) => new Length(value);

        public bool Equals(Length other) => value.Equals(other.value) && unit == other.unit;
        public override bool Equals(object obj) => obj is Length other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)unit;
        public static bool operator ==(Length a, Length b) => a.Equals(b);
        public static bool operator !=(Length a, Length b) => !a.Equals(b);
        public override string ToString() => unit == LengthUnit.Percent ? value + "%" : value + "px";
    }

    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }
        public RenderTexture renderTexture { get; set; }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public static Background FromRenderTexture(RenderTexture rt) => new Background { renderTexture = rt };
        public static Background FromSprite(Sprite s) => new Background { sprite = s };

        public bool Equals(Background other) => ReferenceEquals(texture, other.texture) && ReferenceEquals(sprite, other.sprite) && ReferenceEquals(renderTexture, other.renderTexture);
        public override bool Equals(object obj) => obj is Background other && Equals(other);
        public override int GetHashCode() => (texture?.GetHashCode() ?? 0) ^ (sprite?.GetHashCode() ?? 0) ^ (renderTexture?.GetHashCode() ?? 0);
        public static bool operator ==(Background a, Background b) => a.Equals(b);
        public static bool operator !=(Background a, Background b) => !a.Equals(b);
    }

    public struct Translate : IEquatable<Translate>
    {
        public Translate(Length x, Length y) : this(x, y, 0f)
        {
        }

        public Translate(Length x, Length y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Length x { get; set; }
        public Length y { get; set; }
        public float z { get; set; }

        public static Translate None() => new Translate(0f, 0f, 0f);

        public bool Equals(Translate other) => x == other.x && y == other.y && z.Equals(other.z);
        public override bool Equals(object obj) => obj is Translate other && Equals(other);
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
    }

    public struct Scale : IEquatable<Scale>
    {
        public Scale(Vector2 scale)
        {
            value = new Vector3(scale.x, scale.y, 1f);
        }

        public Scale(Vector3 scale)
        {
            value = scale;
        }

        public Vector3 value { get; set; }

        public static Scale None() => new Scale(Vector3.one);

        public static implicit operator Scale(Vector2 scale) => new Scale(scale);
        public static implicit operator Scale(Vector3 scale) => new Scale(scale);

        public bool Equals(Scale other) => value == other.value;
        public override bool Equals(object obj) => obj is Scale other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
    }

    public interface IStyleValue<T>
    {
        T value { get; set; }
        StyleKeyword keyword { get; set; }
    }

    public struct StyleLength : IStyleValue<Length>, IEquatable<StyleLength>
    {
        public StyleLength(float v) : this(new Length(v))
        {
        }

        /// <summary>Lets a whole number of pixels (new StyleLength(0)) pick this over the keyword overload.</summary>
        public StyleLength(int v) : this(new Length(v))
        {
        }

        public StyleLength(Length v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleLength(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength(keyword);
        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);

        public bool Equals(StyleLength other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleLength other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public static bool operator ==(StyleLength a, StyleLength b) => a.Equals(b);
        public static bool operator !=(StyleLength a, StyleLength b) => !a.Equals(b);
    }

    public struct StyleFloat : IStyleValue<float>, IEquatable<StyleFloat>
    {
        public StyleFloat(float v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleFloat(StyleKeyword keyword)
        {
            value = 0f;
            this.keyword = keyword;
        }

        public float value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleFloat(StyleKeyword keyword) => new StyleFloat(keyword);
        public static implicit operator StyleFloat(float v) => new StyleFloat(v);

        public bool Equals(StyleFloat other) => keyword == other.keyword && value.Equals(other.value);
        public override bool Equals(object obj) => obj is StyleFloat other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public static bool operator ==(StyleFloat a, StyleFloat b) => a.Equals(b);
        public static bool operator !=(StyleFloat a, StyleFloat b) => !a.Equals(b);
    }

    public struct StyleColor : IStyleValue<Color>, IEquatable<StyleColor>
    {
        public StyleColor(Color v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleColor(StyleKeyword keyword)
        {
            value = Color.clear;
            this.keyword = keyword;
        }

        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleColor(StyleKeyword keyword) => new StyleColor(keyword);
        public static implicit operator StyleColor(Color v) => new StyleColor(v);

        public bool Equals(StyleColor other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleColor other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public static bool operator ==(StyleColor a, StyleColor b) => a.Equals(b);
        public static bool operator !=(StyleColor a, StyleColor b) => !a.Equals(b);
    }

    public struct StyleEnum<T> : IStyleValue<T>, IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public StyleEnum(T v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleEnum(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public T value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(keyword);
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);

        public bool Equals(StyleEnum<T> other) => keyword == other.keyword && EqualityComparer<T>.Default.Equals(value, other.value);
        public override bool Equals(object obj) => obj is StyleEnum<T> other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
    }

    public struct StyleBackground : IStyleValue<Background>, IEquatable<StyleBackground>
    {
        public StyleBackground(Background v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v))
        {
        }

        public StyleBackground(Sprite v) : this(Background.FromSprite(v))
        {
        }

        public StyleBackground(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleBackground(StyleKeyword keyword) => new StyleBackground(keyword);
        public static implicit operator StyleBackground(Background v) => new StyleBackground(v);
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);

        public bool Equals(StyleBackground other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleBackground other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public static bool operator ==(StyleBackground a, StyleBackground b) => a.Equals(b);
        public static bool operator !=(StyleBackground a, StyleBackground b) => !a.Equals(b);
    }

    public struct StyleTranslate : IStyleValue<Translate>, IEquatable<StyleTranslate>
    {
        public StyleTranslate(Translate v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleTranslate(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Translate value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleTranslate(StyleKeyword keyword) => new StyleTranslate(keyword);
        public static implicit operator StyleTranslate(Translate v) => new StyleTranslate(v);

        public bool Equals(StyleTranslate other) => keyword == other.keyword && value.Equals(other.value);
        public override bool Equals(object obj) => obj is StyleTranslate other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
    }

    public struct StyleScale : IStyleValue<Scale>, IEquatable<StyleScale>
    {
        public StyleScale(Scale v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleScale(Vector2 v) : this(new Scale(v))
        {
        }

        public StyleScale(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Scale value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleScale(StyleKeyword keyword) => new StyleScale(keyword);
        public static implicit operator StyleScale(Scale v) => new StyleScale(v);
        public static implicit operator StyleScale(Vector2 v) => new StyleScale(v);

        public bool Equals(StyleScale other) => keyword == other.keyword && value.Equals(other.value);
        public override bool Equals(object obj) => obj is StyleScale other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
    }

    /// <summary>
    /// The engine's IStyle has many more properties, such as the other margins and paddings,
    /// borders and fonts; only these exist in this stub.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<TextOverflow> textOverflow { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength flexBasis { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleTranslate translate { get; set; }
        StyleScale scale { get; set; }
    }

    /// <summary>
    /// The engine's IResolvedStyle also gives resolved sizes, positions, colors and more; this stub
    /// has only these six.
    /// </summary>
    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        Visibility visibility { get; }
        float opacity { get; }
        Background backgroundImage { get; }
        Vector3 translate { get; }
        Scale scale { get; }
    }

    /// <summary>The inline style of one element: values set from code, Undefined until set.</summary>
    internal sealed class InlineStyle : IStyle
    {
        private readonly VisualElement _owner;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public InlineStyle(VisualElement owner)
        {
            _owner = owner;
        }

        /// <summary>A value never set reads as keyword Null, as in the engine.</summary>
        private T Get<T>(string name)
        {
            if (_values.TryGetValue(name, out var v)) return (T)v;
            object unset = default(T);
            unset.GetType().GetProperty("keyword").SetValue(unset, StyleKeyword.Null);
            return (T)unset;
        }

        private void Set<T>(string name, T value) where T : struct
        {
            var old = _values.TryGetValue(name, out var v) ? v : null;
            if (old != null && old.Equals(value)) return;
            var keyword = (StyleKeyword)value.GetType().GetProperty("keyword").GetValue(value);
            if (keyword == StyleKeyword.Null) _values.Remove(name);
            else _values[name] = value;
            _owner.OnInlineStyleChanged(name);
        }

        public StyleEnum<DisplayStyle> display { get => Get<StyleEnum<DisplayStyle>>(nameof(display)); set => Set(nameof(display), value); }
        public StyleEnum<Visibility> visibility { get => Get<StyleEnum<Visibility>>(nameof(visibility)); set => Set(nameof(visibility), value); }
        public StyleEnum<Position> position { get => Get<StyleEnum<Position>>(nameof(position)); set => Set(nameof(position), value); }
        public StyleEnum<FlexDirection> flexDirection { get => Get<StyleEnum<FlexDirection>>(nameof(flexDirection)); set => Set(nameof(flexDirection), value); }
        public StyleEnum<Align> alignItems { get => Get<StyleEnum<Align>>(nameof(alignItems)); set => Set(nameof(alignItems), value); }
        public StyleEnum<Overflow> overflow { get => Get<StyleEnum<Overflow>>(nameof(overflow)); set => Set(nameof(overflow), value); }
        public StyleEnum<TextOverflow> textOverflow { get => Get<StyleEnum<TextOverflow>>(nameof(textOverflow)); set => Set(nameof(textOverflow), value); }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => Get<StyleEnum<FontStyle>>(nameof(unityFontStyleAndWeight)); set => Set(nameof(unityFontStyleAndWeight), value); }
        public StyleLength width { get => Get<StyleLength>(nameof(width)); set => Set(nameof(width), value); }
        public StyleLength height { get => Get<StyleLength>(nameof(height)); set => Set(nameof(height), value); }
        public StyleLength left { get => Get<StyleLength>(nameof(left)); set => Set(nameof(left), value); }
        public StyleLength top { get => Get<StyleLength>(nameof(top)); set => Set(nameof(top), value); }
        public StyleLength right { get => Get<StyleLength>(nameof(right)); set => Set(nameof(right), value); }
        public StyleLength bottom { get => Get<StyleLength>(nameof(bottom)); set => Set(nameof(bottom), value); }
        public StyleLength marginRight { get => Get<StyleLength>(nameof(marginRight)); set => Set(nameof(marginRight), value); }
        public StyleLength paddingTop { get => Get<StyleLength>(nameof(paddingTop)); set => Set(nameof(paddingTop), value); }
        public StyleLength paddingBottom { get => Get<StyleLength>(nameof(paddingBottom)); set => Set(nameof(paddingBottom), value); }
        public StyleLength flexBasis { get => Get<StyleLength>(nameof(flexBasis)); set => Set(nameof(flexBasis), value); }
        public StyleFloat flexGrow { get => Get<StyleFloat>(nameof(flexGrow)); set => Set(nameof(flexGrow), value); }
        public StyleFloat flexShrink { get => Get<StyleFloat>(nameof(flexShrink)); set => Set(nameof(flexShrink), value); }
        public StyleFloat opacity { get => Get<StyleFloat>(nameof(opacity)); set => Set(nameof(opacity), value); }
        public StyleColor backgroundColor { get => Get<StyleColor>(nameof(backgroundColor)); set => Set(nameof(backgroundColor), value); }
        public StyleBackground backgroundImage { get => Get<StyleBackground>(nameof(backgroundImage)); set => Set(nameof(backgroundImage), value); }
        public StyleTranslate translate { get => Get<StyleTranslate>(nameof(translate)); set => Set(nameof(translate), value); }
        public StyleScale scale { get => Get<StyleScale>(nameof(scale)); set => Set(nameof(scale), value); }
    }

    /// <summary>The computed style: the inline value where one is set, otherwise the engine's initial value.</summary>
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement _owner;

        public ResolvedStyle(VisualElement owner)
        {
            _owner = owner;
        }

        private IStyle S => _owner.style;

        private static bool IsSet(StyleKeyword k) => k == StyleKeyword.Undefined;

        private static TEnum Enum<TEnum>(StyleEnum<TEnum> v, TEnum initial) where TEnum : struct, IConvertible => IsSet(v.keyword) ? v.value : initial;

        private static float Float(StyleFloat v, float initial) => IsSet(v.keyword) ? v.value : initial;

        private float Pixels(StyleLength v, float reference, float fallback)
        {
            if (!IsSet(v.keyword)) return fallback;
            return v.value.unit == LengthUnit.Percent ? reference * v.value.value / 100f : v.value.value;
        }

        public DisplayStyle display => Enum(S.display, DisplayStyle.Flex);
        public Visibility visibility => IsSet(S.visibility.keyword) ? S.visibility.value : _owner.hierarchy.parent?.resolvedStyle.visibility ?? Visibility.Visible;
        public float opacity => Float(S.opacity, 1f);
        public Background backgroundImage => IsSet(S.backgroundImage.keyword) ? S.backgroundImage.value : default;

        public Vector3 translate
        {
            get
            {
                if (!IsSet(S.translate.keyword)) return Vector3.zero;
                var t = S.translate.value;
                return new Vector3(Pixels(t.x, _owner.layout.width, 0f), Pixels(t.y, _owner.layout.height, 0f), t.z);
            }
        }

        public Scale scale => IsSet(S.scale.keyword) ? S.scale.value : Scale.None();
    }
}
