/*
 * A color-family button: it holds the family value, label text, tint and sprite name, and calls
 * onSelected with itself when clicked. The sprite and label are found by child name on Start, or
 * earlier through the Text and SpriteName accessors, so a freshly instantiated button can be
 * configured at once.
 */
using Studio.DataModel.Info;
using UnityEngine;

public class ColorPalette_ColorFamily : MonoBehaviour
{
    public delegate void ColorFamilyDelegate(ColorPalette_ColorFamily colorFamily);
    public ColorFamilyDelegate onSelected = null;

    private UISprite sprite;
    private UILabel label;
    private StudioColorFamily colorFamilyT;
    private Color color = Color.clear;

    public string Text
    {
        get
        {
            if (label == null)
            {
                getComponents();
            }
            return label.text;
        }
        set
        {
            if (label == null)
            {
                getComponents();
            }
            label.text = value;
        }
    }

    public StudioColorFamily LDrawColorFamily
    {
        get => colorFamilyT;
        set
        {
            if (colorFamilyT == value)
            {
                return;
            }
            colorFamilyT = value;
        }
    }

    /// <summary>
    /// Unlike Text and SpriteName, this setter does not look up the sprite, so a lookup must have
    /// happened first; assigning the current value returns before touching the sprite.
    /// </summary>
    public Color Color
    {
        get => color;
        set
        {
            if (color == value)
            {
                return;
            }
            color = value;
            sprite.color = color;
        }
    }

    public string SpriteName
    {
        set
        {
            if (sprite == null)
            {
                getComponents();
            }

            sprite.spriteName = value;
        }
    }

    /// <summary>
    /// Only true raises onSelected; false does nothing.
    /// </summary>
    public bool IsSelect
    {
        set
        {
            if (value && onSelected != null)
            {
                onSelected(this);
            }
        }
    }

    public void OnClick()
    {
        IsSelect = true;
    }

    private void getComponents()
    {
        sprite = transform.Find("Sprite").GetComponent<UISprite>();
        label = transform.Find("Label").GetComponent<UILabel>();
    }

    private void Start()
    {
        getComponents();
    }
}
