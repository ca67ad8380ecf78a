// Stand-in for the game engine (UnityEngine.UI): canvases and graphics (Image, RawImage, Text).
// They keep their values; nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public Camera worldCamera { get; set; }

        public float planeDistance { get; set; } = 100f;

        public float scaleFactor { get; set; } = 1f;

        public float referencePixelsPerUnit { get; set; } = 100f;

        public bool pixelPerfect { get; set; }

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public int targetDisplay { get; set; }

        public bool isRootCanvas => rootCanvas == this;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        public static event Action willRenderCanvases;

        public static void ForceUpdateCanvases()
        {
            willRenderCanvases?.Invoke();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }

        public int right { get; set; }

        public int top { get; set; }

        public int bottom { get; set; }

        public int horizontal => left + right;

        public int vertical => top + bottom;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2,
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2,
        }

        public ScaleMode uiScaleMode { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public float referencePixelsPerUnit { get; set; } = 100f;

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public ScreenMatchMode screenMatchMode { get; set; }

        public float matchWidthOrHeight { get; set; }

        // The scale the canvas gets for the current screen size, as the scaler computes it.
        internal float EffectiveScale
        {
            get
            {
                // ConstantPhysicalSize falls back to scaleFactor in this stub; Unity derives that
                // mode's scale from the screen DPI.
                if (uiScaleMode != ScaleMode.ScaleWithScreenSize || referenceResolution.x <= 0f || referenceResolution.y <= 0f)
                {
                    return scaleFactor;
                }
                var w = Screen.width / referenceResolution.x;
                var h = Screen.height / referenceResolution.y;
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.Expand:
                        return Math.Min(w, h);
                    case ScreenMatchMode.Shrink:
                        return Math.Max(w, h);
                    default:
                        var logW = Math.Log(w, 2);
                        var logH = Math.Log(h, 2);
                        return (float)Math.Pow(2, logW + (logH - logW) * matchWidthOrHeight);
                }
            }
        }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            // Unity's scaler only acts on a root canvas and also sets its referencePixelsPerUnit;
            // this stub sets scaleFactor on any Canvas on the same object.
            if (canvas != null)
            {
                canvas.scaleFactor = EffectiveScale;
            }
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        private Material _material;

        public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public virtual bool raycastTarget { get; set; } = true;

        public static Material defaultGraphicMaterial { get; } = new Material(Shader.Find("UI/Default"));

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get { return _material != null ? _material : defaultMaterial; }
            set { _material = value; }
        }

        public virtual Material materialForRendering => material;

        public virtual Texture mainTexture => Texture2D.whiteTexture;

        public Canvas canvas => GetComponentInParent<Canvas>();

        public RectTransform rectTransform => transform as RectTransform;

        public int depth => -1;

        /// <summary>
        /// The dirty methods do nothing here since nothing is drawn; in Unity they queue the
        /// graphic for a layout, mesh or material rebuild.
        /// </summary>
        public virtual void SetAllDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        /// <summary>
        /// Unity tweens the CanvasRenderer colour over the duration and leaves color unchanged;
        /// this stub sets color at once and ignores duration and time scale.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = color;
            color = new Color(c.r, c.g, c.b, alpha);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3,
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4,
        }

        private Sprite _overrideSprite;
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get { return _overrideSprite != null ? _overrideSprite : sprite; }
            set { _overrideSprite = value; }
        }

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Math.Max(0f, Math.Min(1f, value)); }
        }

        public bool fillClockwise { get; set; } = true;

        public int fillOrigin { get; set; }

        public bool preserveAspect { get; set; }

        public bool fillCenter { get; set; } = true;

        public float pixelsPerUnitMultiplier { get; set; } = 1f;

        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : base.mainTexture;

        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s != null && rectTransform != null)
            {
                // Unity divides the sprite size by its pixels per unit relative to the canvas
                // reference and sets anchorMax to anchorMin; this stub copies the raw rect size in
                // pixels.
                rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture => texture != null ? texture : base.mainTexture;

        public override void SetNativeSize()
        {
            if (texture != null && rectTransform != null)
            {
                // Unity also sets anchorMax to anchorMin before sizing; this stub only sets
                // sizeDelta.
                rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
            }
        }
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1,
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1,
    }

    public class Text : MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }

        public bool alignByGeometry { get; set; }

        public bool supportRichText { get; set; } = true;

        public bool resizeTextForBestFit { get; set; }

        public int resizeTextMinSize { get; set; } = 10;

        public int resizeTextMaxSize { get; set; } = 40;

        public float lineSpacing { get; set; } = 1f;

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }

        public override Texture mainTexture => base.mainTexture;

        // Width of the widest line with the font's estimated glyph widths.
        public virtual float preferredWidth
        {
            get
            {
                var f = font ?? Font.CreateDynamicFontFromOSFont("Arial", fontSize);
                f.RequestCharactersInTexture(_text, fontSize, fontStyle);
                var widest = 0;
                foreach (var line in _text.Split('\n'))
                {
                    var width = 0;
                    foreach (var c in line)
                    {
                        if (f.GetCharacterInfo(c, out var info, fontSize, fontStyle))
                        {
                            width += info.advance;
                        }
                    }
                    widest = Math.Max(widest, width);
                }
                return widest;
            }
        }

        /// <summary>
        /// A rough height of 1.15 times the font size per line, with no wrapping; Unity measures
        /// lines with the font's own metrics and the wrap settings.
        /// </summary>
        public virtual float preferredHeight => _text.Split('\n').Length * fontSize * 1.15f * lineSpacing;
    }
}
