using System;
using RENVATRA.Data;

namespace RENVATRA.Documents
{
	/// <summary>
	/// A set of text styles looked up by name.
	/// </summary>
	public class TextStylesheet : XmlObjectCollectionBase<TextStyle>
	{
		public TextStylesheet()
		{
		}

		/// <summary>
		/// Gets the style of that name (null when there is none), or sets it: the value takes the
		/// name and replaces the style of that name, or is added when there is none. Names are
		/// compared exactly.
		/// </summary>
		public TextStyle this[string name]
		{
			get
			{
				int index = IndexOfName(name);
				return index < 0 ? null : this[index];
			}
			set
			{
				int index = IndexOfName(name);
				if (value == null)
				{
					if (index >= 0)
						RemoveAt(index);
					return;
				}
				value.Name = name;
				if (index >= 0)
					this[index] = value;
				else
					Add(value);
			}
		}

		public int IndexOfName(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] != null && this[i].Name == name)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Creates an independent copy of this stylesheet and its styles.
		/// </summary>
		public virtual TextStylesheet Clone()
		{
			TextStylesheet result = new TextStylesheet();
			CopyTo(result);
			return result;
		}

		/// <summary>
		/// Copies each style into the other sheet's style of the same name (so whatever is bound
		/// to that style sees the change), and adds a copy where the other sheet has none.
		/// </summary>
		public virtual void CopyTo(TextStylesheet other)
		{
			for (int i = 0; i < Count; i++)
			{
				TextStyle style = this[i];
				TextStyle existing = other[style.Name];
				if (existing != null)
					style.CopyTo(existing);
				else
					other.Add(style.Clone());
			}
		}

		protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
		{
			if (typeName.Equals(typeof(TextStyle).Name))
			{
				TextStyle style = new TextStyle();
				Add(style);
				newObject = style;
				return true;
			}
			newObject = null;
			return false;
		}
	}
}
