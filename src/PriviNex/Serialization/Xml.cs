using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PriviNex.Serialization
{

	/// <summary>
	/// Provides methods to serailize/deserailize to/from xml.
	/// </summary>
	public class Xml
	{
		private static readonly UTF8Encoding s_Encoding = new UTF8Encoding();

		/// <summary>
		/// Decodes with UTF-8 and keeps any byte order mark present in the bytes.
		/// </summary>
		private static string UTF8ByteArrayToString(Byte[] characters)
		{
			string constructedString = s_Encoding.GetString(characters);
			return (constructedString);
		}

		private static Byte[] StringToUTF8ByteArray(string pXmlString)
		{
			return s_Encoding.GetBytes(pXmlString);
		}

		/// <summary>
		/// Serializes an object to its xml representation
		/// </summary>
		/// <param name="pObject">The object to serialize</param>
		/// <param name="type">The type of the object being serialized</param>
		/// <returns>The xml string representation of the specified object</returns>
		public static string SerializeObject(Object pObject, Type type)
		{
			var memoryStream = new MemoryStream();
			var xs = new XmlSerializer(type);
			// UTF-8 without a byte order mark, so the returned string starts with the XML
			// declaration.
			var xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false));
			xs.Serialize(xmlTextWriter, pObject);
			return (UTF8ByteArrayToString(((MemoryStream)xmlTextWriter.BaseStream).ToArray()));
		}

		/// <summary>
		/// Converts an xml string back to its object representation
		/// </summary>
		/// <param name="xmlStr">The xml string representation of the object</param>
		/// <param name="type">The type of the object to deserialize to</param>
		/// <returns>The deserialized object</returns>
		public static object DeserializeObject(String xmlStr, Type type)
		{
			var xs = new XmlSerializer(type);
			// Encodes back to UTF-8; the reader then takes its encoding from the bytes and the
			// declaration.
			var memoryStream = new MemoryStream(StringToUTF8ByteArray(xmlStr));
			return xs.Deserialize(memoryStream);
		}
	}
}
