using RENVATRA.Data;

namespace RENVATRA.Documents
{
	/// <summary>
	/// The print styles of a document, one per PrintStyleNames entry. A new sheet is empty.
	/// </summary>
	public class PrintTextStylesheet : TextStylesheet
	{
		private bool forceText;

		/// <summary>
		/// When set, elements shown with this sheet use their text, not their music or setting.
		/// </summary>
		public bool ForceText
		{
			get { return forceText; }
			set { if (forceText != value) { forceText = value; OnPropertyChanged("ForceText"); } }
		}

		protected override RENVATRA.Xml.XmlAttributeCollection ToAttributes()
		{
			RENVATRA.Xml.XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttributeIf("ForceText", true, forceText);
			return attributes;
		}

		protected override bool TryReadingAttribute(RENVATRA.Xml.XmlAttribute attribute)
		{
			if (attribute.Name == "ForceText")
				return attribute.TryParseBoolean(ref forceText);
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
