/*
 * A data model for an arrow drawn as a polyline. It holds the points, start and end head styles,
 * colour, thickness, rotation, depth and visibility. Each setter ignores an unchanged value and
 * otherwise fires onDataChanged, except Depth, which fires onComponentDepthChanged instead.
 * ContentRect is the bounding box of the points. It is recomputed whenever the points change
 * through the setter, ReplacePoint, MovePoint or loading. The data is saved as attributes of an
 * "Arrow" element and read back through the XML constructor. Clone copies the drawing fields into
 * a new instance one depth step higher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Script.InstructionMaker.DataV2;

public class Ins_ArrowItemData : ContentItemDataBase
{
    /// <summary>
    /// This is the element name WriteToXml creates for each arrow.
    /// </summary>
    public const string NodeName = "Arrow";


    public delegate void VoidDelegate();
    public VoidDelegate onDataChanged = null;
    /// <summary>
    /// Depth changes raise only this delegate, so a listener on onDataChanged alone misses
    /// reordering.
    /// </summary>
    public VoidDelegate onComponentDepthChanged = null;

    /// <summary>
    /// The list starts empty. Only the parameterless constructor adds default points.
    /// </summary>
    private List<Vector2> m_pointList = new List<Vector2>();

    private Rect m_ContentRect = new Rect();
    private float m_rotation = 0;
    private Ins_StyleHelper.ArrowStyleT m_startStyle = Ins_StyleHelper.ArrowStyleT.NoHeads;
    private Ins_StyleHelper.ArrowStyleT m_endStyle = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
    private Color m_color = Color.black;
    private int m_thickness = 4;

    /// <summary>
    /// The default depth is -40. Clone raises it by one for the copy.
    /// </summary>
    private int m_Depth = -4 * 10;
    private bool m_IsVisible = true;

    #region Properties

    public Ins_SlotItemData ParentSlotItemData { get; set; }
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

    public int Depth
    {
        get { return m_Depth; }
        set
        {
            // Equal values return early, so assigning the current depth raises no event.
            if (m_Depth == value)
            {
                return;
            }

            m_Depth = value;
            this.NotifyComponenetDepthChanged();
        }
    }

    /// <summary>
    /// ContentRect is read-only from outside. Only RecalcuteContentRect and loading set it.
    /// </summary>
    public Rect ContentRect
    {
        get { return m_ContentRect; }
    }

    public bool IsVisible
    {
        get { return m_IsVisible; }
        set
        {
            if (m_IsVisible == value)
            {
                return;
            }

            m_IsVisible = value;
            this.NotifyDataChanged();
        }
    }

    public float Rotation
    {
        get { return m_rotation; }
        set
        {
            // This is an exact float comparison, so any change, however small, notifies listeners.
            if (m_rotation == value)
            {
                return;
            }

            m_rotation = value;
            this.NotifyDataChanged();
        }
    }

    public Ins_StyleHelper.ArrowStyleT StartStyle
    {
        get { return m_startStyle; }
        set
        {
            if (m_startStyle == value)
            {
                return;
            }

            m_startStyle = value;
            this.NotifyDataChanged();
        }
    }

    public Ins_StyleHelper.ArrowStyleT EndStyle
    {
        get { return m_endStyle; }
        set
        {
            if (m_endStyle == value)
            {
                return;
            }

            m_endStyle = value;
            this.NotifyDataChanged();
        }
    }

    public int Thickness
    {
        get { return m_thickness; }
        set
        {
            if (m_thickness == value)
            {
                return;
            }

            m_thickness = value;
            this.NotifyDataChanged();
        }
    }

    public Color Color
    {
        get { return m_color; }
        set
        {
            if (m_color == value)
            {
                return;
            }

            m_color = value;
            this.NotifyDataChanged();
        }
    }

    public List<Vector2> PointList
    {
        get { return m_pointList; }
        set
        {
            // Assigning the same list object returns without recomputing or notifying, even if its
            // contents were edited in place.
            if (m_pointList == value)
            {
                return;
            }

            // Lists with the same length and element-wise equal points count as unchanged. A
            // different length always counts as a change.
            if (m_pointList.Count == value.Count)
            {
                bool isSame = true;
                for (int i = 0; i < m_pointList.Count; i++)
                {
                    if (!(m_pointList[i].Equals(value[i])))
                    {
                        isSame = false;
                        break;
                    }
                }
                if (isSame)
                {
                    return;
                }
            }

            // The caller's list object is stored itself, not copied. The rect is recomputed before
            // the event, so listeners read an up-to-date ContentRect.
            m_pointList = value;
            this.RecalcuteContentRect();
            this.NotifyDataChanged();
        }
    }

    #endregion

    #region Constructors

    public Ins_ArrowItemData()
    {
        m_ContentRect = new Rect();
        m_startStyle = Ins_StyleHelper.ArrowStyleT.NoHeads;
        m_endStyle = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
        m_color = Color.black;
        m_thickness = 4;

        // The default arrow runs from (-100, 50) to (100, -50), which gives a ContentRect of
        // (-100, -50, 200, 100).
        m_pointList.Add(new Vector2(-100f,50f));
        m_pointList.Add(new Vector2(100f,-50f));

        this.RecalcuteContentRect();
    }

    /// <summary>
    /// Unlike the parameterless constructor, this adds no default points, so the point list holds
    /// only what the XML supplies.
    /// </summary>
    public Ins_ArrowItemData(Ins_InsData insData, XmlElement xmlElement)
    {
        m_ContentRect = new Rect();
        m_startStyle = Ins_StyleHelper.ArrowStyleT.NoHeads;
        m_endStyle = Ins_StyleHelper.ArrowStyleT.TriangleFilled;
        m_color = Color.black;
        m_thickness = 4;

        this.InitWithXml(insData, xmlElement);
    }
    
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        base.InitWithXml(xmlElement);

        string[] split;
        // Depth
        int depth;
        if (int.TryParse(xmlElement.GetAttribute("Depth"), out depth))
        {
            // Depth goes through its property and may raise onComponentDepthChanged. The other
            // fields below are assigned directly and raise nothing.
            this.Depth = depth;
        }
        // m_ContentRect
        split = xmlElement.GetAttribute("Rect").Split(' ');
        if (split.Length == 4)
        {
            m_ContentRect = new Rect(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]), float.Parse(split[3]));
        }
        // Rotation
        float valueF;
        if (float.TryParse(xmlElement.GetAttribute("Rotation"), out valueF))
        {
            m_rotation = valueF;
        }
        // StartStyle
        try
        {
            // Enum.Parse throws on an empty or unknown name. The empty catch then keeps the
            // default style.
            m_startStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), xmlElement.GetAttribute("StartStyle"));
        }
        catch
        {
        }
        // EndStyle
        try
        {
            m_endStyle = (Ins_StyleHelper.ArrowStyleT)System.Enum.Parse(typeof(Ins_StyleHelper.ArrowStyleT), xmlElement.GetAttribute("EndStyle"));
        }
        catch
        {
        }
        // Thickness
        int intValue;
        if (int.TryParse(xmlElement.GetAttribute("Thickness"), out intValue))
        {
            m_thickness = intValue;
        }
        // Color
        split = xmlElement.GetAttribute("Color").Split(' ');
        if (split.Length == 3)
        {
            // Only r, g and b are stored, so the colour is rebuilt with the Color constructor's
            // default alpha of 1.
            m_color = new Color(ParseStoredFloat(split[0]), ParseStoredFloat(split[1]), ParseStoredFloat(split[2]));
        }
        //PointList
        split = xmlElement.GetAttribute("PointList").Split(' ');
        // At least two points are needed; otherwise the list stays as it was. An odd trailing
        // value is dropped by the integer division, so 5 numbers give 2 points.
        if (split.Length >= 4)
        {
            for (int i = 0; i < split.Length / 2; i++)
            {
                Vector2 v2 = new Vector2(ParseStoredFloat(split[i * 2]), ParseStoredFloat(split[i * 2 + 1]));
                // Points are appended to the current list, which is empty when coming from the XML
                // constructor.
                m_pointList.Add(v2);
            }
        }

        this.RecalcuteContentRect();
    }

    public override void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement xmlElement;

        xmlElement = xmlDoc.CreateElement(NodeName);
        parentNode.AppendChild(xmlElement);

        xmlElement.SetAttribute("GUID", this.GUID.ToString());
        xmlElement.SetAttribute("ParentGUID", this.ParentGUID.ToString());
        xmlElement.SetAttribute("Depth", this.Depth.ToString());
        // The rect is written even though reading derives it again from the points.
        xmlElement.SetAttribute("Rect", string.Format("{0} {1} {2} {3}", this.ContentRect.x, this.ContentRect.y, this.ContentRect.width, this.ContentRect.height));
        xmlElement.SetAttribute("Rotation", this.Rotation.ToString());
        xmlElement.SetAttribute("StartStyle", this.StartStyle.ToString());
        xmlElement.SetAttribute("EndStyle", this.EndStyle.ToString());
        xmlElement.SetAttribute("Thickness", this.Thickness.ToString());
        // Alpha is not written, matching the three-value check on read.
        xmlElement.SetAttribute("Color", string.Format("{0} {1} {2}", this.Color.r, this.Color.g, this.Color.b));

        string pointList = "";
        foreach (var point in m_pointList)
        {
            if (pointList.Length > 0)
            {
                pointList += " ";
            }
            // ToString uses the current culture and may produce comma decimals. ParseStoredFloat
            // accepts those on read.
            pointList += point.x.ToString() + " " + point.y.ToString();
        }
        xmlElement.SetAttribute("PointList", pointList);
    }

    #endregion

    /// <summary>
    /// Values are written without group separators, so a comma can only be a decimal separator.
    /// </summary>
    private static float ParseStoredFloat(string text)
    {
        // A comma is treated as a decimal point: "1,25" becomes "1.25" and parses to 1.25 under
        // the invariant culture.
        return float.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private void RecalcuteContentRect()
    {
        // An empty point list gives a zero rect at the origin.
        if (m_pointList.Count == 0)
        {
            m_ContentRect = new Rect();
            return;
        }
        float minX, maxX, minY, maxY;
        minX = maxX = m_pointList[0].x;
        minY = maxY = m_pointList[0].y;
        for (int i = 1; i < m_pointList.Count; i++)
        {
            minX = Mathf.Min(minX, m_pointList[i].x);
            maxX = Mathf.Max(maxX, m_pointList[i].x);
            minY = Mathf.Min(minY, m_pointList[i].y);
            maxY = Mathf.Max(maxY, m_pointList[i].y);
        }
        // The points (-100, 50) and (100, -50) give the rect (-100, -50, 200, 100).
        m_ContentRect = new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    public List<Vector2> CreateShiftedPointList(Vector2 delta)
    {
        List<Vector2> list = new List<Vector2>();
        for (int i = 0; i < m_pointList.Count; i++)
        {
            // This builds a new list and leaves the stored points untouched.
            list.Add(m_pointList[i] + delta);
        }
        return list;
    }

    public void ReplacePoint(int index, Vector2 point)
    {
        // Removing then inserting at the same index replaces the point. An out-of-range index
        // throws ArgumentOutOfRangeException from RemoveAt.
        m_pointList.RemoveAt(index);
        m_pointList.Insert(index, point);

        this.RecalcuteContentRect();
        this.NotifyDataChanged();
    }

    public void MovePoint(int index, Vector2 diff)
    {
        // Vector2 is a struct, so this reads the element, adds diff and writes the result back
        // through the indexer.
        m_pointList[index] += diff;

        this.RecalcuteContentRect();
        this.NotifyDataChanged();
    }

    public void ShiftPoints(Vector2 delta)
    {
        // Going through the setter applies its comparison, so a zero delta produces equal points
        // and raises no event.
        this.PointList = this.CreateShiftedPointList(delta);
    }

    public Ins_ArrowItemData Clone()
    {
        // The initializer runs after the parameterless constructor, so the two default points are
        // replaced by a copy of this list. The visibility, delegates and ParentSlotItemData are
        // not copied, so the clone starts visible with no listeners.
        Ins_ArrowItemData clone = new Ins_ArrowItemData()
        {
            m_ContentRect = m_ContentRect,
            m_rotation = m_rotation,
            m_startStyle = m_startStyle,
            m_endStyle = m_endStyle,
            m_thickness = m_thickness,
            m_color = m_color,
            m_pointList =  new List<Vector2>(m_pointList),
            m_Depth = m_Depth + 1
        };
        return clone;
    }

}
