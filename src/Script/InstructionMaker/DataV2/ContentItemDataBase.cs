/*
 * Gives every content item a fresh random GUID and reads the optional GUID and ParentGUID
 * attributes from XML. An attribute that is present replaces the default. WriteToXml writes
 * nothing here, so subclasses must override it to produce output.
 */
using System;
using System.Xml;

namespace Script.InstructionMaker.DataV2
{
    /// <summary>
    /// Base implementation for content items that handle Xml serialization/deserialization.
    /// </summary>
    public class ContentItemDataBase : IContentItemData, IGUIDBasedItemData, IXMLInitializable, IXMLWritable
    {
        public Guid GUID { get; protected set; } = Guid.NewGuid();

        public Guid ParentGUID { get; set; } = Guid.Empty;
        
        public virtual void InitWithXml(XmlElement xmlElement)
        {
            if (xmlElement == null)
                throw new ArgumentNullException(nameof(xmlElement));

            // GUID is optional for backward compatibility
            if (xmlElement.HasAttribute("GUID"))
            {
                // Guid.Parse throws FormatException if the attribute is present but malformed.
                GUID = Guid.Parse(xmlElement.GetAttribute("GUID"));
            }
            
            if (TryParseParentGuidFromXMLNode(xmlElement, out var guid))
                ParentGUID = guid;
        }

        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, so a missing or empty
        /// ParentGUID returns false with Guid.Empty. A malformed value throws FormatException.
        /// </summary>
        public static bool TryParseParentGuidFromXMLNode(XmlElement element, out Guid guid)
        {
            guid = Guid.Empty;
            var src = element.GetAttribute("ParentGUID");
            
            if (string.IsNullOrEmpty(src))
                return false;

            guid = Guid.Parse(src);
            return true;
        }

        public virtual void WriteToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
        }
    }
}
