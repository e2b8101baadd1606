using System;
using RENVATRA.Data;
using RENVATRA.Xml;

namespace LANROTOR.Data
{
	/// <summary>
	/// The formatted text (XAML) of one stanza, kept by the stanza's ID; the content of the rich
	/// text stanzas format (see Formats.XdmlStanzasContentFormat).
	/// </summary>
	public sealed class StanzaText : XmlObjectBase
	{
		private Guid stanzaID;
		private string xaml = "";

		public StanzaText()
		{
		}

		public StanzaText(Guid stanzaID, string xaml)
		{
			this.stanzaID = stanzaID;
			this.xaml = xaml ?? "";
		}

		public Guid StanzaID
		{
			get { return this.stanzaID; }
		}

		public string Xaml
		{
			get { return this.xaml; }
			set
			{
				if (String.Equals(this.xaml, value))
					return;
				this.xaml = value ?? "";
				OnPropertyChanged("Xaml");
			}
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection result = base.ToAttributes();
			result.AddAttribute("StanzaID", this.stanzaID);
			result.AddAttribute("Xaml", this.xaml);
			return result;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "StanzaID":
					return attribute.TryParseGuid(ref this.stanzaID);
				case "Xaml":
					this.xaml = attribute.Value;
					return true;
				default:
					return base.TryReadingAttribute(attribute);
			}
		}
	}

	/// <summary>
	/// The texts of the stanzas of a package, one per stanza.
	/// </summary>
	public sealed class StanzaTextCollection : XmlObjectCollection<StanzaText>
	{
		/// <summary>
		/// The text of the stanza with that ID, or null when it has none.
		/// </summary>
		public StanzaText Find(Guid stanzaID)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i].StanzaID.Equals(stanzaID))
					return this[i];
			}
			return null;
		}
	}
}
