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

    public enum Wrap
    {
        NoWrap = 0,
        Wrap = 1,
        WrapReverse = 2
    }

    public enum Align
    {
        Auto = 0,
        FlexStart = 1,
        Center = 2,
        FlexEnd = 3,
        Stretch = 4
    }

    public enum Justify
    {
        FlexStart = 0,
        Center = 1,
        FlexEnd = 2,
        SpaceBetween = 3,
        SpaceAround = 4,
        SpaceEvenly = 5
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

    public enum WhiteSpace
    {
        Normal = 0,
        NoWrap = 1
    }

    public enum PickingMode
    {
        Position = 0,
        Ignore = 1
    }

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

        /// <summary>The image the background shows, whichever kind it is.</summary>
        public Object GetSelectedImage()
        {
            if (texture != null) return texture;
            if (sprite != null) return sprite;
            if (renderTexture != null) return renderTexture;
            return null;
        }

        public bool IsEmpty() => GetSelectedImage() == null;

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

    public struct Rotate : IEquatable<Rotate>
    {
        public Rotate(float degrees)
        {
            this.degrees = degrees;
        }

        public float degrees { get; set; }

        public static Rotate None() => new Rotate(0f);

        public bool Equals(Rotate other) => degrees.Equals(other.degrees);
        public override bool Equals(object obj) => obj is Rotate other && Equals(other);
        public override int GetHashCode() => degrees.GetHashCode();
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

    public struct StyleInt : IStyleValue<int>, IEquatable<StyleInt>
    {
        public StyleInt(int v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleInt(StyleKeyword keyword)
        {
            value = 0;
            this.keyword = keyword;
        }

        public int value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleInt(StyleKeyword keyword) => new StyleInt(keyword);
        public static implicit operator StyleInt(int v) => new StyleInt(v);

        public bool Equals(StyleInt other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleInt other && Equals(other);
        public override int GetHashCode() => value ^ (int)keyword;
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

    public struct StyleRotate : IStyleValue<Rotate>, IEquatable<StyleRotate>
    {
        public StyleRotate(Rotate v)
        {
            value = v;
            keyword = StyleKeyword.Undefined;
        }

        public StyleRotate(StyleKeyword keyword)
        {
            value = default;
            this.keyword = keyword;
        }

        public Rotate value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleRotate(StyleKeyword keyword) => new StyleRotate(keyword);
        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);

        public bool Equals(StyleRotate other) => keyword == other.keyword && value.Equals(other.value);
        public override bool Equals(object obj) => obj is StyleRotate other && Equals(other);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleEnum<Align> alignContent { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<TextOverflow> textOverflow { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength flexBasis { get; set; }
        StyleLength fontSize { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleFloat opacity { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleTranslate translate { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
    }

    public interface IResolvedStyle
    {
        DisplayStyle display { get; }
        Visibility visibility { get; }
        Position position { get; }
        FlexDirection flexDirection { get; }
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        float right { get; }
        float bottom { get; }
        float opacity { get; }
        float flexGrow { get; }
        float flexShrink { get; }
        Color color { get; }
        Color backgroundColor { get; }
        Background backgroundImage { get; }
        Vector3 translate { get; }
        Scale scale { get; }
        Rotate rotate { get; }
        FontStyle unityFontStyleAndWeight { get; }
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
        public StyleEnum<Wrap> flexWrap { get => Get<StyleEnum<Wrap>>(nameof(flexWrap)); set => Set(nameof(flexWrap), value); }
        public StyleEnum<Align> alignItems { get => Get<StyleEnum<Align>>(nameof(alignItems)); set => Set(nameof(alignItems), value); }
        public StyleEnum<Align> alignSelf { get => Get<StyleEnum<Align>>(nameof(alignSelf)); set => Set(nameof(alignSelf), value); }
        public StyleEnum<Align> alignContent { get => Get<StyleEnum<Align>>(nameof(alignContent)); set => Set(nameof(alignContent), value); }
        public StyleEnum<Justify> justifyContent { get => Get<StyleEnum<Justify>>(nameof(justifyContent)); set => Set(nameof(justifyContent), value); }
        public StyleEnum<Overflow> overflow { get => Get<StyleEnum<Overflow>>(nameof(overflow)); set => Set(nameof(overflow), value); }
        public StyleEnum<TextOverflow> textOverflow { get => Get<StyleEnum<TextOverflow>>(nameof(textOverflow)); set => Set(nameof(textOverflow), value); }
        public StyleEnum<WhiteSpace> whiteSpace { get => Get<StyleEnum<WhiteSpace>>(nameof(whiteSpace)); set => Set(nameof(whiteSpace), value); }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => Get<StyleEnum<FontStyle>>(nameof(unityFontStyleAndWeight)); set => Set(nameof(unityFontStyleAndWeight), value); }
        public StyleEnum<TextAnchor> unityTextAlign { get => Get<StyleEnum<TextAnchor>>(nameof(unityTextAlign)); set => Set(nameof(unityTextAlign), value); }
        public StyleLength width { get => Get<StyleLength>(nameof(width)); set => Set(nameof(width), value); }
        public StyleLength height { get => Get<StyleLength>(nameof(height)); set => Set(nameof(height), value); }
        public StyleLength minWidth { get => Get<StyleLength>(nameof(minWidth)); set => Set(nameof(minWidth), value); }
        public StyleLength minHeight { get => Get<StyleLength>(nameof(minHeight)); set => Set(nameof(minHeight), value); }
        public StyleLength maxWidth { get => Get<StyleLength>(nameof(maxWidth)); set => Set(nameof(maxWidth), value); }
        public StyleLength maxHeight { get => Get<StyleLength>(nameof(maxHeight)); set => Set(nameof(maxHeight), value); }
        public StyleLength left { get => Get<StyleLength>(nameof(left)); set => Set(nameof(left), value); }
        public StyleLength top { get => Get<StyleLength>(nameof(top)); set => Set(nameof(top), value); }
        public StyleLength right { get => Get<StyleLength>(nameof(right)); set => Set(nameof(right), value); }
        public StyleLength bottom { get => Get<StyleLength>(nameof(bottom)); set => Set(nameof(bottom), value); }
        public StyleLength marginLeft { get => Get<StyleLength>(nameof(marginLeft)); set => Set(nameof(marginLeft), value); }
        public StyleLength marginTop { get => Get<StyleLength>(nameof(marginTop)); set => Set(nameof(marginTop), value); }
        public StyleLength marginRight { get => Get<StyleLength>(nameof(marginRight)); set => Set(nameof(marginRight), value); }
        public StyleLength marginBottom { get => Get<StyleLength>(nameof(marginBottom)); set => Set(nameof(marginBottom), value); }
        public StyleLength paddingLeft { get => Get<StyleLength>(nameof(paddingLeft)); set => Set(nameof(paddingLeft), value); }
        public StyleLength paddingTop { get => Get<StyleLength>(nameof(paddingTop)); set => Set(nameof(paddingTop), value); }
        public StyleLength paddingRight { get => Get<StyleLength>(nameof(paddingRight)); set => Set(nameof(paddingRight), value); }
        public StyleLength paddingBottom { get => Get<StyleLength>(nameof(paddingBottom)); set => Set(nameof(paddingBottom), value); }
        public StyleLength flexBasis { get => Get<StyleLength>(nameof(flexBasis)); set => Set(nameof(flexBasis), value); }
        public StyleLength fontSize { get => Get<StyleLength>(nameof(fontSize)); set => Set(nameof(fontSize), value); }
        public StyleFloat flexGrow { get => Get<StyleFloat>(nameof(flexGrow)); set => Set(nameof(flexGrow), value); }
        public StyleFloat flexShrink { get => Get<StyleFloat>(nameof(flexShrink)); set => Set(nameof(flexShrink), value); }
        public StyleFloat opacity { get => Get<StyleFloat>(nameof(opacity)); set => Set(nameof(opacity), value); }
        public StyleColor color { get => Get<StyleColor>(nameof(color)); set => Set(nameof(color), value); }
        public StyleColor backgroundColor { get => Get<StyleColor>(nameof(backgroundColor)); set => Set(nameof(backgroundColor), value); }
        public StyleColor unityBackgroundImageTintColor { get => Get<StyleColor>(nameof(unityBackgroundImageTintColor)); set => Set(nameof(unityBackgroundImageTintColor), value); }
        public StyleBackground backgroundImage { get => Get<StyleBackground>(nameof(backgroundImage)); set => Set(nameof(backgroundImage), value); }
        public StyleTranslate translate { get => Get<StyleTranslate>(nameof(translate)); set => Set(nameof(translate), value); }
        public StyleScale scale { get => Get<StyleScale>(nameof(scale)); set => Set(nameof(scale), value); }
        public StyleRotate rotate { get => Get<StyleRotate>(nameof(rotate)); set => Set(nameof(rotate), value); }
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

        private Rect ParentRect => _owner.hierarchy.parent?.layout ?? Rect.zero;

        public DisplayStyle display => Enum(S.display, DisplayStyle.Flex);
        public Visibility visibility => IsSet(S.visibility.keyword) ? S.visibility.value : _owner.hierarchy.parent?.resolvedStyle.visibility ?? Visibility.Visible;
        public Position position => Enum(S.position, Position.Relative);
        public FlexDirection flexDirection => Enum(S.flexDirection, FlexDirection.Column);
        public float width => _owner.layout.width;
        public float height => _owner.layout.height;
        public float left => Pixels(S.left, ParentRect.width, float.NaN);
        public float top => Pixels(S.top, ParentRect.height, float.NaN);
        public float right => Pixels(S.right, ParentRect.width, float.NaN);
        public float bottom => Pixels(S.bottom, ParentRect.height, float.NaN);
        public float opacity => Float(S.opacity, 1f);
        public float flexGrow => Float(S.flexGrow, 0f);
        public float flexShrink => Float(S.flexShrink, 1f);
        public Color color => IsSet(S.color.keyword) ? S.color.value : _owner.hierarchy.parent?.resolvedStyle.color ?? Color.black;
        public Color backgroundColor => IsSet(S.backgroundColor.keyword) ? S.backgroundColor.value : Color.clear;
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
        public Rotate rotate => IsSet(S.rotate.keyword) ? S.rotate.value : Rotate.None();
        public FontStyle unityFontStyleAndWeight => IsSet(S.unityFontStyleAndWeight.keyword) ? S.unityFontStyleAndWeight.value : _owner.hierarchy.parent?.resolvedStyle.unityFontStyleAndWeight ?? FontStyle.Normal;
    }
}
