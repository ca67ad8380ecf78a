/*
 * Holds the data of one colour-guide item placed in a slot: its rectangle, its drawing depth, a
 * list of part entries, and a set of style values. Those style values either follow the page's
 * shared StyleData or override it. The XML constructor runs InitWithXml, and WriteToXml writes the
 * same ColorGuide element back, so the two must stay in step. While IsPartColorGuideUseGlobalStyle
 * is true, the style getters return StyleData values. Any style setter first switches the item to
 * its own values, which are seeded from StyleData at that moment. Changes are reported through
 * three delegates: data, depth and style.
 */
using System.Xml;
using UnityEngine;
using System.Collections.Generic;
using Studio.Application;
using Studio.Application.Utility;

public class Ins_ColorGuideItemData : Ins_IContentItemData
{
    #region props
    public delegate void VoidDelegate();
    /// <summary>
    /// Raised by ContentRect's setter when the rectangle really changes. The constructors and
    /// InitWithXml write the field directly and raise nothing.
    /// </summary>
    public VoidDelegate onDataChanged;
    /// <summary>
    /// Raised by Depth's setter. InitWithXml sets depth through the property, so a loaded depth
    /// that differs from the current one fires this if a handler is attached.
    /// </summary>
    public VoidDelegate onComponentDepthChanged;
    /// <summary>
    /// Raised by the style setters and by switching the global-style flag, but only when the stored
    /// value really changes.
    /// </summary>
    public VoidDelegate onStyleChanged;

    /// <summary>
    /// ParentInsData is null until this is set, while the global-mode getters, RevertToGlobal,
    /// UpdateGlobal and PaddingUnit all go through ParentInsData.StyleData.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData { get; set; }
    /// <summary>
    /// 所属Page
    /// </summary>
    public Ins_InsData ParentInsData
    {
        get
        {
            if (null == ParentSlotItemData)
            {
                return null;
            }

            return ParentSlotItemData.ParentInsData;
        }
    }
    public int Depth
    {
        get
        {
            return m_Depth;
        }
        set
        {
            if (m_Depth == value)
            {
                return;
            }
            m_Depth = value;

            NotifyComponenetDepthChanged();
        }
    }
    private Rect m_ContentRect;
    /// <summary>
    /// 在Slot中渲染的矩形大小
    /// </summary>
    public Rect ContentRect
    {
        get
        {
            return m_ContentRect;
        }
        set
        {
            if (m_ContentRect == value)
            {
                return;
            }
            m_ContentRect = value;
            NotifyDataChanged();
        }
    }
    /// <summary>
    /// Defaults to true, so a new item follows the page StyleData until a style setter or the XML
    /// says otherwise.
    /// </summary>
    private bool m_IsPartColorGuideUseGlobalStyle = true;
    private bool m_isPartColorGuideUseBackground = true;
    private bool m_PartColorGuideUseBorder = true;
    /// <summary>
    /// The own style values from here down are used only while the global flag is false. While it
    /// is true they are kept but ignored by the getters.
    /// </summary>
    private Color m_PartColorGuideBgColor;
    private int m_PartColorGuideBorderThickness;
    private Color m_PartColorGuideBorderColor;
    private int m_PartColorGuideBorderRadius;

    private bool m_IsShowColorName = true;
    private int m_PartColorGuideFontSize;
    private Color m_PartColorGuideFontColor;
    private string m_PartColorGuideFontFamily;
    private FontStyle m_PartColorGuideFontStyle;
    /// <summary>
    /// Stored in x, y, z, w order as read from LRBT. The older Horizontal attribute fills x and y,
    /// and Vertical fills z and w.
    /// </summary>
    private Vector4 m_PartColorGuidePaddingInMili;
    /// <summary>
    /// x is the horizontal and y the vertical assembly margin, matching the AssemblyMargin
    /// attributes.
    /// </summary>
    private Vector2 m_PartColorGuideAssemblyMarginInMili;

    /// <summary>
    /// Exposes the live list rather than a copy, so callers' changes to its entries are what
    /// WriteToXml serialises.
    /// </summary>
    public List<ColorGuidePartInfo> InfoList => m_infoList;
    #endregion
    private List<ColorGuidePartInfo> m_infoList = new List<ColorGuidePartInfo>();
    
    
    /// <summary>
    /// Starting depth. Clone places its copy one step above its source.
    /// </summary>
    private int m_Depth = -50;

    #region methods
    public Ins_ColorGuideItemData()
    {
        
    }

    /// <summary>
    /// Keeps the given list itself, so later changes by the caller show up in this item.
    /// </summary>
    public Ins_ColorGuideItemData(List<ColorGuidePartInfo> infoList)
    {
        m_infoList = infoList;
    }
    /// <summary>
    /// Copies the rectangle, the depth and every own style field, with the global flag copied as a
    /// field so no revert runs. It builds a new list holding the same part entries; these are
    /// reference objects, since OnChangeItemSize assigns to their members through the indexer. The
    /// slot link and the delegates are not copied.
    /// </summary>
    public Ins_ColorGuideItemData(Ins_ColorGuideItemData original)
    {
        m_ContentRect = original.ContentRect;
        Depth = original.Depth;
        m_IsPartColorGuideUseGlobalStyle = original.m_IsPartColorGuideUseGlobalStyle;
        m_isPartColorGuideUseBackground = original.m_isPartColorGuideUseBackground;
        m_PartColorGuideUseBorder = original.m_PartColorGuideUseBorder;
        m_PartColorGuideBgColor = original.m_PartColorGuideBgColor;
        m_PartColorGuideBorderThickness = original.m_PartColorGuideBorderThickness;
        m_PartColorGuideBorderColor = original.m_PartColorGuideBorderColor;
        m_PartColorGuideBorderRadius = original.m_PartColorGuideBorderRadius;
        m_IsShowColorName = original.m_IsShowColorName;
        m_PartColorGuideFontSize = original.m_PartColorGuideFontSize;
        m_PartColorGuideFontColor = original.m_PartColorGuideFontColor;
        m_PartColorGuideFontFamily = original.m_PartColorGuideFontFamily;
        m_PartColorGuideFontStyle = original.m_PartColorGuideFontStyle;
        m_PartColorGuidePaddingInMili = original.m_PartColorGuidePaddingInMili;
        m_PartColorGuideAssemblyMarginInMili = original.m_PartColorGuideAssemblyMarginInMili;
        m_infoList = new List<ColorGuidePartInfo>(original.m_infoList);
    }
    
    /// <summary>
    /// Starts from the field defaults and then applies the XML element.
    /// </summary>
    public Ins_ColorGuideItemData(Ins_InsData insData, XmlElement xmlElement)
        : this()
    {
        InitWithXml(insData, xmlElement);
    }

    /// <summary>
    /// Reads the attributes that WriteToXml produces. A missing or unparsable value keeps the
    /// current one. Part entries are appended to m_infoList, not swapped in, so a second call adds
    /// duplicates. Style values go into fields rather than through the setters, so loading neither
    /// forces local mode, nor runs RevertToGlobal, nor fires style notifications.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement xmlElement)
    {
        // depth
        string strDepth = xmlElement.GetAttribute("depth");
        int nDepth;
        if (int.TryParse(strDepth, out nDepth))
        {
            Depth = nDepth;
        }

        // content rect
        string strRect = xmlElement.GetAttribute("rect");
        // The rect attribute is "x y width height". Any other number of pieces leaves the
        // rectangle unchanged.
        string[] rects = strRect.Split(' ');
        if (rects.Length == 4)
        {
            m_ContentRect = new Rect(float.Parse(rects[0]), float.Parse(rects[1]), float.Parse(rects[2]), float.Parse(rects[3]));
        }

        // part numbers
        // index: \n, value: partName+'\t'+colorCode+'\t'+isForCurrentPage
        string partNames = xmlElement.GetAttribute("Parts");

        if (!string.IsNullOrEmpty(partNames))
        {
            string[] foundColors;
            // WriteToXml ends every entry with '\n', so the last piece of this split is empty and
            // is skipped below.
            foundColors = partNames.Split('\n');

            foreach (string foundColor in foundColors)
            {
                if (string.IsNullOrEmpty(foundColor)) continue;
                // Example: "A1\t12\tTrue\t10 20\t5 5\t8 3" gives name A1, colour code 12,
                // isForCurrentPage true, item size (10, 20), texture size (5, 5) and label size
                // (8, 3).
                string[] partInfo = foundColor.Split('\t');
                int colorCode = 0;
                // On failure TryParse writes the default, so an unparsable code becomes 0 and an
                // unparsable flag becomes false.
                int.TryParse(partInfo[1], out colorCode);

                bool isForCurrentPage = false;
                bool.TryParse(partInfo[2], out isForCurrentPage);

                Vector2 itemSize = Vector2.zero;
                Vector2 textureSize = Vector2.zero;
                Vector2 labelSize = Vector2.zero;

                // Entries carrying only name, code and flag leave all three sizes at zero, the
                // same value that the size-reset methods write.
                if (partInfo.Length >= 6)
                {
                    var item = partInfo[3].Split(' ');
                    itemSize.x = float.Parse(item[0]);
                    itemSize.y = float.Parse(item[1]);

                    var texture = partInfo[4].Split(' ');
                    textureSize.x = float.Parse(texture[0]);
                    textureSize.y = float.Parse(texture[1]);

                    var label = partInfo[5].Split(' ');
                    labelSize.x = float.Parse(label[0]);
                    labelSize.y = float.Parse(label[1]);
                }

                m_infoList.Add(new ColorGuidePartInfo(partInfo[0], colorCode, isForCurrentPage, itemSize,  textureSize,  labelSize));

            }

        }

        string strValue = xmlElement.GetAttribute("IsUseGlobalStyle");
        bool bValue;
        if (bool.TryParse(strValue, out bValue))
        {
            m_IsPartColorGuideUseGlobalStyle = bValue;
        }

        // Own style settings are read only when the item does not follow the global style. This
        // matches WriteToXml, which writes these child elements only in that case.
        if (!m_IsPartColorGuideUseGlobalStyle)
        {
		    // colors
            XmlElement nodeColors = xmlElement.SelectSingleNode("Colors") as XmlElement;
            // One colour buffer serves every colour attribute. A failed parse leaves the target
            // field as it was.
            Color color = Color.white;
            strValue = nodeColors.GetAttribute("IsUseBgColor");
            if (bool.TryParse(strValue, out bValue))
            {
                m_isPartColorGuideUseBackground = bValue;
            }

            // BgColor is read only when the background is enabled, mirroring the writer, which
            // omits it otherwise. BorderColor, BorderThickness and BorderRadius below follow the
            // same rule for the border.
            if (m_isPartColorGuideUseBackground)
            {
                strValue = nodeColors.GetAttribute("BgColor");
                if (StudioColorUtility.TryParseStringToColor(strValue, ref color))
                {
                    m_PartColorGuideBgColor = color;
                }
            }

            strValue = nodeColors.GetAttribute("IsUseBorder");
            if (bool.TryParse(strValue, out bValue))
            {
                m_PartColorGuideUseBorder = bValue;
            }

            if (m_PartColorGuideUseBorder)
            {
                strValue = nodeColors.GetAttribute("BorderColor");
                if (StudioColorUtility.TryParseStringToColor(strValue, ref color))
                {
                    m_PartColorGuideBorderColor = color;
                }

                strValue = nodeColors.GetAttribute("BorderThickness");
                int nValue;
                if (int.TryParse(strValue, out nValue))
                {
                    m_PartColorGuideBorderThickness = nValue;
                }

                strValue = nodeColors.GetAttribute("BorderRadius");
                if (int.TryParse(strValue, out nValue))
                {
                    m_PartColorGuideBorderRadius = nValue;
                }
            }

            // label
            XmlElement selectSingleNode = xmlElement.SelectSingleNode("Label") as XmlElement;
            strValue = selectSingleNode.GetAttribute("IsVisible");
            if (bool.TryParse(strValue, out bValue))
            {
                m_IsShowColorName = bValue;
            }

            strValue = selectSingleNode.GetAttribute("FontFamily");
            if (!string.IsNullOrEmpty(strValue))
            {
                m_PartColorGuideFontFamily = strValue;
            }

            strValue = selectSingleNode.GetAttribute("FontStyle");
            try
            {
                // Enum.Parse throws on an empty or unknown name, and the catch then keeps the
                // current style.
                m_PartColorGuideFontStyle = (FontStyle)System.Enum.Parse(typeof(FontStyle), strValue);
            }
            catch
            {
                // 获取数据失败，使用当前默认值
            }

            strValue = selectSingleNode.GetAttribute("FontSize");
            int optValue;
            if (int.TryParse(strValue, out optValue))
            {
                m_PartColorGuideFontSize = optValue;
            }

            strValue = selectSingleNode.GetAttribute("FontColor");
            if (StudioColorUtility.TryParseStringToColor(strValue, ref color))
            {
                m_PartColorGuideFontColor = color;
            }

            XmlElement selectSingleNode1 = xmlElement.SelectSingleNode("Padding") as XmlElement;
            strValue = selectSingleNode1.GetAttribute("LRBT");
            // LRBT is the form WriteToXml writes. A non-empty value with other than four numbers
            // leaves the padding unchanged and does not fall back to Horizontal and Vertical.
            if (!string.IsNullOrEmpty(strValue))
            {
                string[] veValues = strValue.Split(' ');
                if (veValues.Length == 4)
                {
                    m_PartColorGuidePaddingInMili.x = float.Parse(veValues[0]);
                    m_PartColorGuidePaddingInMili.y = float.Parse(veValues[1]);
                    m_PartColorGuidePaddingInMili.z = float.Parse(veValues[2]);
                    m_PartColorGuidePaddingInMili.w = float.Parse(veValues[3]);
                }
            }
            else
            {
                // Older form: Horizontal=2 and Vertical=3 give padding (2, 2, 3, 3).
                strValue = selectSingleNode1.GetAttribute("Horizontal");
                float veValue;
                // Millimeter
                if (float.TryParse(strValue, out veValue))
                {
                    m_PartColorGuidePaddingInMili.x = m_PartColorGuidePaddingInMili.y = veValue;
                }

                strValue = selectSingleNode1.GetAttribute("Vertical");
                if (float.TryParse(strValue, out veValue))
                {
                    m_PartColorGuidePaddingInMili.z = m_PartColorGuidePaddingInMili.w = veValue;
                }
            }

            // Each margin component is read on its own, so a missing Vertical keeps the current y.
            XmlElement selectSingleNode2 = xmlElement.SelectSingleNode("AssemblyMargin") as XmlElement;
            strValue = selectSingleNode2.GetAttribute("Horizontal");
            float value;
            if (float.TryParse(strValue, out value))
            {
                m_PartColorGuideAssemblyMarginInMili.x = value;
            }

            strValue = selectSingleNode2.GetAttribute("Vertical");
            if (float.TryParse(strValue, out value))
            {
                m_PartColorGuideAssemblyMarginInMili.y = value;
            }

        }
    }

    /// <summary>
    /// Writes a ColorGuide element with depth, rect, the parts list and IsUseGlobalStyle. It adds
    /// the Colors, Label, Padding and AssemblyMargin children only when the item has its own style.
    /// At that point the public getters return the item's own fields, not StyleData.
    /// </summary>
    public void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
    {
        XmlElement nodePartColorGuide = xmlDoc.CreateElement("ColorGuide");
        parentNode.AppendChild(nodePartColorGuide);

        // depth
        nodePartColorGuide.SetAttribute("depth", Depth.ToString());
        // content rect
        nodePartColorGuide.SetAttribute("rect", string.Format("{0} {1} {2} {3}", ContentRect.x, ContentRect.y, ContentRect.width, ContentRect.height));

        // 部品番号
        string partDatas = "";
        for(int i=0; i<m_infoList.Count;i++)
        {
            // Each entry is name, code, flag and three sizes joined by tabs and ended by '\n'.
            // InitWithXml splits each size on a space, so the Vector2 format must stay "x y".
            partDatas = partDatas +m_infoList[i].partName + "\t"
                + m_infoList[i].colorCode + "\t"
                + m_infoList[i].isForCurrentPage+ "\t"
                + Ins_StyleHelper.StringFormatter.Vector2(m_infoList[i].itemSize) + "\t"
                + Ins_StyleHelper.StringFormatter.Vector2(m_infoList[i].textureSize) + "\t"
                + Ins_StyleHelper.StringFormatter.Vector2(m_infoList[i].labelSize) + "\n";
        }
        
        nodePartColorGuide.SetAttribute("Parts",partDatas);
        nodePartColorGuide.SetAttribute("IsUseGlobalStyle", IsPartColorGuideUseGlobalStyle.ToString());

        if (!m_IsPartColorGuideUseGlobalStyle)
        {
            // colors
            XmlElement nodeColors = xmlDoc.CreateElement("Colors");
            nodePartColorGuide.AppendChild(nodeColors);
            nodeColors.SetAttribute("IsUseBgColor", IsPartColorGuideUseBackground.ToString());
            if (IsPartColorGuideUseBackground)
            {
                nodeColors.SetAttribute("BgColor", StudioColorUtility.ColorToString(PartColorGuideBgColor));
            }
            nodeColors.SetAttribute("IsUseBorder", IsPartColorGuideUseBorder.ToString());
            if (IsPartColorGuideUseBorder)
            {
                nodeColors.SetAttribute("BorderColor", StudioColorUtility.ColorToString(PartColorGuideBorderColor));
                nodeColors.SetAttribute("BorderThickness", PartColorGuideBorderThickness.ToString());
                nodeColors.SetAttribute("BorderRadius", PartColorGuideBorderRadius.ToString());
            }
            // label
            XmlElement nodeLabel = xmlDoc.CreateElement("Label");
            nodePartColorGuide.AppendChild(nodeLabel);
            nodeLabel.SetAttribute("IsVisible", IsShowColorName.ToString());
            nodeLabel.SetAttribute("FontSize", PartColorGuideFontSize.ToString());
            nodeLabel.SetAttribute("FontColor", StudioColorUtility.ColorToString(PartColorGuideFontColor));
            nodeLabel.SetAttribute("FontFamily", PartColorGuideFontFamily);
            nodeLabel.SetAttribute("FontStyle", PartColorGuideFontStyle.ToString());
            XmlElement nodePaddings = xmlDoc.CreateElement("Padding");
            // padding
            nodePartColorGuide.AppendChild(nodePaddings);
            // Padding is always written as LRBT, so the Horizontal/Vertical path in InitWithXml is
            // reached only for XML without LRBT.
            nodePaddings.SetAttribute("LRBT", Ins_StyleHelper.StringFormatter.Vector4(PartColorGuidePaddingInMili));
            XmlElement assemblyMargin = xmlDoc.CreateElement("AssemblyMargin");
            nodePartColorGuide.AppendChild(assemblyMargin);
            assemblyMargin.SetAttribute("Horizontal", PartColorGuideAssemblyMarginInMili.x.ToString());
            assemblyMargin.SetAttribute("Vertical", PartColorGuideAssemblyMarginInMili.y.ToString());
        }
    }

    #region global style member methods

    /// <summary>
    /// Copies the page StyleData into the own values through the setters, and each changed value
    /// fires a style notification. Each setter first sets the global flag to false. When this is
    /// called from that flag's setter, the flag is already false, so those calls return at once and
    /// nothing recurses. When it is called while the flag is true, the first setter switches the
    /// flag off, which runs a nested revert; setUseGlobal then turns the flag back on.
    /// </summary>
    public void RevertToGlobal_PartColorGuide(bool setUseGlobal = true)
    {
        IsPartColorGuideUseBackground = ParentInsData.StyleData.IsPartColorGuideUseBgColor;
        PartColorGuideBgColor = ParentInsData.StyleData.m_PartColorGuideBgColor;
        IsPartColorGuideUseBorder = ParentInsData.StyleData.IsPartColorGuideUseBorder;
        PartColorGuideBorderColor = ParentInsData.StyleData.m_PartColorGuideBorderColor;
        PartColorGuideBorderThickness = ParentInsData.StyleData.PartColorGuideBorderThickness;
        PartColorGuideBorderRadius = ParentInsData.StyleData.PartColorGuideBorderRadius;

        IsShowColorName = ParentInsData.StyleData.IsVisiblePartColorGuideColorName;
        PartColorGuideFontFamily = ParentInsData.StyleData.PartColorGuideFontFamily;
        PartColorGuideFontColor = ParentInsData.StyleData.PartColorGuideFontColor;
        PartColorGuideFontSize = ParentInsData.StyleData.PartColorGuideFontSize;
        PartColorGuideFontStyle = ParentInsData.StyleData.PartColorGuideFontStyle;
        PartColorGuidePaddingInMili = ParentInsData.StyleData.PartColorGuidePaddingInMili;
        PartColorGuideAssemblyMarginInMili = ParentInsData.StyleData.PartColorGuideAssemblyMarginInMili;

        if (setUseGlobal)
        {
            IsPartColorGuideUseGlobalStyle = true;
        }
    }
    /// <summary>
    /// Pushes this item's values into the page StyleData, where any item in global mode reading the
    /// same StyleData sees them. It then optionally puts this item back in global mode. Setting the
    /// flag to true does not revert, so the item simply reads the values it just wrote.
    /// </summary>
    public void UpdateGlobal_PartColorGuide(bool setUseGlobal = true)
    {
        ParentInsData.StyleData.IsPartColorGuideUseBgColor = IsPartColorGuideUseBackground;
        ParentInsData.StyleData.PartColorGuideBgColor = PartColorGuideBgColor;
        ParentInsData.StyleData.IsPartColorGuideUseBorder = IsPartColorGuideUseBorder;
        ParentInsData.StyleData.PartColorGuideBorderColor = PartColorGuideBorderColor;
        ParentInsData.StyleData.PartColorGuideBorderThickness = PartColorGuideBorderThickness;
        ParentInsData.StyleData.PartColorGuideBorderRadius = PartColorGuideBorderRadius;

        ParentInsData.StyleData.IsVisiblePartColorGuideColorName =IsShowColorName;
        ParentInsData.StyleData.PartColorGuideFontFamily =PartColorGuideFontFamily;
        ParentInsData.StyleData.PartColorGuideFontColor=PartColorGuideFontColor;
        ParentInsData.StyleData.PartColorGuideFontSize =PartColorGuideFontSize;
        ParentInsData.StyleData.PartColorGuideFontStyle =PartColorGuideFontStyle;
        ParentInsData.StyleData.PartColorGuidePaddingInMili=PartColorGuidePaddingInMili;
        ParentInsData.StyleData.PartColorGuideAssemblyMarginInMili=PartColorGuideAssemblyMarginInMili;

        if (setUseGlobal)
        {
            IsPartColorGuideUseGlobalStyle = true;
        }
    }
    #endregion


    #region notifications
    /// <summary>
    /// Each notifier invokes its delegate only when at least one handler is attached.
    /// </summary>
    public void NotifyDataChanged()
    {
        if (null != onDataChanged)
        {
            onDataChanged();
        }
    }

    public void NotifyComponenetDepthChanged()
    {
        if (null != onComponentDepthChanged)
        {
            onComponentDepthChanged();
        }
    }

    public void NotifyStyleChanged()
    {
        if (null != onStyleChanged)
        {
            onStyleChanged();
        }
    }

    #endregion

    #region Layout Data
    /// <summary>
    /// Not stored per item. Reads and writes go straight to the page StyleData, so a change here
    /// reaches every item that uses that StyleData.
    /// </summary>
    public Ins_StyleHelper.LengthUnitT PaddingUnit
    {
        get
        {
            return ParentInsData.StyleData.PaddingUnit;
        }
        set
        {
            ParentInsData.StyleData.PaddingUnit = value;
        }
    }
    #endregion

    #region Color Guide Config
    /// <summary>
    /// 是否使用全局样式，
    ///     false状态下，则Component不引用全局StyleData中的颜色、字体等Style参数
    ///     true状态下，反之
    /// 任一样式参数属性Setter将执行本属性的Setter
    /// 注：
    /// 重做样式时，一定要保持:
    /// * 页面内所有Component每个样式的IsUseGlobalStyle都为true，以确保可以灵活地应用新样式
    /// * 将IsUseGlobalStyle切换为false时，为了确保与外观一致，应将此Component引用的Style的参数初值还原为原先的Style参数值
    /// </summary>
    public bool IsPartColorGuideUseGlobalStyle
    {
        get
        {
            return m_IsPartColorGuideUseGlobalStyle;
        }
        // The field is set before RevertToGlobal runs, so the setters used inside it see the flag
        // already false and stop at their first line instead of recursing. Switching to local
        // seeds the own values from StyleData so the look does not jump. Switching back to global
        // leaves the own values in place but unused.
        set
        {
            if (m_IsPartColorGuideUseGlobalStyle == value)
            {
                return;
            }
            m_IsPartColorGuideUseGlobalStyle = value;
            if (!m_IsPartColorGuideUseGlobalStyle)
            {
                RevertToGlobal_PartColorGuide(false);
            }
            NotifyStyleChanged();
        }
    }

    public bool IsPartColorGuideUseBackground
    {
        get
        {
            if (IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.IsPartColorGuideUseBgColor;
            return m_isPartColorGuideUseBackground;
        }
        // Like every style setter, this forces local mode first and then compares against the own
        // field, not against the value shown before. Example: global background off, own field
        // true, assign false. The switch copies false from StyleData, so the comparison matches
        // and returns; the notifications come from the switch itself.
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_isPartColorGuideUseBackground == value)
            {
                return;
            }
            m_isPartColorGuideUseBackground = value;
            NotifyStyleChanged();
        }
    }
    public bool IsPartColorGuideUseBorder
    {
        get
        {
            if (IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.IsPartColorGuideUseBorder;
            return m_PartColorGuideUseBorder;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideUseBorder == value)
            {
                return;
            }
            m_PartColorGuideUseBorder = value;
            NotifyStyleChanged();
        }
    }
    public Color PartColorGuideBgColor
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBgColor;
            return m_PartColorGuideBgColor;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBgColor == value)
            {
                return;
            }
            m_PartColorGuideBgColor = value;
            NotifyStyleChanged();
        }
    }
    public int PartColorGuideBorderThickness
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBorderThickness;
            return m_PartColorGuideBorderThickness;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBorderThickness == value)
            {
                return;
            }
            m_PartColorGuideBorderThickness = value;
            NotifyStyleChanged();
        }
    }
    public Color PartColorGuideBorderColor
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBorderColor;
            return m_PartColorGuideBorderColor;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBorderColor == value)
            {
                return;
            }
            m_PartColorGuideBorderColor = value;
            NotifyStyleChanged();
        }
    }
    public int PartColorGuideBorderRadius
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideBorderRadius;
            return m_PartColorGuideBorderRadius;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideBorderRadius == value)
            {
                return;
            }
            m_PartColorGuideBorderRadius = value;
            NotifyStyleChanged();
        }
    }

    public bool IsShowColorName
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.IsVisiblePartColorGuideColorName;
            return m_IsShowColorName;
        }
        // Also resets every part's stored item size to zero before notifying; label and texture
        // sizes are kept.
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_IsShowColorName == value)
            {
                return;
            }
            m_IsShowColorName = value;
            OnChangeItemSize();
            NotifyStyleChanged();
        }
    }

    /// <summary>
    /// Writes to the entry objects themselves. Since Clone and the copy constructor share these
    /// entries, their copies see the reset too.
    /// </summary>
    public void OnChangeItemSize()
    {
        for (int i=0; i<m_infoList.Count;i++)
            m_infoList[i].itemSize = Vector2.zero;
    }

    /// <summary>
    /// Called by the font size, family and style setters but not by the font colour setter. It
    /// zeroes label and item sizes and leaves texture size alone. Writing through the local
    /// variable reaches the list entry because the entries are reference objects.
    /// </summary>
    public void OnChangeFontSize()
    { 
        for (int i = 0; i < m_infoList.Count; i++)
        {
            ColorGuidePartInfo info = m_infoList[i];
            info.labelSize = Vector2.zero;
            info.itemSize = Vector2.zero;
        }
    }
    public int PartColorGuideFontSize
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontSize;

            return m_PartColorGuideFontSize;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontSize == value)
            {
                return;
            }
            m_PartColorGuideFontSize = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    public Color PartColorGuideFontColor
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontColor;

            return m_PartColorGuideFontColor;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontColor == value)
            {
                return;
            }
            m_PartColorGuideFontColor = value;
            NotifyStyleChanged();
        }
    }


    public string PartColorGuideFontFamily
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontFamily;

            return m_PartColorGuideFontFamily;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontFamily == value)
            {
                return;
            }
            m_PartColorGuideFontFamily = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }

    public FontStyle PartColorGuideFontStyle
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideFontStyle;

            return m_PartColorGuideFontStyle;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideFontStyle == value)
            {
                return;
            }
            m_PartColorGuideFontStyle = value;
            OnChangeFontSize();
            NotifyStyleChanged();
        }
    }
    public Vector4 PartColorGuidePaddingInMili
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuidePaddingInMili;

            return m_PartColorGuidePaddingInMili;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuidePaddingInMili == value)
            {
                return;
            }
            m_PartColorGuidePaddingInMili = value;
            NotifyStyleChanged();
        }
    }
    public Vector2 PartColorGuideAssemblyMarginInMili
    {
        get
        {
            if (m_IsPartColorGuideUseGlobalStyle)
                return ParentInsData.StyleData.PartColorGuideAssemblyMarginInMili;

            return m_PartColorGuideAssemblyMarginInMili;
        }
        set
        {
            IsPartColorGuideUseGlobalStyle = false;
            if (m_PartColorGuideAssemblyMarginInMili == value)
            {
                return;
            }
            m_PartColorGuideAssemblyMarginInMili = value;
            NotifyStyleChanged();
        }
    }
    #endregion Color Guide Config
    /// <summary>
    /// Unlike the copy constructor, the copy sits one depth above its source; for example, -50
    /// becomes -49. It is filled through fields, so no notification fires. The list is new but
    /// holds the same entry objects, and the slot link and delegates are not copied.
    /// </summary>
    public Ins_ColorGuideItemData Clone()
    {
        Ins_ColorGuideItemData newComponent = new Ins_ColorGuideItemData();
        newComponent.m_IsPartColorGuideUseGlobalStyle = m_IsPartColorGuideUseGlobalStyle;
        newComponent.m_ContentRect = m_ContentRect;
        newComponent.m_isPartColorGuideUseBackground = m_isPartColorGuideUseBackground;
        newComponent.m_PartColorGuideBgColor = m_PartColorGuideBgColor;

        newComponent.m_PartColorGuideUseBorder = m_PartColorGuideUseBorder;
        newComponent.m_PartColorGuideBorderThickness = m_PartColorGuideBorderThickness;
        newComponent.m_PartColorGuideBorderColor = m_PartColorGuideBorderColor;
        newComponent.m_PartColorGuideBorderRadius = m_PartColorGuideBorderRadius;

        newComponent.m_IsShowColorName = m_IsShowColorName;
        newComponent.m_PartColorGuideFontFamily = m_PartColorGuideFontFamily;
        newComponent.m_PartColorGuideFontColor = m_PartColorGuideFontColor;
        newComponent.m_PartColorGuideFontSize = m_PartColorGuideFontSize;
        newComponent.m_PartColorGuideFontStyle = m_PartColorGuideFontStyle;
        newComponent.m_PartColorGuidePaddingInMili = m_PartColorGuidePaddingInMili;
        newComponent.m_PartColorGuideAssemblyMarginInMili = m_PartColorGuideAssemblyMarginInMili;

        newComponent.m_infoList = new List<ColorGuidePartInfo>(m_infoList);
        newComponent.m_Depth = m_Depth + 1;

        return newComponent;
    }
    #endregion
}
