/*
 * Contract for an object that writes itself out as XML attributes and reads them back one
 * attribute at a time. It exposes named child collections, parsed properties created by type name,
 * and properties kept as raw unparsed text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENVATRA.Xml;

namespace RENVATRA.Data
{
    public interface IXmlObject : INotifyPropertyChanged
	{
		event EventHandler Changed;

        XmlAttributeCollection ToAttributes();
        bool TryReadingAttribute(XmlAttribute attribute);

		Dictionary<string, IXmlCollection> Collections { get; }
		List<string> Properties { get; }
		IXmlObject GetProperty(string name);
		bool TrySettingProperty(string name, string typeName, object context,
			out IXmlObject o);

		List<string> UnparsedProperties { get; }
		string GetUnparsedProperty(string name);
		bool TrySettingUnparsedProperty(string name, string text);

		string DefaultProperty { get; }
	} 
}
