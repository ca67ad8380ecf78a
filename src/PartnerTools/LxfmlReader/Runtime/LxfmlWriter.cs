/*
 * Serializes an LxfmlDoc into an LXFML XML string. The static TryWrite checks for null and hands
 * off to a custom ILxfmlWriter or a default LxfmlWriter. The instance method wraps the document in
 * ExportableLxfmlDoc and runs XmlSerializer into a Utf8StringWriter, so the output declares UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.ExportableModels;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime
{
    public class LxfmlWriter : ILxfmlWriter
    {
        public static bool TryWrite(LxfmlDoc lxfml, out string rawLxfml, bool modelOutlineInConfigurations, ILxfmlWriter customWriter = null, bool verbose = true)
        {
            // A null document is logged when verbose and returns false, with rawLxfml set to null.
            if (lxfml == null)
            {
                if (verbose)
                    Debug.LogError("lxfmlDoc is NULL!");
                rawLxfml = null;
                return false;
            }

            var writer = customWriter ?? new LxfmlWriter();

            return writer.TryWrite(lxfml, out rawLxfml, modelOutlineInConfigurations, verbose);
        }

        public bool TryWrite(LxfmlDoc lxfml, out string rawLxfml, bool modelOutlineInConfigurations, bool verbose)
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = false
            };

            var stringBuilder = new StringBuilder();
            var xmlWriter = XmlWriter.Create(stringBuilder, settings);
            xmlWriter.WriteStartDocument();
            var serializer = new XmlSerializer(typeof(ExportableLxfmlDoc));

            // The empty namespace entry keeps XmlSerializer from adding its default xsi and xsd
            // namespace declarations to the root element.
            var ns = new XmlSerializerNamespaces(new []{ XmlQualifiedName.Empty });
            using (var sww = new Utf8StringWriter())
            {
                // modelOutlineInConfigurations is only passed on to the ExportableLxfmlDoc
                // constructor.
                serializer.Serialize(sww, new ExportableLxfmlDoc(lxfml, modelOutlineInConfigurations), ns);
                rawLxfml = sww.ToString();
            }

            // When verbose, the whole XML string is logged; the method returns true whenever
            // serialization does not throw.
            if (verbose)
                Debug.Log(rawLxfml);
            return true;
        }
    }

    /// <summary>
    /// StringWriter reports UTF-16 by default, and the XML declaration takes the writer's encoding,
    /// so this subclass makes the declaration read utf-8.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
