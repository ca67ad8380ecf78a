/*
 * Represents one slot on a page and the content items in it: a step, colour guides and BOMs. Its
 * edges are indices into the parent page's resize bar list, with -1 meaning the page edge. Width
 * and Height turn the bars' fractional offsets into sizes using the document dimensions. The slot
 * loads from and writes to a "Slot" XML element that carries the indices as attributes and the
 * content as child elements. AddContentData is how items join the list: it sets each item's parent
 * and remembers the step item. Listeners hear of data changes through onDataChanged and of step
 * layout changes through onStepLayoutChanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Script.InstructionMaker.DataV2;
using UnityEngine;
using Object = System.Object;

public class Ins_SlotItemData : GUIDBasedItemDataBase, IXMLWritable, IXMLInitializable
{
    public const String NodeName = "Slot";

    private const string k_RefResizeBarLeftAttributeName = "refResizeBarLeft";
    private const string k_RefResizeBarRightAttributeName = "refResizeBarRight";
    private const string k_RefResizeBarTopAttributeName = "refResizeBarTop";
    private const String k_RefResizeBarBottomAttributeName = "refResizeBarBottom";
    private Ins_StepItem_LayoutData m_stepItem_LayoutData;
    private List<Ins_IContentItemData> m_contentDataList;
    Ins_StepItemData m_stepItemData;

    bool m_userCreatedEmptySlot;

    public event Action onDataChanged;
    public event Action onStepLayoutChanged;
    Ins_InsData m_parentInsData;

    /// <summary>
    /// If nothing was assigned, the first read caches Ins_InsData.Current, and later changes to
    /// Current do not affect this slot.
    /// </summary>
    public Ins_InsData ParentInsData
    {
        get
        {
            if (m_parentInsData == null)
            {
                m_parentInsData = Ins_InsData.Current;
            }
            return m_parentInsData;
        }
        set
        {
            m_parentInsData = value;
        }
    }

    public Ins_PageItemData ParentPageItemData { get; set; }
    public int Width
    {
        get
        {
            // Offsets are fractions of the document width, with a missing bar meaning the edge.
            // Left 0.25, no right bar and width 2000 give (int)(2000 * 0.75) = 1500, truncated.
            // ParentPageItemData must be set even when both indices are -1, because the document
            // width is read through it.
            float left = m_refResizebarIndex_Left == -1 ? 0.0f : this.ParentPageItemData.ResizebarList[this.m_refResizebarIndex_Left].offset;
            float right = m_refResizebarIndex_Right == -1 ? 1.0f : this.ParentPageItemData.ResizebarList[this.m_refResizebarIndex_Right].offset;
            return (int)(this.ParentPageItemData.ParentInsData.DocumentWidth * (right - left));
        }
    }
    public int Height
    {
        get
        {
            // Bottom defaults to 0 and top to 1. With bottom 0.5, no top bar and document height
            // 1000, the result is 500.
            float bottom = m_refResizebarIndex_Bottom == -1 ? 0.0f : this.ParentPageItemData.ResizebarList[this.m_refResizebarIndex_Bottom].offset;
            float top = m_refResizebarIndex_Top == -1 ? 1.0f : this.ParentPageItemData.ResizebarList[this.m_refResizebarIndex_Top].offset;
            return (int)(this.ParentPageItemData.ParentInsData.DocumentHeight * (top - bottom));
        }
    }
    public Ins_StepItem_LayoutData StepItem_LayoutData
    {
        get => m_stepItem_LayoutData;
        set
        {
            // Assigning the same reference raises no event. InitWithXml sets the field directly,
            // so loading raises none either.
            if (StepItem_LayoutData == value) return;

            m_stepItem_LayoutData = value;
            this.onStepLayoutChanged?.Invoke();
        }
    }

    public List<Ins_IContentItemData> ContentDataList => m_contentDataList;
    public Ins_StepItemData StepItemData => m_stepItemData;

    /// <summary>
    /// Order of precedence: the slot's own layout, then the current document's style, then the
    /// default layout when there is no current document.
    /// </summary>
    public Ins_StepItem_LayoutData GetApplyingStepLayoutData()
    {
        if (StepItem_LayoutData != null)
        {
            return StepItem_LayoutData;
        }
        if (Ins_InsData.Current==null)
        {
            return Ins_StepItem_LayoutData.DefaultLayoutData;
        }
        return Ins_InsData.Current.StyleData.StepItemLayoutData;
    }

    public void NotifySlotDataChanged()
    {
        this.onDataChanged?.Invoke();
    }

    /// <summary>
    /// With every index at -1, the slot spans the whole page on all four sides.
    /// </summary>
    public void ClearResizeBarIndex()
    {
        this.m_refResizebarIndex_Left = -1;
        this.m_refResizebarIndex_Right = -1;
        this.m_refResizebarIndex_Top = -1;
        this.m_refResizebarIndex_Bottom = -1;
    }

    /// <summary>
    /// A slot counts as empty only when it holds no content items, whatever its size.
    /// </summary>
    public Boolean IsEmptySlot
    {
        get { return m_contentDataList.Count == 0; }
    }

    public Boolean IsForStep
    {
        get { return StepItemData != null; }
    }


    public int RefResizebarIndex_Left
    {
        get => m_refResizebarIndex_Left;
        set
        {
            m_refResizebarIndex_Left = value;
        }
    }
    public int RefResizebarIndex_Right
    {
        get => m_refResizebarIndex_Right;
        set
        {
            m_refResizebarIndex_Right = value;
        }
    }
    public int RefResizebarIndex_Top
    {
        get => m_refResizebarIndex_Top;
        set
        {
            m_refResizebarIndex_Top = value;
        }
    }
    public int RefResizebarIndex_Bottom
    {
        get => m_refResizebarIndex_Bottom;
        set
        {
            m_refResizebarIndex_Bottom = value;
        }
    }

    public int m_refResizebarIndex_Left = -1;
    public int m_refResizebarIndex_Right = -1;
    public int m_refResizebarIndex_Top = -1;
    public int m_refResizebarIndex_Bottom = -1;

    public Ins_SlotItemData()
    {
        m_contentDataList = new List<Ins_IContentItemData>();
    }

    public Ins_SlotItemData(Ins_IContentItemData contentData) : this()
    {
        AddContentData(contentData);
    }

    public Ins_SlotItemData(Ins_InsData insData,XmlElement xmlElement) : this()
    {
        ParentInsData = insData;
        InitWithXml(xmlElement);
    }

    public void InitWithXml(XmlElement xmlElement)
    {
        // An absent or empty GUID attribute leaves GUID as it was; Guid.Parse throws on malformed
        // text.
        var guidAttribute = xmlElement.GetAttribute("GUID");
        if (!String.IsNullOrEmpty(guidAttribute))
        {
            GUID = System.Guid.Parse(guidAttribute);
        }

        var refResizebarLeftAttribute = xmlElement.GetAttribute(k_RefResizeBarLeftAttributeName);
        if (!String.IsNullOrEmpty(refResizebarLeftAttribute))
        {
            // int.Parse throws on non-numeric text. An absent attribute keeps -1, which matches
            // WriteToXml leaving negative indices out.
            RefResizebarIndex_Left = int.Parse(refResizebarLeftAttribute);
        }

        var refResizebarRightAttribute = xmlElement.GetAttribute(k_RefResizeBarRightAttributeName);
        if (!String.IsNullOrEmpty(refResizebarRightAttribute))
        {
            RefResizebarIndex_Right = int.Parse(refResizebarRightAttribute);
        }

        var refResizebarTopAttribute = xmlElement.GetAttribute(k_RefResizeBarTopAttributeName);
        if (!String.IsNullOrEmpty(refResizebarTopAttribute))
        {
            RefResizebarIndex_Top = int.Parse(refResizebarTopAttribute);
        }

        var refResizebarBottomAttribute = xmlElement.GetAttribute(k_RefResizeBarBottomAttributeName);
        if (!String.IsNullOrEmpty(refResizebarBottomAttribute))
        {
            RefResizebarIndex_Bottom = int.Parse(refResizebarBottomAttribute);
        }

        // StepCompLayout and Step are read only when exactly one element of that name exists.
        // ColorGuide and BOM elements are read in any number.
        XmlNodeList nodeList = xmlElement.SelectNodes("StepCompLayout");
        if (nodeList.Count == 1)
        {
            this.m_stepItem_LayoutData = new Ins_StepItem_LayoutData(nodeList.Item(0) as XmlElement);
        }

        nodeList = xmlElement.SelectNodes("Step");
        if (nodeList.Count == 1)
        {
            // The step joins the list and gets its parent before reading its XML, so its parent
            // slot is set while it loads.
            Ins_StepItemData stepItemData = new Ins_StepItemData(ParentInsData);
            AddContentData(stepItemData);
            stepItemData.ParentSlotItemData = this;
            stepItemData.InitWithXml(ParentInsData, nodeList.Item(0) as XmlElement);
        }

        nodeList = xmlElement.SelectNodes("ColorGuide");
        for (int i = 0; i < nodeList.Count; i++)
        {
            Ins_ColorGuideItemData colorGuideItem = new Ins_ColorGuideItemData();
            AddContentData(colorGuideItem);
            colorGuideItem.ParentSlotItemData = this;
            colorGuideItem.InitWithXml(ParentInsData, nodeList.Item(i) as XmlElement);
        }

        nodeList = xmlElement.SelectNodes("BOM");
        for (int i = 0; i < nodeList.Count; i++)
        {
            // Unlike the step and colour guides, a BOM item is built from its XML before it is
            // added, so its parent slot is assigned only afterwards.
            Ins_BOMItemData bomItem = new Ins_BOMItemData(ParentInsData, nodeList.Item(i) as XmlElement);
            AddContentData(bomItem);
            bomItem.ParentSlotItemData = this;
        }
    }

    /// <summary>
    /// List.Remove drops the first matching entry and does nothing when the item is absent.
    /// </summary>
    public void RemoveContentData(Ins_IContentItemData contentData)
    {
        m_contentDataList.Remove(contentData);
    }

    /// <summary>
    /// When more than one step item is added, the last one becomes StepItemData while the earlier
    /// ones stay in the list.
    /// </summary>
    public void AddContentData(Ins_IContentItemData contentData)
    {
        m_contentDataList.Add(contentData);
        contentData.ParentSlotItemData = this;
        if (contentData is Ins_StepItemData)
        {
            m_stepItemData = contentData as Ins_StepItemData;
        }
        this.m_userCreatedEmptySlot = false;
    }

    /// <summary>
    /// The slot layout is written only when the slot has its own, so a layout inherited from the
    /// style is not saved into it. Each content item writes its own child element in list order.
    /// Reloading groups items by element name (step, then colour guides, then BOMs), so list order
    /// can differ after a round trip.
    /// </summary>
    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement node = xmlDoc.CreateElement(NodeName);

        parentNode.AppendChild(node);

        node.SetAttribute("GUID", this.GUID.ToString());
        if(this.RefResizebarIndex_Left>=0)
        node.SetAttribute(k_RefResizeBarLeftAttributeName, this.RefResizebarIndex_Left.ToString() ?? "");
        if(this.RefResizebarIndex_Right>=0)
        node.SetAttribute(k_RefResizeBarRightAttributeName, this.RefResizebarIndex_Right.ToString() ?? "");
        if(this.RefResizebarIndex_Top >=0)
        node.SetAttribute(k_RefResizeBarTopAttributeName, this.RefResizebarIndex_Top.ToString() ?? "");
        if (this.RefResizebarIndex_Bottom >= 0)
        node.SetAttribute(k_RefResizeBarBottomAttributeName, this.RefResizebarIndex_Bottom.ToString() ?? "");

        if (this.m_stepItem_LayoutData != null)
        {
            this.m_stepItem_LayoutData.WriteToXml(xmlDoc, node);
        }

        for (int i = 0; i < this.ContentDataList.Count; i++)
        {
            this.ContentDataList[i].WriteToXml(xmlDoc, node);
        }
    }
}
