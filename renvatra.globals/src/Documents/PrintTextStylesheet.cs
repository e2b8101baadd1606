using RENVATRA.Data;

namespace RENVATRA.Documents
{
	/// <summary>
	/// The print styles of a document, one per PrintStyleNames entry. A new sheet is empty.
	/// </summary>
	public class PrintTextStylesheet : TextStylesheet
	{
		private bool forceText;
		private int linesAfterCaption;
		private SubcaptionSeparator subcaptionSeparator = SubcaptionSeparator.Colon;

		/// <summary>
		/// When set, elements shown with this sheet use their text, not their music or setting.
		/// </summary>
		public bool ForceText
		{
			get { return forceText; }
			set { if (forceText != value) { forceText = value; OnPropertyChanged("ForceText"); } }
		}

		/// <summary>
		/// Empty lines written after a heading or rubric.
		/// </summary>
		public int LinesAfterCaption
		{
			get { return linesAfterCaption; }
			set { if (linesAfterCaption != value) { linesAfterCaption = value; OnPropertyChanged("LinesAfterCaption"); } }
		}

		/// <summary>
		/// What stands between a subcaption's number and its title.
		/// </summary>
		public SubcaptionSeparator SubcaptionSeparator
		{
			get { return subcaptionSeparator; }
			set { if (subcaptionSeparator != value) { subcaptionSeparator = value; OnPropertyChanged("SubcaptionSeparator"); } }
		}

		protected override RENVATRA.Xml.XmlAttributeCollection ToAttributes()
		{
			RENVATRA.Xml.XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttributeIf("ForceText", true, forceText);
			attributes.AddAttributeIf("LinesAfterCaption", linesAfterCaption, linesAfterCaption != 0);
			attributes.AddAttributeIf("SubcaptionSeparator", subcaptionSeparator, subcaptionSeparator != SubcaptionSeparator.Colon);
			return attributes;
		}

		protected override bool TryReadingAttribute(RENVATRA.Xml.XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "ForceText": return attribute.TryParseBoolean(ref forceText);
				case "LinesAfterCaption": return attribute.TryParseInt32(ref linesAfterCaption);
				case "SubcaptionSeparator": return attribute.TryParseEnum(ref subcaptionSeparator);
			}
			return base.TryReadingAttribute(attribute);
		}

		/// <summary>
		/// The style of that name, or null when the sheet has none.
		/// </summary>
		public PrintTextStyle this[PrintStyleNames name]
		{
			get { return this[name.ToString()] as PrintTextStyle; }
			set { this[name.ToString()] = value; }
		}

		public override TextStylesheet Clone()
		{
			PrintTextStylesheet result = new PrintTextStylesheet();
			CopyTo(result);
			result.ForceText = ForceText;
			result.LinesAfterCaption = LinesAfterCaption;
			result.SubcaptionSeparator = SubcaptionSeparator;
			return result;
		}

		protected override bool TryAppendingType(string typeName, object context, out IXmlObject newObject)
		{
			if (typeName.Equals(typeof(PrintTextStyle).Name))
			{
				PrintTextStyle style = new PrintTextStyle();
				Add(style);
				newObject = style;
				return true;
			}
			return base.TryAppendingType(typeName, context, out newObject);
		}
	}
}
