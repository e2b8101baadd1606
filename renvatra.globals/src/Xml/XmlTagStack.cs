using System.Collections.Generic;

namespace RENVATRA.Xml
{
	/// <summary>
	/// A stack of tags that can also be read by index, bottom (first pushed) at 0.
	/// </summary>
	public class XmlTagStack : List<XmlTag>
	{
		public void Push(XmlTag tag)
		{
			Add(tag);
		}

		/// <summary>
		/// Removes and returns the top tag; null when the stack is empty.
		/// </summary>
		public XmlTag Pop()
		{
			if (Count == 0)
				return null;
			XmlTag tag = this[Count - 1];
			RemoveAt(Count - 1);
			return tag;
		}

		public XmlTag Peek()
		{
			return Count == 0 ? null : this[Count - 1];
		}
	}
}
