using RENVATRA.Data;

namespace RENVATRA.Documents
{
	/// <summary>
	/// A collection of text styles looked up by name.
	/// </summary>
	public class TextStylesheet : XmlObjectCollectionBase<TextStyle>
	{
		/// <summary>
		/// The first style of that name (ordinal, case-sensitive), or null. Setting replaces that
		/// style, or adds the value when there is none.
		/// </summary>
		public TextStyle this[string name]
		{
			get
			{
				int index = IndexOf(name);
				return index < 0 ? null : this[index];
			}
			set
			{
				int index = IndexOf(name);
				if (index < 0)
					Add(value);
				else
					this[index] = value;
			}
		}

		public int IndexOf(string name)
		{
			for (int i = 0; i < Count; i++)
				if (this[i] != null && name.Equals(this[i].Name))
					return i;
			return -1;
		}

		public virtual TextStylesheet Clone()
		{
			TextStylesheet result = new TextStylesheet();
			CopyTo(result);
			return result;
		}

		/// <summary>
		/// Replaces the other sheet's styles with clones of these.
		/// </summary>
		public virtual void CopyTo(TextStylesheet other)
		{
			other.Clear();
			foreach (TextStyle style in this)
				other.Add(style.Clone());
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
