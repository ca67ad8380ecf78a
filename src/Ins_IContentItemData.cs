using System.Xml;

/// <summary>
/// Content placed in an instruction page slot (step, callout, BOM, color guide, ...): it knows its
/// slot and reads and writes itself as XML.
/// </summary>
public interface Ins_IContentItemData
{
    Ins_SlotItemData ParentSlotItemData { get; set; }

    void InitWithXml(Ins_InsData insData, XmlElement xmlElement);

    void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode);
}
