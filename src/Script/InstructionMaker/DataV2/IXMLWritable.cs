/*
 * Type that writes itself under a parent XmlNode of a given XmlDocument.
 */
using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    public interface IXMLWritable
    {
        void WriteToXml(XmlDocument xmlDocument, XmlNode parentNode);
    }
}
