/*
 * Holds a document's page setup: paper type, orientation, custom size, margins, the one length
 * unit that custom size and margins are stored in, and a CMYK colour table flag. The default
 * constructor assigns the defaults. The XML constructor runs it first and then overwrites only the
 * elements found exactly once, so a missing or repeated element keeps its default. WriteToXML
 * writes the same element names that InitWithXml reads, with numbers in invariant culture.
 * GetPaperSize and GetMargins convert stored values into a requested unit, and the static
 * GetPageSize does the orientation swap and the pixel rounding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

using Zenject;
using System.Xml;

public class Ins_PageSetupData
{
    // see https://en.wikipedia.org/wiki/Paper_size
    // mm
    public static readonly Dictionary<PaperT, Vector2> PaperSizeTable_mm;
    public enum PaperT
    {
        // Imperial
        Letter,
        Legal,
        Tabloid,

        // Metric
        A2,
        A3,
        A4,

        Custom,
    }

    public PaperT PaperType { get; set; }
    public bool IsPortrait { get; set; }
    public Vector2 CustomSize { get; set; }
    public Vector4 Margins { get; set; }

    public Ins_StyleHelper.LengthUnitT LengthUnit { get; set; }

    public bool UseCMYKColorTable { get; set; }

    static Ins_PageSetupData()
    {
        PaperSizeTable_mm = new Dictionary<PaperT, Vector2>();
        PaperSizeTable_mm[PaperT.Letter] = new Vector2(216, 279);
        PaperSizeTable_mm[PaperT.Legal] = new Vector2(216, 356);
        PaperSizeTable_mm[PaperT.Tabloid] = new Vector2(279, 432);
        PaperSizeTable_mm[PaperT.A2] = new Vector2(420, 594);
        PaperSizeTable_mm[PaperT.A3] = new Vector2(297, 420);
        PaperSizeTable_mm[PaperT.A4] = new Vector2(210, 297);
    }

    /// <summary>
    /// Upper bound in pixels applied to each side of a custom size when it is read from XML.
    /// </summary>
    public static int MaxPageSizeInPixel = 4096;

    PaperT defaultPaperType = PaperT.A4;
    private bool defaultIsPortrait = false;
    Vector2 defaultCustomSize = new Vector2(297, 210);
    Ins_StyleHelper.LengthUnitT defaultCustomSizeUnit = Ins_StyleHelper.LengthUnitT.Millimeters;
    Vector4 defaultMargins = new Vector4(40, 40, 40, 40);
    Ins_StyleHelper.LengthUnitT defaultMarginsUnit = Ins_StyleHelper.LengthUnitT.Pixels;
    private bool defaultUseCMYKColorTable = false;

    public Ins_PageSetupData()
    {
        PaperType = defaultPaperType;
        IsPortrait = defaultIsPortrait;
        CustomSize = defaultCustomSize;
        Margins = defaultMargins;
        // The new instance's LengthUnit is the margins default, pixels, and it applies to both
        // CustomSize and Margins.
        LengthUnit = defaultMarginsUnit;
        UseCMYKColorTable = defaultUseCMYKColorTable;
    }

    /// <summary>
    /// Chaining to this() sets every property to its default, so InitWithXml only has to overwrite
    /// what the XML holds.
    /// </summary>
    public Ins_PageSetupData(XmlElement xmlElement) : this()
    {
        InitWithXml(xmlElement);
    }

    void InitWithXml(XmlElement xmlElement)
    {
        string nodeText;

        // Paper type
        XmlNodeList nodeList = xmlElement.SelectNodes("PaperType");
        if (nodeList.Count == 1)
        {
            nodeText = nodeList.Item(0).InnerText;
            // Enum.Parse throws on a name that is not a PaperT member, and nothing here catches
            // it, so the constructor fails.
            PaperType = (PaperT)Enum.Parse(typeof(PaperT), nodeText);
        }

        // Length Unit
        nodeList = xmlElement.SelectNodes("LengthUnit");
        if (nodeList.Count == 1)
        {
            nodeText = nodeList.Item(0).InnerText;
            LengthUnit = (Ins_StyleHelper.LengthUnitT)Enum.Parse(typeof(Ins_StyleHelper.LengthUnitT), nodeText);
        }

        // Custom Size
        if (PaperType == PaperT.Custom)
        {
            nodeList = xmlElement.SelectNodes("CustomSize");
            if (nodeList.Count == 1)
            {
                var sizeText = nodeList.Item(0).InnerText;
                // Expects exactly two parts separated by single spaces. Commas become dots, so
                // "210,5 297" parses as 210.5 and 297 under invariant culture.
                var items = sizeText.Split(' ');
                if (items.Length == 2)
                {
                    // Any parse failure is swallowed, leaving CustomSize and IsPortrait at their
                    // defaults.
                    try
                    {
                        var x = float.Parse(items[0].Replace(',', '.'), CultureInfo.InvariantCulture);
                        var y = float.Parse(items[1].Replace(',', '.'), CultureInfo.InvariantCulture);

                        // Clamp paper size
                        x = Ins_StyleHelper.LengthUnit.ConvertUnits(Mathf.Min(Ins_StyleHelper.LengthUnit.ConvertUnits(x, this.LengthUnit, Ins_StyleHelper.LengthUnitT.Pixels), Ins_PageSetupData.MaxPageSizeInPixel), Ins_StyleHelper.LengthUnitT.Pixels, this.LengthUnit);
                        y = Ins_StyleHelper.LengthUnit.ConvertUnits(Mathf.Min(Ins_StyleHelper.LengthUnit.ConvertUnits(y, this.LengthUnit, Ins_StyleHelper.LengthUnitT.Pixels), Ins_PageSetupData.MaxPageSizeInPixel), Ins_StyleHelper.LengthUnitT.Pixels, this.LengthUnit);

                        // Orientation is first inferred from the size, a wide pair being kept in
                        // the portrait order that GetPageSize swaps back for landscape; with an
                        // IsPortrait element, read below, the pair stays as written and the
                        // element gives the orientation.
                        CustomSize = x < y || xmlElement.SelectNodes("IsPortrait").Count == 1 ? new Vector2(x, y) : new Vector2(y, x);
                        // This inferred value holds only until an IsPortrait element that parses
                        // as a bool replaces it below.
                        IsPortrait = x < y;
                    }
                    catch
                    {

                    }
                }
            }
        }

        // Portrait
        nodeList = xmlElement.SelectNodes("IsPortrait");
        if (nodeList.Count == 1)
        {
            nodeText = nodeList.Item(0).InnerText;
            bool parsedBoolValue;

            // Text that is not "True" or "False" (case-insensitive) leaves the current value.
            if (bool.TryParse(nodeText, out parsedBoolValue))
            {
                this.IsPortrait = parsedBoolValue;
            }
        }

        // Margins
        nodeList = xmlElement.SelectNodes("Margins");
        if (nodeList.Count == 1)
        {
            var marginsText = nodeList.Item(0).InnerText;
            var items = marginsText.Split(' ');
            // Needs exactly four space-separated numbers; any other count, or one bad number,
            // keeps the default margins.
            if (items.Length == 4)
            {
                try
                {
                    var x1 = float.Parse(items[0].Replace(',', '.'), CultureInfo.InvariantCulture);
                    var y1 = float.Parse(items[1].Replace(',', '.'), CultureInfo.InvariantCulture);
                    var x2 = float.Parse(items[2].Replace(',', '.'), CultureInfo.InvariantCulture);
                    var y2 = float.Parse(items[3].Replace(',', '.'), CultureInfo.InvariantCulture);

                    Margins = new Vector4(x1, y1, x2, y2);
                }
                catch
                {

                }
            }
        }

        nodeList = xmlElement.SelectNodes("UseCMYKColorTable");
        if (nodeList.Count == 1)
        {
            nodeText = nodeList.Item(0).InnerText;
            bool parsedBoolValue;

            if (bool.TryParse(nodeText, out parsedBoolValue))
            {
                this.UseCMYKColorTable = parsedBoolValue;
            }
        }
    }

    /// <summary>
    /// IsPortrait is always written, so on reload InitWithXml keeps the CustomSize pair as written
    /// instead of reordering it. CustomSize is written only for custom paper, matching the read
    /// side.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // Paper type
        XmlElement node1 = xmlDoc.CreateElement("PaperType");
        node1.InnerText = this.PaperType.ToString();
        parentNode.AppendChild(node1);

        // Length Unit
        node1 = xmlDoc.CreateElement("LengthUnit");
        node1.InnerText = this.LengthUnit.ToString();
        parentNode.AppendChild(node1);

        // Custom Size
        if (PaperType == PaperT.Custom)
        {
            node1 = xmlDoc.CreateElement("CustomSize");
            // The "0.######" format gives up to six decimals and no trailing zeros, so 210.5 and
            // 297 become "210.5 297".
            node1.InnerText = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######}", this.CustomSize.x, this.CustomSize.y);
            parentNode.AppendChild(node1);
        }

        // Portrait
        node1 = xmlDoc.CreateElement("IsPortrait");
        node1.InnerText = this.IsPortrait.ToString();
        parentNode.AppendChild(node1);

        // Margins
        node1 = xmlDoc.CreateElement("Margins");
        node1.InnerText = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######}", this.Margins.x, this.Margins.y, this.Margins.z, Margins.w);
        parentNode.AppendChild(node1);


        node1 = xmlDoc.CreateElement("UseCMYKColorTable");
        node1.InnerText = this.UseCMYKColorTable.ToString();
        parentNode.AppendChild(node1);
    }

    /// <summary>
    /// Defaults to pixels and passes this setup's stored unit as the unit of CustomSize.
    /// </summary>
    public Vector2 GetPaperSize(Ins_StyleHelper.LengthUnitT lengthUnit = Ins_StyleHelper.LengthUnitT.Pixels)
    {
        return GetPageSize(this.PaperType, lengthUnit, this.IsPortrait, this.CustomSize, this.LengthUnit);
    }

    /// <summary>
    /// Margins are stored in LengthUnit and only scaled; unlike page sizes, they are not rounded
    /// when the target is pixels.
    /// </summary>
    public Vector4 GetMargins(Ins_StyleHelper.LengthUnitT lengthUnit = Ins_StyleHelper.LengthUnitT.Pixels)
    {
        if (LengthUnit == lengthUnit)
        {
            return Margins;
        }

        return Margins * Ins_StyleHelper.LengthUnit.GetMultiplier(LengthUnit, lengthUnit);
    }

    /// <summary>
    /// customSize is taken in portrait order and swapped when isPortrait is false. Pixel results
    /// are rounded to whole numbers, except that a custom size already in the requested unit is
    /// returned without rounding.
    /// </summary>
    public static Vector2 GetPageSize(PaperT paperType, Ins_StyleHelper.LengthUnitT toLengthUnit = Ins_StyleHelper.LengthUnitT.Pixels, bool isPortrait = false, Vector2 customSize = default(Vector2), Ins_StyleHelper.LengthUnitT customSizeUnit = Ins_StyleHelper.LengthUnitT.Pixels)
    {
        Vector2 size;

        if (paperType == PaperT.Custom)
        {
            if (isPortrait == false)
            {
                size.x = customSize.y;
                size.y = customSize.x;
            }
            else
            {
                size = customSize;
            }

            if (customSizeUnit == toLengthUnit)
            {
                return size;
            }

            size *= Ins_StyleHelper.LengthUnit.GetMultiplier(customSizeUnit, toLengthUnit);
            if (toLengthUnit == Ins_StyleHelper.LengthUnitT.Pixels)
            {
                size = new Vector2(Mathf.Round(size.x), Mathf.Round(size.y));
            }

            return size;
        }

        // Every PaperT value other than Custom has a table entry, so the lookup finds one for all
        // of them.
        size = PaperSizeTable_mm[paperType];

        if (isPortrait == false)
        {
            // Landscape swaps the sides, for example A4 210x297 mm becomes 297x210 mm.
            size = new Vector2(size.y, size.x);
        }

        // The table is in millimetres, so that unit needs no conversion or rounding.
        if (toLengthUnit == Ins_StyleHelper.LengthUnitT.Millimeters)
        {
            return size;
        }

        size *= Ins_StyleHelper.LengthUnit.GetMultiplier(Ins_StyleHelper.LengthUnitT.Millimeters, toLengthUnit);
        if (toLengthUnit == Ins_StyleHelper.LengthUnitT.Pixels)
        {
            size = new Vector2(Mathf.Round(size.x), Mathf.Round(size.y));
        }

        return size;
    }
}
