/*
 * Holds the four-component arrow position of a callout and raises onDataChanged when it changes.
 * The position is saved as one "CallOutArrowItemData" element with an ArrowPosition attribute of
 * four space-separated numbers. Loading accepts only exactly four parseable values. Clone makes a
 * copy by writing to a temporary XML document and building a new instance from that element.
 */
using System.Xml;
using UnityEngine;
using Script.InstructionMaker.DataV2;

public class Ins_CalloutArrowItemData: Ins_IContentItemData
{
    public delegate void VoidDelegate();

    public VoidDelegate onDataChanged = null;
    public const int MIN_ARROW_THICKNESS = 2;

    private Vector4 m_calloutArrowPosition;

    public void NotifyDataChanged()
    {
        if (this.onDataChanged != null)
        {
            this.onDataChanged();
        }
    }

    #region Constructors

    /// <summary>
    /// The position stays Vector4.zero until it is set or loaded.
    /// </summary>
    public Ins_CalloutArrowItemData(){}

    public Ins_CalloutArrowItemData(Ins_InsData insData, XmlElement xmlElement) : this()
    {
        this.InitWithXml(insData, xmlElement);
    }

    #endregion
    
    public void Reset()
    {
    }
    
    #region Properties

    public Ins_SlotItemData ParentSlotItemData { get; set; }

    public CallOutItemData ParentCalloutItemData { get; set; }

    public Vector4 ArrowPosition
    {
        get { return m_calloutArrowPosition; }
        set
        {
            // Unity's Vector4 == treats nearly equal vectors as equal, so very small changes are
            // dropped without notification.
            if (m_calloutArrowPosition == value)
            {
                return;
            }

            m_calloutArrowPosition = value;
            this.NotifyDataChanged();
        }
    }

    #endregion
    
    #region Public Methods

    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        string arrowPosition = xmlElement.GetAttribute("ArrowPosition");
        if (!string.IsNullOrEmpty(arrowPosition))
        {
            string[] split = arrowPosition.Split(' ');
            if (split.Length == 4)
            {
                // If any of the four values fails to parse, the previous position is kept.
                try
                {
                    this.m_calloutArrowPosition = new Vector4(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]), float.Parse(split[3]));
                }
                catch
                {
                }
            }
        }
    }

    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement newElement = xmlDoc.CreateElement("CallOutArrowItemData");
        parentNode.AppendChild(newElement);
        parentNode = newElement;

        // The components are formatted with the current culture and read back with float.Parse
        // under the current culture.
        newElement.SetAttribute("ArrowPosition", string.Format("{0} {1} {2} {3}", m_calloutArrowPosition.x, m_calloutArrowPosition.y, m_calloutArrowPosition.z, m_calloutArrowPosition.w));
    }
    public Ins_CalloutArrowItemData Clone()
    {
        XmlDocument xmlDoc = new XmlDocument();
        XmlElement xmlElement = xmlDoc.CreateElement("root");
        this.WriteToXml(xmlDoc, xmlElement);
        // FirstChild is the element written just above. Only the position is carried over; the
        // delegate and parent links start unset.
        Ins_CalloutArrowItemData clone = new Ins_CalloutArrowItemData(null, (XmlElement)xmlElement.FirstChild);
        return clone;
    }
    #endregion
}
