/*
 * Stores where step components are placed around a step item, as one list of element records per
 * corner. Each record gives a component's type, its corner, whether it stacks vertically, its
 * margins and, for free placement, an offset. The static constructor builds a shared default
 * layout from parallel arrays, and replacing that default runs the registered change callbacks.
 * Layouts can be deep-copied, read from XML children named after each corner, and written back in
 * the same shape, with a reference count carried through copies and XML.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections.Generic;

public class Ins_StepItem_LayoutData
{
    public const int DEFAULT_MARGIN_SIZE = 8;
    public static List<EventDelegate> onDefaultLayoutDataChanged = new List<EventDelegate>();

    /// <summary>
    /// Parallel by index with DefaultSnapInCorners: the static constructor reads
    /// DefaultSnapInCorners[i] for each index of this array, so both must keep the same length.
    /// </summary>
    public static Ins_StepItem_ComponentT[] SnappableComponentTypes = new Ins_StepItem_ComponentT[]
    {
        Ins_StepItem_ComponentT.StepNumber,
        Ins_StepItem_ComponentT.PartsList,
        Ins_StepItem_ComponentT.SubModelPreview
    };

    /// <summary>
    /// Index 0 (StepNumber) and 1 (PartsList) both go to LeftTop, in that order, and index 2
    /// (SubModelPreview) goes to RightTop, so the default LeftTop list holds two entries.
    /// </summary>
    public static Ins_StepItem_CornerT[] DefaultSnapInCorners = new Ins_StepItem_CornerT[]
        {
            Ins_StepItem_CornerT.LeftTop,
            Ins_StepItem_CornerT.LeftTop,
            Ins_StepItem_CornerT.RightTop
        };

    static Ins_StepItem_LayoutData s_defaultLayoutData = null;
    public static Ins_StepItem_LayoutData DefaultLayoutData
    {
        get { return s_defaultLayoutData; }
        // The reference check means the callbacks run only when a different instance is assigned;
        // assigning the current one again is a no-op.
        set
        {
            if (s_defaultLayoutData == value)
                return;

            s_defaultLayoutData = value;
            EventDelegate.Execute(onDefaultLayoutDataChanged);
        }
    }

    /// <summary>
    /// Field initializers above run before this body, so the component and corner arrays are filled
    /// when the loop reads them. The default is stored in the field directly, so no change
    /// callbacks fire during type initialization.
    /// </summary>
    static Ins_StepItem_LayoutData()
    {
        s_defaultLayoutData = null;

        bool[] DefaultIsVertical = new bool[] { false, false, false, false };
        Vector2[] DefaultMarginPerComponent = new Vector2[] { new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE),
                                                              new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE),
                                                              new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE),
                                                              new Vector2(DEFAULT_MARGIN_SIZE, DEFAULT_MARGIN_SIZE) };

        Ins_StepItem_LayoutData defaultLayoutData = new Ins_StepItem_LayoutData();
        for (int i = 0; i < SnappableComponentTypes.Length; ++i)
        {
            // GetElemList returns the live list, so adding to it fills the new layout in place.
            List<Ins_StepItem_LayoutElemData> list = defaultLayoutData.GetElemList(DefaultSnapInCorners[i]);
            Ins_StepItem_LayoutElemData elemData = new Ins_StepItem_LayoutElemData();
            elemData.stepComponentType = SnappableComponentTypes[i];
            elemData.snapIn = DefaultSnapInCorners[i];
            elemData.isVertical = DefaultIsVertical[i];
            // The default margin of 8 gives marginX = 8 and marginY = 8.
            elemData.marginX = (int)DefaultMarginPerComponent[i].x;
            elemData.marginY = (int)DefaultMarginPerComponent[i].y;
            list.Add(elemData);
        }

        s_defaultLayoutData = defaultLayoutData;
    }

    /// <summary>
    /// The constructor adds a list for every corner enum value, so indexing by a defined corner in
    /// GetElem, GetElemList and the copy constructor finds a key.
    /// </summary>
    Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> m_elemListPerCorner;

    /// <summary>
    /// Only stored and passed along here: copied by the copy constructor, reset by Clear, and read
    /// from and written to the refCount XML attribute.
    /// </summary>
    int m_refCount = 0;
    public int RefCount
    {
        get { return m_refCount; }
        set { m_refCount = value; }
    }

    public Ins_StepItem_LayoutData()
    {
        m_elemListPerCorner = new Dictionary<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>>();

        var types = Enum.GetValues(typeof(Ins_StepItem_CornerT));
        foreach (Ins_StepItem_CornerT cornerType in types)
        {
            m_elemListPerCorner[cornerType] = new List<Ins_StepItem_LayoutElemData>();
        }
    }

    /// <summary>
    /// this() first creates the empty per-corner lists that the loop indexes into. Each element is
    /// cloned, so later edits to the copy leave the source layout unchanged.
    /// </summary>
    public Ins_StepItem_LayoutData(Ins_StepItem_LayoutData layoutData)
    : this()
    {
        foreach (KeyValuePair<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> pair in layoutData.m_elemListPerCorner)
        {
            for (int i = 0; i < pair.Value.Count; ++i)
            {
                Ins_StepItem_LayoutElemData layoutElemData = new Ins_StepItem_LayoutElemData(pair.Value[i]);
                m_elemListPerCorner[pair.Key].Add(layoutElemData);
            }
        }

        m_refCount = layoutData.m_refCount;
    }

    /// <summary>
    /// this() must run first because InitWithXml appends to the per-corner lists instead of
    /// creating them.
    /// </summary>
    public Ins_StepItem_LayoutData(XmlElement xmlElement)
    : this()
    {
        InitWithXml(xmlElement);
    }

    /// <summary>
    /// Only the lists are emptied and the corner keys stay, so lookups still work after a clear.
    /// </summary>
    public void Clear()
    {
        foreach (KeyValuePair<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> pair in m_elemListPerCorner)
        {
            pair.Value.Clear();
        }

        m_refCount = 0;
    }

    /// <summary>
    /// Returns the first record of that component type in list order, or null when the corner holds
    /// none.
    /// </summary>
    public Ins_StepItem_LayoutElemData GetElem(Ins_StepItem_CornerT cornerType, Ins_StepItem_ComponentT componentType)
    {
        List<Ins_StepItem_LayoutElemData> list = m_elemListPerCorner[cornerType];
        foreach (Ins_StepItem_LayoutElemData elemData in list)
        {
            if (elemData.stepComponentType == componentType)
                return elemData;
        }

        return null;
    }

    public List<Ins_StepItem_LayoutElemData> GetElemList(Ins_StepItem_CornerT cornerType)
    {
        return m_elemListPerCorner[cornerType];
    }

    public void InitWithXml(XmlElement xmlElem)
    {
        // A missing or empty attribute keeps the current count; int.Parse throws on non-numeric
        // text.
        string refCountStr = xmlElem.GetAttribute("refCount");
        if (!string.IsNullOrEmpty(refCountStr))
            m_refCount = int.Parse(refCountStr);

        var types = Enum.GetValues(typeof(Ins_StepItem_CornerT));
        foreach (Ins_StepItem_CornerT cornerType in types)
        {
            // The corner name is used as an XPath for child elements of that name. A corner is
            // read only when exactly one such child exists; zero or duplicates leave it untouched.
            // Entries are appended, so loading into a layout that already has entries adds to
            // them.
            XmlNodeList cornerNodes = xmlElem.SelectNodes(cornerType.ToString());
            if (cornerNodes.Count == 1)
            {
                XmlElement cornerXMLElem = cornerNodes.Item(0) as XmlElement;
                XmlNodeList layoutElemNodes = cornerXMLElem.SelectNodes("StepCompLayoutElem");
                foreach (object layoutElemNode in layoutElemNodes)
                {
                    // The record's corner comes from its enclosing XML element, not from an
                    // attribute of its own.
                    Ins_StepItem_LayoutElemData elemData = new Ins_StepItem_LayoutElemData(layoutElemNode as XmlElement, cornerType);
                    m_elemListPerCorner[cornerType].Add(elemData);
                }
            }
        }
    }

    /// <summary>
    /// Writes into a new document rooted at DebugXML; the document is neither returned nor stored.
    /// </summary>
    public void WriteToXml()
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement debugElement = xmlDoc.CreateElement("DebugXML");
        xmlDoc.AppendChild(debugElement);
        WriteToXml(xmlDoc, debugElement);
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement layoutElem = xmlDoc.CreateElement("StepCompLayout");
        layoutElem.SetAttribute("refCount", m_refCount.ToString());
        parentNode.AppendChild(layoutElem);

        // One child is written per corner, even for empty lists. InitWithXml looks corners up by
        // name, so their order does not matter on reload.
        foreach (KeyValuePair<Ins_StepItem_CornerT, List<Ins_StepItem_LayoutElemData>> pair in m_elemListPerCorner)
        {
            Ins_StepItem_CornerT cornerType = pair.Key;
            XmlElement cornerElem = xmlDoc.CreateElement(cornerType.ToString());
            layoutElem.AppendChild(cornerElem);

            for (int i = 0; i < pair.Value.Count; ++i)
            {
                pair.Value[i].WriteToXML(xmlDoc, cornerElem);
            }
        }
    }
}

public class Ins_StepItem_LayoutElemData
{
    public Ins_StepItem_ComponentT stepComponentType;
    public Ins_StepItem_CornerT snapIn;
    public bool isVertical;

    public int marginX;
    public int marginY;

    /// <summary>
    /// Serialized only when snapIn is None; snapped records write IsVertical instead.
    /// </summary>
    public Vector2 freeOffset;

    public Ins_StepItem_LayoutElemData()
    {

    }

    public Ins_StepItem_LayoutElemData(Ins_StepItem_LayoutElemData elemData)
    {
        this.stepComponentType = elemData.stepComponentType;
        this.snapIn = elemData.snapIn;
        this.isVertical = elemData.isVertical;
        this.marginX = elemData.marginX;
        this.marginY = elemData.marginY;
        this.freeOffset = elemData.freeOffset;
    }

    public Ins_StepItem_LayoutElemData(XmlElement xmlElem, Ins_StepItem_CornerT snapIn)
    {
        this.snapIn = snapIn;

        // A missing attribute keeps the enum's default value; Enum.Parse throws on a name that is
        // not a component type.
        string attr = xmlElem.GetAttribute("ComponentT");
        if (!string.IsNullOrEmpty(attr))
            stepComponentType = (Ins_StepItem_ComponentT)Enum.Parse(typeof(Ins_StepItem_ComponentT), attr);

        if (snapIn == Ins_StepItem_CornerT.None)
        {
            attr = xmlElem.GetAttribute("FreeOffset");
            if (!string.IsNullOrEmpty(attr))
            {
                // Expects two values separated by one space, e.g. "12.5 -3" gives (12.5, -3). Any
                // other count of parts leaves the offset at zero.
                var strs = attr.Split(' ');
                if (strs.Length == 2)
                {
                    freeOffset.x = float.Parse(strs[0]);
                    freeOffset.y = float.Parse(strs[1]);
                }
            }
        }
        else
        {
            attr = xmlElem.GetAttribute("IsVertical");
            if (!string.IsNullOrEmpty(attr))
                isVertical = bool.Parse(attr);
        }

        attr = xmlElem.GetAttribute("Padding");
        if (!string.IsNullOrEmpty(attr))
        {
            // Same two-part format as FreeOffset but integers, e.g. "8 4" sets marginX 8 and
            // marginY 4.
            var strs = attr.Split(' ');
            if (strs.Length == 2)
            {
                marginX = int.Parse(strs[0]);
                marginY = int.Parse(strs[1]);
            }
        }
    }

    /// <summary>
    /// Mirrors the XML constructor, writing FreeOffset or IsVertical depending on snapIn.
    /// bool.ToString yields "True" or "False", which bool.Parse reads back.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement elemXML = xmlDoc.CreateElement("StepCompLayoutElem");
        parentNode.AppendChild(elemXML);

        elemXML.SetAttribute("ComponentT", stepComponentType.ToString());
        if (snapIn == Ins_StepItem_CornerT.None)
        {
            elemXML.SetAttribute("FreeOffset", string.Format("{0} {1}", freeOffset.x, freeOffset.y));
        }
        else
        {
            elemXML.SetAttribute("IsVertical", isVertical.ToString());
        }
        elemXML.SetAttribute("Padding", string.Format("{0} {1}", marginX, marginY));
    }
}
