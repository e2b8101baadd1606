using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SystemXml = System.Xml;

namespace RENVATRA.Data
{
	/// <summary>
	/// Writes an IXmlObject as one element named after its type and reads it back.
	/// </summary>
	/// <remarks>
	/// <para>The element holds the object's attributes (ToAttributes), then one child element per
	/// unparsed property holding its text, one per property holding the property's own element,
	/// and one per collection holding an element for each item. The items of the collection that
	/// DefaultProperty names are written straight into the object's element, without a wrapper.</para>
	/// <para>When reading, a child element named after an unparsed property, a property or a
	/// collection is read as such; any other child is content of DefaultProperty.</para>
	/// </remarks>
	public static class XmlObjectSerializer
	{
		/// <summary>
		/// The element that holds the objects written by WriteObjects.
		/// </summary>
		public const string ObjectsElementName = "Objects";

		#region Writing

		public static string WriteObject(IXmlObject o)
		{
			if (o == null)
				return "";
			var sb = new StringBuilder();
			using (SystemXml.XmlWriter writer = CreateWriter(sb))
			{
				WriteElement(writer, o);
			}
			return sb.ToString();
		}

		public static string WriteObjects<T>(IEnumerable<T> objects) where T : IXmlObject
		{
			var sb = new StringBuilder();
			using (SystemXml.XmlWriter writer = CreateWriter(sb))
			{
				writer.WriteStartElement(ObjectsElementName);
				if (objects != null)
				{
					foreach (T o in objects)
					{
						if (o != null)
							WriteElement(writer, o);
					}
				}
				writer.WriteEndElement();
			}
			return sb.ToString();
		}

		private static SystemXml.XmlWriter CreateWriter(StringBuilder sb)
		{
			var settings = new SystemXml.XmlWriterSettings { OmitXmlDeclaration = true };
			return SystemXml.XmlWriter.Create(sb, settings);
		}

		private static void WriteElement(SystemXml.XmlWriter writer, IXmlObject o)
		{
			writer.WriteStartElement(o.GetType().Name);

			RENVATRA.Xml.XmlAttributeCollection attributes = o.ToAttributes();
			if (attributes != null)
			{
				foreach (RENVATRA.Xml.XmlAttribute attribute in attributes)
					writer.WriteAttributeString(attribute.Name, attribute.Value ?? "");
			}

			List<string> unparsed = o.UnparsedProperties;
			if (unparsed != null)
			{
				foreach (string name in unparsed)
				{
					string text = o.GetUnparsedProperty(name);
					if (text == null)
						continue;
					writer.WriteStartElement(name);
					writer.WriteString(text);
					writer.WriteEndElement();
				}
			}

			List<string> properties = o.Properties;
			if (properties != null)
			{
				foreach (string name in properties)
				{
					IXmlObject value = o.GetProperty(name);
					if (value == null)
						continue;
					if (name == o.DefaultProperty)
					{
						WriteElement(writer, value);
						continue;
					}
					writer.WriteStartElement(name);
					WriteElement(writer, value);
					writer.WriteEndElement();
				}
			}

			Dictionary<string, IXmlCollection> collections = o.Collections;
			if (collections != null)
			{
				foreach (KeyValuePair<string, IXmlCollection> collection in collections)
				{
					if (collection.Value == null)
						continue;
					bool isDefault = collection.Key == o.DefaultProperty;
					if (!isDefault)
						writer.WriteStartElement(collection.Key);
					WriteItems(writer, collection.Value);
					if (!isDefault)
						writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// A collection that lists itself among its collections has its items written, not its
		/// own element again.
		/// </summary>
		private static void WriteItems(SystemXml.XmlWriter writer, IXmlCollection collection)
		{
			var items = collection as IEnumerable;
			if (items == null)
				return;
			foreach (object item in items)
			{
				var xmlItem = item as IXmlObject;
				if (xmlItem != null)
					WriteElement(writer, xmlItem);
			}
		}

		#endregion

		#region Reading

		public static T ParseObject<T>(string xml) where T : IXmlObject, new()
		{
			return ParseObject<T>(xml, null);
		}

		/// <summary>
		/// Returns null (default(T)) when the text is empty or is no well-formed XML; the failure is
		/// logged.
		/// </summary>
		public static T ParseObject<T>(string xml, object context) where T : IXmlObject, new()
		{
			if (string.IsNullOrEmpty(xml))
				return default(T);
			try
			{
				SystemXml.XmlElement root = LoadRoot(xml);
				T o = new T();
				ReadElement(root, o, context);
				return o;
			}
			catch (SystemXml.XmlException ex)
			{
				AppUtilities.AppLog.WriteLine("XmlObjectSerializer.ParseObject<" + typeof(T).Name + ">: " + ex.Message);
				return default(T);
			}
		}

		public static List<T> ParseObjects<T>(string xml) where T : IXmlObject, new()
		{
			return ParseObjects<T>(xml, null);
		}

		/// <summary>
		/// Reads every child of the root element whose name is T's type name. Empty or malformed
		/// text gives an empty list.
		/// </summary>
		public static List<T> ParseObjects<T>(string xml, object context) where T : IXmlObject, new()
		{
			var result = new List<T>();
			if (string.IsNullOrEmpty(xml))
				return result;
			try
			{
				SystemXml.XmlElement root = LoadRoot(xml);
				foreach (SystemXml.XmlNode node in root.ChildNodes)
				{
					var element = node as SystemXml.XmlElement;
					if (element == null || element.LocalName != typeof(T).Name)
						continue;
					T o = new T();
					ReadElement(element, o, context);
					result.Add(o);
				}
			}
			catch (SystemXml.XmlException ex)
			{
				AppUtilities.AppLog.WriteLine("XmlObjectSerializer.ParseObjects<" + typeof(T).Name + ">: " + ex.Message);
				result.Clear();
			}
			return result;
		}

		private static SystemXml.XmlElement LoadRoot(string xml)
		{
			var document = new SystemXml.XmlDocument();
			document.LoadXml(xml);
			if (document.DocumentElement == null)
				throw new SystemXml.XmlException("The text holds no element.");
			return document.DocumentElement;
		}

		private static void ReadElement(SystemXml.XmlElement element, IXmlObject o, object context)
		{
			foreach (SystemXml.XmlAttribute attribute in element.Attributes)
				o.TryReadingAttribute(new RENVATRA.Xml.XmlAttribute(attribute.LocalName, attribute.Value));

			List<string> unparsed = o.UnparsedProperties ?? new List<string>();
			List<string> properties = o.Properties ?? new List<string>();
			Dictionary<string, IXmlCollection> collections = o.Collections ?? new Dictionary<string, IXmlCollection>();
			string defaultProperty = o.DefaultProperty;

			foreach (SystemXml.XmlNode node in element.ChildNodes)
			{
				var child = node as SystemXml.XmlElement;
				if (child == null)
					continue;
				string name = child.LocalName;

				IXmlCollection collection;
				if (unparsed.Contains(name))
				{
					o.TrySettingUnparsedProperty(name, child.InnerText);
				}
				else if (properties.Contains(name))
				{
					SystemXml.XmlElement valueElement = FirstElement(child);
					if (valueElement != null)
						ReadProperty(o, name, valueElement, context);
				}
				else if (collections.TryGetValue(name, out collection) && collection != null)
				{
					foreach (SystemXml.XmlNode itemNode in child.ChildNodes)
					{
						var itemElement = itemNode as SystemXml.XmlElement;
						if (itemElement != null)
							ReadItem(collection, itemElement, context);
					}
				}
				else
				{
					// Content that names no property goes to the default one; what that does not
					// take is kept as an unparsed (dynamic) property.
					bool taken = false;
					if (!string.IsNullOrEmpty(defaultProperty))
					{
						if (collections.TryGetValue(defaultProperty, out collection) && collection != null)
							taken = ReadItem(collection, child, context);
						else if (properties.Contains(defaultProperty))
							taken = ReadProperty(o, defaultProperty, child, context);
					}
					if (!taken)
						o.TrySettingUnparsedProperty(name, child.InnerText);
				}
			}
		}

		private static bool ReadProperty(IXmlObject o, string name, SystemXml.XmlElement valueElement, object context)
		{
			IXmlObject value;
			if (!o.TrySettingProperty(name, valueElement.LocalName, context, out value) || value == null)
				return false;
			ReadElement(valueElement, value, context);
			return true;
		}

		private static bool ReadItem(IXmlCollection collection, SystemXml.XmlElement itemElement, object context)
		{
			IXmlObject item;
			if (!collection.TryAppendingType(itemElement.LocalName, context, out item) || item == null)
				return false;
			ReadElement(itemElement, item, context);
			return true;
		}

		private static SystemXml.XmlElement FirstElement(SystemXml.XmlElement parent)
		{
			foreach (SystemXml.XmlNode node in parent.ChildNodes)
			{
				var element = node as SystemXml.XmlElement;
				if (element != null)
					return element;
			}
			return null;
		}

		#endregion
	}
}
