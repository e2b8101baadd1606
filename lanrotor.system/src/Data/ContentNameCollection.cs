/*
 * Holds an ordered list of ContentName items read from XML, with lookups by name or by
 * ContentType. It also turns a list of names kept in one attribute string into items and back.
 */
namespace LANROTOR.Data
{
	using RENVATRA;
	using RENVATRA.Data;
	using RENVATRA.Xml;
	using System;
	using System.Collections.Generic;

	public class ContentNameCollection : XmlObjectCollectionBase<ContentName>
	{
		public ContentName Find(string name)
		{
			// A null or empty name returns null without scanning the list.
			if (name == null || name.Length == 0)
			{
				return null;
			}
			ContentName cn;
			for (int i = 0; i < Count; ++i)
			{
				cn = this[i];
				// Names are compared exactly and case-sensitively, and the first match wins.
				if (cn.Name.Equals(name))
				{
					return cn;
				}
			}
			return null;
		}

		public ContentName Find(ContentType type)
		{
			if (type == null)
			{
				return null;
			}
			ContentName cn;
			for (int i = 0; i < Count; ++i)
			{
				cn = this[i];
				// Types are matched by reference, not by value.
				if (cn.Type == type)
				{
					return cn;
				}
			}
			return null;
		}

		public bool Contains(ContentType type)
		{
			return (Find(type) != null);
		}

		/// <summary>
		/// Splits the attribute string and resolves each name against the supplied list. Names that
		/// are not found are logged and skipped, so the result can be shorter than the input, and
		/// repeated names are added once for each time they appear.
		/// </summary>
		public static ContentNameCollection PreLoad(IList<ContentName> contentNames, string value)
		{
			ContentNameCollection result = new ContentNameCollection();
			foreach (string name in DataUtilities.PreLoadStringsForAttribute(value))
			{
				var item = FindName(contentNames, name);
				if (item == null)
				{
					AppUtilities.AppLog.WriteLine("ContentNameCollection.PreLoad: \"" + name + "\" is not recognizable as a ContentName.");
					continue;
				}
				result.Add(item);
			}
			return result;
		}

		/// <summary>
		/// Writes the reverse of PreLoad: each item's Name in order, joined into one attribute
		/// string.
		/// </summary>
		public static string PreSave(ContentNameCollection value)
		{
			string[] strings = new string[value.Count];
			for (int i = 0; i < value.Count; ++i)
			{
				strings[i] = value[i].Name;
			}
			return DataUtilities.PreSaveStringsForAttribute(strings);
		}

		public static ContentName FindName(IList<ContentName> contentNames, string name)
		{
			ContentName cn;
			for (int i = 0; i < contentNames.Count; ++i)
			{
				cn = contentNames[i];
				if (cn.Name.Equals(name))
				{
					return cn;
				}
			}
			return null;
		}

		protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
		{
			// Only the "ContentName" element is accepted. The new empty item is added before it is
			// returned, so the caller fills in the item that is already in the list.
			if (typeName.Equals("ContentName"))
			{
				ContentName item = new ContentName();
				Add(item);
				newObject = item;
				return true;
			}
			newObject = null;
			return false;
		}
	}
}
