using System;
using System.IO;
using System.Xml;

namespace Dalvatro.SYSADEX.Common.Serialization
{
	/// <summary>
	/// Handles the serialization of an object in to an valid xml data
	/// If you have questions about serialization in general please head to:
	/// <see cref="http://en.wikipedia.org/wiki/serialization"/>
	/// </summary>
	public class XmlSerializer : StreamSerializer
	{
		public override Object Deserialize(Stream aoXmlStream, Type atpObject)
		{
			// The full name is needed because this class shadows
			// System.Xml.Serialization.XmlSerializer.
			System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(atpObject);
			using (XmlReader reader = XmlReader.Create(aoXmlStream))
			{
				return deserializer.Deserialize(reader);
			}
		}

		public T Deserialize<T>(XmlNode node)
		{
			return (T)Deserialize(node, typeof(T));
		}

		public Object Deserialize(XmlNode node, Type atpObject)
		{
			// Round-trips through the node's markup text rather than reading the node directly.
			string lsObjectString = node.OuterXml;
			return Deserialize(lsObjectString, atpObject);
		}

		/// <summary>
		/// Transforms an object in to an xml data
		/// </summary>
		/// <param name="aoObject">The object to transform</param>
		/// <returns>XmlNode node with the object description</returns>
		public XmlNode Serialize(object aoObject)
		{
			if (aoObject == null) throw new ArgumentNullException("Argument cannot be null");
			XmlNode node = null;
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(aoObject.GetType());
			using (MemoryStream ms = new MemoryStream())
			{
				serializer.Serialize(ms, aoObject);
				// Rewinds the stream, or Load would start reading at its end.
				ms.Position = 0;
				XmlDocument doc = new XmlDocument();
				doc.Load(ms);
				// The node belongs to a new XmlDocument, so another document must import it before
				// appending.
				node = doc.DocumentElement;
			}
			return node;
		}
	}
}
