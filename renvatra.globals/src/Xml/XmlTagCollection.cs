using System;
using System.Collections.Generic;

namespace RENVATRA.Xml
{
	/// <summary>
	/// An ordered list of tags: the top level of a parsed document or the children of one tag.
	/// </summary>
	public class XmlTagCollection : List<XmlTag>
	{
		public XmlTagCollection()
			: base()
		{
		}

		/// <summary>
		/// Appends the tags in order; lets a collection initializer take whole arrays.
		/// </summary>
		public void Add(XmlTag[] tags)
		{
			if (tags != null)
				AddRange(tags);
		}

		/// <summary>
		/// Runs the action on every tag, each one before its children, depth first.
		/// </summary>
		public void DoRecursive(Action<XmlTag> action)
		{
			for (int i = 0; i < Count; i++)
			{
				XmlTag tag = this[i];
				action(tag);
				tag.Children.DoRecursive(action);
			}
		}
	}
}
