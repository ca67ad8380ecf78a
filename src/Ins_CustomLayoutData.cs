/*
 * Holds a named custom page layout as a list of slot rectangles and moves it to and from XML. It
 * can be built from values, from an XML element, or from raw bytes holding a whole document. The
 * byte path parses the document and hands its CustomLayout root to InitWithXml. Reading swallows
 * every error, so bad input yields a layout with fewer or no rectangles rather than an exception.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;
using Studio.BFF;

public class Ins_CustomLayoutData
{
    public string id;
    public string name;
    // 所有Rect以Page左下角为原点，所有矩形大小单位均为像素
    public List<Vector4> slotRectList;
    // MemberVariable
    public List<Ins_PageItemData_ResizeBar> resizeBars; //保存图元调整手柄
    public List<Vector4> rectRefs; // 结构中节点(slot、page、resizebar)对自定义布局rect[]的索引和引用记录

    /// <summary>
    /// The given list itself becomes slotRectList.
    /// </summary>
    public Ins_CustomLayoutData(string id, string name, List<Vector4> rectRefs)
    {
        this.id = id;
        this.name = name;
        this.slotRectList = rectRefs;
    }
    public Ins_CustomLayoutData(byte[] bytes)
    {
        slotRectList = new List<Vector4>();
        InitWithByteArray(bytes);
    }

    public Ins_CustomLayoutData(XmlElement xmlElement)
    {
        slotRectList = new List<Vector4>();
        InitWithXml(xmlElement);
    }

    public void InitWithXml(XmlElement xmlElement)
    {
        try
        {
            id = xmlElement.GetAttribute("Id");
            name = xmlElement.GetAttribute("Name");

            // Accepts Rect elements both directly under the layout and inside a Rects wrapper;
            // WriteToXML writes the wrapped form.
            XmlNodeList nodeRects = xmlElement.SelectNodes("Rect | Rects/Rect");
            for (int i = 0; i < nodeRects.Count; i++)
            {
                XmlElement nodeRect = nodeRects.Item(i) as XmlElement;
                if (!string.IsNullOrEmpty(nodeRect.InnerText))
                {
                    // The text is "x y w h" in integers, so "0 0 100 50" gives (0, 0, 100, 50). A
                    // malformed entry is dropped and later ones still load.
                    string[] xywh = nodeRect.InnerText.Split(' ');
                    try
                    {
                        slotRectList.Add(new Vector4(int.Parse(xywh[0]), int.Parse(xywh[1]), int.Parse(xywh[2]), int.Parse(xywh[3])));
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch
        {
        }
    }

    public void InitWithByteArray(byte[] bytes)
    {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, loading does not fetch external DTDs or entities that the document
        // references.
        xmlDoc.XmlResolver = null;
        using (MemoryStream pStream = new MemoryStream(bytes))
        {
            try
            {
                xmlDoc.Load(pStream);
                XmlNodeList nodeCustomLayouts = xmlDoc.SelectNodes("CustomLayout");
                // Only a document whose root is a single CustomLayout element is read. Otherwise
                // id and name stay null and the list stays empty.
                if (nodeCustomLayouts.Count == 1)
                {
                    XmlElement nodeCustomLayout = nodeCustomLayouts.Item(0) as XmlElement;
                    InitWithXml(nodeCustomLayout);
                }
            }
            catch
            {
            }
        }
    }
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement nodeCustomLayout = xmlDoc.CreateElement("CustomLayout");
        parentNode.AppendChild(nodeCustomLayout);

        nodeCustomLayout.SetAttribute("Id", id);
        nodeCustomLayout.SetAttribute("Name", name);
        
        XmlElement nodeRects = xmlDoc.CreateElement("Rects");
        nodeCustomLayout.AppendChild(nodeRects);
        for (int i = 0; i < slotRectList.Count; ++i)
        {
            Vector4 rect = slotRectList[i];
            XmlElement nodeRect = xmlDoc.CreateElement("Rect");
            // Components are cast to int, so 12.7 is written as 12, matching the integer parse on
            // reading.
            string rectText = string.Format("{0} {1} {2} {3}", (int)rect.x, (int)rect.y, (int)rect.z, (int)rect.w);
            nodeRect.InnerText = rectText;
            nodeRects.AppendChild(nodeRect);
        }
    }
}
