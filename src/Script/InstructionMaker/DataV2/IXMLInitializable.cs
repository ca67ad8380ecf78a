/*
 * Type that loads its state from a single XmlElement passed in.
 */
using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    public interface IXMLInitializable
    {
        void InitWithXml(XmlElement xmlElement);
    }
}
