/*
 * Keeps an image item's placement, style and image bytes, filled from an XML element plus the
 * document's image resources and written back as lower-case attributes. Loading assigns most
 * fields directly, but Depth and CachedImageData go through their setters. Floats are saved with
 * the invariant culture and read with the invariant culture first and the current culture second.
 * Saving writes only the image ID, and loading looks the bytes up again under that ID.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Script.InstructionMaker.DataV2;

/// <summary>
/// Image placed on the page; style changes go to onStyleChanged, image bytes to onDataChanged and
/// depth to onComponentDepthChanged.
/// </summary>
public class Ins_ImageItemData : ContentItemDataBase
{
    public const string NodeName = "Image";

    public delegate void VoidDelegate();
    public VoidDelegate onComponentDepthChanged = null;
    public VoidDelegate onDataChanged = null;
    public VoidDelegate onStyleChanged = null;

    /// <summary>
    /// New images start at depth -6.
    /// </summary>
    private int m_Depth = -6;
    /// <summary>
    /// Stored as given by callers rather than derived from other fields; Reset returns it to a zero
    /// rect.
    /// </summary>
    private Rect m_ContentRect = new Rect();

    private bool m_isFliped_H = false;
    private bool m_isFliped_V = false;
    private float m_Rotation = 0f;
    private float m_opacity = 1f;
    /// <summary>
    /// Holds the bytes found under ImageId; while null, WriteToXml emits no element for this item.
    /// </summary>
    private byte[] m_cachedImageData = null;

    #region Constructors

    public Ins_ImageItemData()
    {
        m_ContentRect = new Rect();
    }

    /// <summary>
    /// The parameterless constructor runs first, so the field defaults hold for any attribute the
    /// XML lacks.
    /// </summary>
    public Ins_ImageItemData(Ins_InsData insData, XmlElement xmlElement):this()
    {
        this.InitWithXml(insData, xmlElement);
    }
    
    #endregion

    #region Properties

    public int Depth
    {
        get { return m_Depth; }
        set
        {
            if (m_Depth == value)
            {
                return;
            }

            m_Depth = value;
            // Called after the new value is stored, so a listener reading Depth sees the new
            // depth.
            this.NotifyComponenetDepthChanged();
        }
    }

    public Rect ContentRect
    {
        get { return m_ContentRect; }
        set
        {
            if (m_ContentRect == value)
            {
                return;
            }

            m_ContentRect = value;
            this.NotifyStyleChanged();
        }
    }

    public float Rotation
    {
        get { return m_Rotation; }
        set
        {
            if (m_Rotation == value)
            {
                return;
            }

            m_Rotation = value;
            this.NotifyStyleChanged();
        }
    }

    public bool IsFliped_H
    {
        get { return m_isFliped_H; }
        set
        {
            if (m_isFliped_H == value)
            {
                return;
            }

            m_isFliped_H = value;
            this.NotifyStyleChanged();
        }
    }

    public bool IsFliped_V
    {
        get { return m_isFliped_V; }
        set
        {
            if (m_isFliped_V == value)
            {
                return;
            }

            m_isFliped_V = value;
            this.NotifyStyleChanged();
        }
    }

    public float Opacity
    {
        get { return m_opacity; }
        set
        {
            if ( m_opacity == value)
            {
                return;
            }

            m_opacity = value;
            this.NotifyStyleChanged();
        }
    }

    public string ImageId { get; set; }

    /// <summary>
    /// Null is accepted but logged, since an item without image data is skipped on save.
    /// </summary>
    public byte[] CachedImageData
    {
        get { return m_cachedImageData; }
        set
        {
            // This is a reference comparison: a different array with identical bytes still counts
            // as a change and raises onDataChanged.
            if (m_cachedImageData == value)
            {
                return;
            }
            if (value == null)
            {
                // The exception is only logged; the null is still stored and listeners are still
                // notified.
                Debug.LogException(new Exception($"Setting image data to null on image item data."));
            }
            m_cachedImageData = value;
            this.NotifyDataChanged();
        }
    }

    public Ins_SlotItemData ParentSlotItemData { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Attribute names here are lower case, unlike the arrow item; keep both sides of load and save
    /// in step.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        // The base class reads its own part of the element before the image attributes below.
        base.InitWithXml(xmlElement);

        string[] split;

        // Depth
        int depth;
        if (int.TryParse(xmlElement.GetAttribute("depth"), out depth))
        {
            // Goes through the setter, so a depth event fires only if a listener is already
            // attached and the value differs from -6.
            this.Depth = depth;
        }

        // Rect
        split = xmlElement.GetAttribute("rect").Split(' ');
        if (split.Length == 4)
        {
            // Each part goes through ParseFloat, so a part that neither culture can read throws
            // and aborts the load.
            m_ContentRect = new Rect(ParseFloat(split[0]), ParseFloat(split[1]), ParseFloat(split[2]), ParseFloat(split[3]));
        }

        // Rotation
        float valueF;
        if (TryParseFloat(xmlElement.GetAttribute("rotation"), out valueF))
        {
            m_Rotation = valueF;
        }

        // Fliped
        bool valueB;
        if (bool.TryParse(xmlElement.GetAttribute("fliped_H"), out valueB))
        {
            // bool.TryParse ignores case, so "True" from WriteToXml reads back; a missing
            // attribute keeps false.
            m_isFliped_H = valueB;
        }
        if (bool.TryParse(xmlElement.GetAttribute("fliped_V"), out valueB))
        {
            m_isFliped_V = valueB;
        }
        
        //rotation
        if (TryParseFloat(xmlElement.GetAttribute("rotation"), out valueF))
        {
            m_Rotation = valueF;
        }
        
        // Opacity
        if( TryParseFloat(xmlElement.GetAttribute("opacity"), out valueF))
        {
            m_opacity = valueF;
        }

        // imagePath
        this.ImageId = xmlElement.GetAttribute("imagePath");
        
        // insData must not be null here, because its image resource collection is read without a
        // check.
        byte[] imageData;
        // The bytes are looked up by ID in the document's image resources; a missing ID is logged
        // and leaves the cache empty.
        if (insData.ImageResourceCollection.TryGetImageData(this.ImageId, out imageData))
        {
            // Uses the setter, so onDataChanged fires when the bytes differ from those already
            // cached.
            this.CachedImageData = imageData;
        }
        else
        {
            Debug.LogException(new Exception($"Image data for ID {this.ImageId} not found in the image resource dictionary."));
        }
    }

    /// <summary>
    /// Items with no image data write nothing, so they disappear on the next load.
    /// </summary>
    public override void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // Returns before creating anything, so the parent node gets no Image child for this item.
        if (CachedImageData == null)
        {
            return;
        }
        
        XmlElement element;

        element = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(element);

        element.SetAttribute("GUID", this.GUID.ToString());
        element.SetAttribute("ParentGUID", this.ParentGUID.ToString());
        element.SetAttribute("depth", this.Depth.ToString());
        // Invariant formatting writes dots, e.g. 12.5, which ParseFloat's first attempt reads in
        // any locale.
        element.SetAttribute("rect", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", this.ContentRect.x, this.ContentRect.y, this.ContentRect.width, this.ContentRect.height));
        element.SetAttribute("rotation", this.Rotation.ToString(CultureInfo.InvariantCulture));
        element.SetAttribute("fliped_H", this.IsFliped_H.ToString());
        element.SetAttribute("fliped_V", this.IsFliped_V.ToString());
        element.SetAttribute("opacity", this.Opacity.ToString(CultureInfo.InvariantCulture));
        // Only the ID is saved; InitWithXml uses it to fetch the bytes from the image resource
        // collection.
        element.SetAttribute("imagePath", this.ImageId);
    }

    /// <summary>
    /// Resets style only; image ID, data and depth are kept.
    /// </summary>
    public void Reset()
    {
        // Fields are set directly so the whole reset raises one style event instead of one per
        // property.
        m_opacity = 1f;
        m_isFliped_H = m_isFliped_V = false;
        m_Rotation = 0;
        m_ContentRect = new Rect();

        this.NotifyStyleChanged();
    }

    public void NotifyDataChanged()
    {
        if (this.onDataChanged != null)
        {
            this.onDataChanged();
        }
    }

    public void NotifyComponenetDepthChanged()
    {
        if (this.onComponentDepthChanged != null)
        {
            this.onComponentDepthChanged();
        }
    }

    public void NotifyStyleChanged()
    {
        if (this.onStyleChanged != null)
        {
            this.onStyleChanged();
        }
    }

    /// <summary>
    /// Clone shares the same byte array as the source and is one depth higher.
    /// </summary>
    public Ins_ImageItemData Clone()
    {
        // The object initializer writes private fields after the default constructor, so no events
        // fire, and the clone starts with no listeners and no ParentSlotItemData.
        Ins_ImageItemData clone = new Ins_ImageItemData()
        {
            ImageId = ImageId,
            m_cachedImageData = m_cachedImageData,
            m_ContentRect = m_ContentRect,
            m_Rotation = m_Rotation,
            m_isFliped_H = m_isFliped_H,
            m_isFliped_V =  m_isFliped_V,
            m_opacity = m_opacity,
            m_Depth = m_Depth + 1
        };
        return clone;
    }

    private static bool TryParseFloat(string s, out float value)
    {
        // NumberStyles.Float does not allow a comma, so "1,5" fails the invariant attempt and is
        // retried with the current culture, where a comma-decimal locale gives 1.5.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            || float.TryParse(s, out value);
    }

    private static float ParseFloat(string s)
    {
        float value;
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        // Reached only when the invariant attempt fails; this throws if the current culture cannot
        // read the text either.
        return float.Parse(s);
    }

    #endregion
}
