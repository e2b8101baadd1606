/*
 * Stores name/value attribute pairs in a list with case-insensitive name lookup, plus helpers that
 * turn Guids and value arrays into strings and parse them back. The indexer, Remove and Contains
 * all work by name through IndexOf, which finds the first match. The indexer setter updates that
 * first match or appends a new pair, while AddAttribute always appends. XmlAttribute holds one
 * name and value and parses the value into common types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Serialization.Advanced;
using RENVATRA.Data;

namespace RENVATRA.Xml
{
	public sealed class XmlAttributeCollection : List<XmlAttribute>
	{
		public XmlAttributeCollection()
			: base()
		{
		}
		public XmlAttributeCollection(params XmlAttribute[] attributes)
			: base()
		{
			for (int i = 0; i < attributes.Length; i++)
			{
				Add(attributes[i]);
			}
		}

		public new string this[string name]
		{
			get
			{
				int index = IndexOf(name);
				// A missing name and a null value both read as an empty string, so callers cannot
				// tell them apart.
				if (index < 0) return "";
				string value = base[index].Value;
				return value == null ? "" : value;
			}
			set
			{
				int index = IndexOf(name);
				XmlAttribute attribute;
				if (index < 0)
				{
					attribute = new XmlAttribute();
					attribute.Name = name;
					attribute.Value = value;
					Add(attribute);
				}
				else
				{
					attribute = base[index];
					attribute.Value = value;
					base[index] = attribute;
				}
			}
		}

		public int IndexOf(string name)
		{
			// InvariantCultureIgnoreCase makes "Name" and "NAME" the same key.
			for (int i = 0; i < Count; i++)
				if (base[i].Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return i;

			return -1;
		}

		public new void Remove(string value)
		{
			int index = IndexOf(value);
			if (index >= 0) { RemoveAt(index); }
		}

		public new bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public void AddAttribute(string name, object value) { AddAttribute(name, value.ToString()); }
		/// <summary>
		/// The "N" format writes 32 hex digits without hyphens.
		/// </summary>
		public void AddAttribute(string name, Guid value) { AddAttribute(name, value.ToString("N")); }
		public void AddAttribute(string name, object[] values)
		{
			int i = 0;
			int c;
			StringBuilder result = new StringBuilder();
			// For example, {1, "a", 2} becomes "1|a|2". A null or empty array still adds the
			// attribute, with an empty value.
			if (values != null && (c = values.Length) > 0)
				while (true)
				{
					result.Append(values[i].ToString());
					i++;
					if (i >= c) { break; }
					result.Append("|");
				}

			AddAttribute(name, result.ToString());
		}

		public void AddAttributeIf(string name, string value, bool condition) { if (condition) { AddAttribute(name, value); } }
		public void AddAttributeIf(string name, object value, bool condition) { if (condition) { AddAttribute(name, value); } }
		public void AddAttributeIf(string name, Guid value, bool condition) { if (condition) { AddAttribute(name, value); } }
		public void AddAttributeIf(string name, object[] value, bool condition) { if (condition) { AddAttribute(name, value); } }

		public void AddAttribute(string name, string value)
		{
			// A null value adds nothing, so the attribute is absent rather than empty.
			if (value != null)
			{
				Add(new XmlAttribute(name, value));
			}
		}
	}

	public class XmlAttribute
	{
		public string Name, Value;

		public XmlAttribute() { }
		public XmlAttribute(string name, string value) { Name = name; Value = value; }

		public bool TryParseGuid(ref Guid value)
		{
			return DataUtilities.TryParseGuid(Value, ref value);
		}

		public bool TryParseDouble(ref double value)
		{
			// Parses with the current culture, and on failure overwrites value with 0 even though
			// it is passed by ref.
			return double.TryParse(Value, out value);
		}

		public bool TryParseEnum<T>(ref T value)
		{
			return DataUtilities.TryParseEnum<T>(Value, ref value);
		}

		public bool TryParseBoolean(ref bool value) { return bool.TryParse(Value, out value); }

		public bool TryParseInt32(ref int value) { return int.TryParse(Value, out value); }

		public bool TryParseInt64(ref long value) { return long.TryParse(Value, out value); }

		public bool TryParseStrings(ref string[] value)
		{
			// A null Value leaves the array unchanged. Otherwise splitting on '|' reverses the
			// array form of AddAttribute, so "1|a|2" gives three strings.
			if (Value == null) return false;

			value = Value.Split(new char[] { '|' });
			return true;
		}

		public XmlAttribute Clone()
		{
			return new XmlAttribute(Name, Value);
		}
	}
}
