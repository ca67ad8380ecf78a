/*
 * Reads float attributes from XML nodes, logging a warning and using a default when one is missing
 * or cannot be parsed, and builds a transform matrix from translation, angle and axis attributes.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace SolsaRio
{
    public static class ParserUtility
    {
        public const string MissingExpectedAttributeWithDefaultValueMessageTemplate =
            "Missing expected attribute name: {0}.  Using a default value of {1}";

        public const string FailedParsingWithDefaultValueMessageTemplate =
            "Failed to parse attribute name: {0}'s value.  Using a default value of {1}";

        public static void TransformMatrixFromXmlNode(XmlNode node, out Matrix4x4 transformation)
        {
            var translation = new Vector3(FloatFromAttribute(node, "tx"), FloatFromAttribute(node, "ty"),
                FloatFromAttribute(node, "tz"));
            // The angle attribute is read in radians and converted to degrees for AngleAxis, so
            // for example 1.5708 becomes about 90.
            var angle = FloatFromAttribute(node, "angle") * Mathf.Rad2Deg;
            var axis = new Vector3(FloatFromAttribute(node, "ax"), FloatFromAttribute(node, "ay"),
                FloatFromAttribute(node, "az"));
            // Scale is fixed at one, and any missing attribute falls back to 0.
            transformation = Matrix4x4.TRS(translation, Quaternion.AngleAxis(angle, axis), Vector3.one);
        }

        public static float FloatFromAttribute(XmlNode node, string attributeName, float defaultValue = 0f)
        {
            var attribute = node.Attributes[attributeName];
            if (attribute == null)
            {
                Debug.LogWarning(string.Format(MissingExpectedAttributeWithDefaultValueMessageTemplate,
                    attributeName, defaultValue));
                return defaultValue;
            }

            try
            {
                // Parsing with the invariant culture makes a period the decimal separator whatever
                // the system locale is.
                return float.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                Debug.LogWarning(string.Format(FailedParsingWithDefaultValueMessageTemplate, attributeName,
                    defaultValue));
                return defaultValue;
            }
        }
    }
}
