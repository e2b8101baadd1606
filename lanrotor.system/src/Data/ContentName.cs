using System;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Formats;

namespace LANROTOR.Data
{
	/// <summary>
	/// Names one piece of a package's content: its type, its storage format and the name shown
	/// for it. Default, Empty, Stanzas, Authors and Copyrights are shared markers compared by
	/// reference.
	/// </summary>
	public sealed class ContentName : XmlObjectBase
	{
		/// <summary>
		/// Defers the choice to the service format.
		/// </summary>
		public static readonly ContentName Default = new ContentName(ContentType.Empty, null, "Default");

		/// <summary>
		/// No content (only the caption).
		/// </summary>
		public static readonly ContentName Empty = new ContentName(ContentType.Empty, null, "None");

		public static readonly ContentName Stanzas = new ContentName(ContentType.Empty, null, "Stanzas");
		public static readonly ContentName Authors = new ContentName(ContentType.Empty, null, "Authors");
		public static readonly ContentName Copyrights = new ContentName(ContentType.Empty, null, "Copyrights");

		private string name = "";
		private Guid typeId = Guid.Empty;
		private ContentType type;
		private IContentFormat format;
		private Guid valueID = Guid.NewGuid();

		public ContentName()
		{
		}

		public ContentName(ContentType type)
			: this(type, null)
		{
		}

		public ContentName(ContentType type, IContentFormat format)
			: this(type, format, type == null ? "" : type.Name)
		{
		}

		public ContentName(ContentType type, IContentFormat format, string name)
		{
			this.type = type;
			this.typeId = type == null ? Guid.Empty : type.id;
			this.format = format;
			this.name = name ?? "";
		}

		public string Name
		{
			get { return name; }
			set
			{
				if (value == null)
					value = "";
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		/// <summary>
		/// Only the id is stored; the type is looked up among the open modules on first use.
		/// </summary>
		public ContentType Type
		{
			get
			{
				if (type == null)
					type = Globals.FindContentType(typeId);
				return type;
			}
		}

		public IContentFormat Format
		{
			get { return format; }
		}

		/// <summary>
		/// The icon of this content's type, shared with ContentTypeImage; null for types it has none for.
		/// </summary>
		public System.Windows.Media.ImageSource Image
		{
			get { return ContentTypeImage.GetImage(Type); }
		}

		/// <summary>
		/// The key of this content's bytes in the module's ContentPackageValues.
		/// </summary>
		public Guid ValueID
		{
			get { return valueID; }
		}

		public bool HasStanzas
		{
			get { return format != null && format.SupportsStanzas; }
		}

		/// <summary>
		/// Rich text content goes into the word index; music, MIDI and Bible markup do not.
		/// </summary>
		public bool IndexContent
		{
			get { return format is XdmlContentFormat || format is XdmlStanzasContentFormat || format is XdmlPackageContentFormat; }
		}

		/// <summary>
		/// A copy with its own ValueID, so the copy's content is stored apart from this one's.
		/// </summary>
		public ContentName Clone()
		{
			ContentName clone = new ContentName(type, format, name);
			clone.typeId = typeId;
			return clone;
		}

		public override string ToString()
		{
			return name;
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			attributes.AddAttribute("Name", name);
			attributes.AddAttribute("Type", typeId);
			attributes.AddAttribute("ValueID", valueID);
			if (format != null)
				attributes.AddAttribute("Format", format.InternalName);
			return attributes;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "Name":
					name = attribute.Value;
					return true;
				case "Type":
					type = null;
					return attribute.TryParseGuid(ref typeId);
				case "ValueID":
					return attribute.TryParseGuid(ref valueID);
				case "Format":
					format = (ContentFormatBase)attribute.Value;
					return true;
			}
			return base.TryReadingAttribute(attribute);
		}
	}
}
