using RENVATRA.Xml;

namespace RENVATRA.Documents
{
	/// <summary>
	/// Text style for printed documents that adds letter case, prefix and suffix to the base
	/// style.
	/// </summary>
	public class PrintTextStyle : TextStyle, ITextTransformation
	{
		private LetterCase letterCase;
		private string prefix = "";
		private string suffix = "";

		public LetterCase LetterCase
		{
			get { return letterCase; }
			set { if (letterCase != value) { letterCase = value; OnPropertyChanged("LetterCase"); } }
		}

		public string Prefix
		{
			get { return prefix; }
			set { if (prefix != value) { prefix = value; OnPropertyChanged("Prefix"); } }
		}

		public string Suffix
		{
			get { return suffix; }
			set { if (suffix != value) { suffix = value; OnPropertyChanged("Suffix"); } }
		}

		public override TextStyle Clone()
		{
			PrintTextStyle clone = new PrintTextStyle();
			CopyTo(clone);
			return clone;
		}

		/// <summary>
		/// The transformation is copied only to another style that has one.
		/// </summary>
		public override void CopyTo(TextStyle otherStyle)
		{
			base.CopyTo(otherStyle);
			ITextTransformation other = otherStyle as ITextTransformation;
			if (other != null)
			{
				other.LetterCase = LetterCase;
				other.Prefix = Prefix;
				other.Suffix = Suffix;
			}
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttributeIf("LetterCase", letterCase.ToString(), letterCase != default(LetterCase));
			attributes.AddAttributeIf("Prefix", prefix, !string.IsNullOrEmpty(prefix));
			attributes.AddAttributeIf("Suffix", suffix, !string.IsNullOrEmpty(suffix));
			return attributes;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "LetterCase": return attribute.TryParseEnum(ref letterCase);
				case "Prefix": prefix = attribute.Value; return true;
				case "Suffix": suffix = attribute.Value; return true;
			}
			return base.TryReadingAttribute(attribute);
		}
	}
}
