/*
 * Refers to a psalm tone by its id, resolving it through Globals.Modules on first read and caching
 * it. The id is written to and read from the "id" XML attribute, and equality compares ids.
 * Writing to a XAML package appends the tone's image, when there is one, ahead of a placeholder
 * paragraph. The package lists a single Melody content name, while GetContent returns a
 * zero-length array for every name.
 */
using System;
using System.Collections.Generic;
using RENVATRA.Documents;
using System.IO;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data.Formats;

namespace LANROTOR.Data.Packages
{
	public sealed class PsalmTonePackage : PackageBase<PsalmTonePackage>
	{
		#region Private Fields
		/// <summary>
		/// Filled once in the constructor with only the Melody name.
		/// </summary>
		private List<ContentName> contentNames;
		#endregion

		#region Private Methods
		public PsalmTonePackage()
			: base()
		{
			this.contentNames = new List<ContentName>();
			this.contentNames.Add( new ContentName( ContentType.Melody ) );
		}
		#endregion

		#region Public Methods
		public static PsalmTonePackage Create(PsalmTone psalmtone)
		{
			PsalmTonePackage package = PsalmTonePackage.Create();
			package.PsalmTone = psalmtone;
			return package;
		}

		#region QueryContentNames
		public override IList<ContentName> QueryContentNames()
		{
			// A copy is returned, so callers that change the list don't change the package's
			// names.
			List<ContentName> list = new List<ContentName>();
			foreach (ContentName name in this.contentNames)
				list.Add(name);
			return list;
		}
		#endregion

		#region GetContent
		public override Byte[] GetContent(ContentName name)
		{
			return new Byte[0];
		}
		#endregion
		#endregion

		#region Public Properties
		#region PsalmTone
		private PsalmTone cachedPsalmTone;
		private Guid psalmToneID = Guid.Empty;
		public PsalmTone PsalmTone
		{
			get
			{
				// The lookup runs only while nothing is cached and an id is set; if FindPsalmTone
				// returns null, it is tried again on every read.
				if (this.cachedPsalmTone == null && !this.psalmToneID.Equals(Guid.Empty))
					this.cachedPsalmTone = Globals.Modules.FindPsalmTone(this.psalmToneID);
				return this.cachedPsalmTone;
			}
			set
			{
				// Rejecting null keeps the id and the cached tone in step.
				if (value == null)
					throw new ArgumentNullException("value");
				this.psalmToneID = value.id;
				this.cachedPsalmTone = value;
			}
		}
		#endregion
		#endregion

		#region Overrides
		#region IsEmpty
		public override Boolean IsEmpty
		{
			get
			{
				// Reading PsalmTone here may trigger the lookup, so an id that can't be resolved
				// counts as empty.
				if (this.PsalmTone == null)
					return true;
				return false;
			}
		}
		#endregion

		#region Equals
		// Type-safe 'Equals'
		public override bool Equals(Object value)
		{
			// Is it the same type?
			if (!(value is PsalmTonePackage))
				return false;

			// Is it equal?
			if (this.psalmToneID == ((PsalmTonePackage)value).psalmToneID)
				return true;
			// Only ids are compared, so two packages naming the same tone are equal whatever they
			// have cached.
			return false;
		}
		#endregion

		#region GetHashCode
		public override Int32 GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		#region Name
		public override String Name
		{
			get
			{
				if (this.PsalmTone != null)
					return this.PsalmTone.Name;

				return "";
			}
		}
		#endregion
		#endregion

		#region XML
		#region ToAttributes
		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection attributes = base.ToAttributes();
			// The raw id is written even when the tone can't be resolved.
			attributes.AddAttribute("id", this.psalmToneID);
			return attributes;
		}
		#endregion

		#region TryReadingAttribute
		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "id":
					// Only the id is updated; the tone is looked up the next time PsalmTone is
					// read with nothing cached.
					return attribute.TryParseGuid(ref this.psalmToneID);
				default:
					return base.TryReadingAttribute(attribute);
			}
		}
		#endregion
		#endregion

		#region Writing to Xaml Package
		public override bool WriteToXamlPackage(XdmlPackage xdmlPackage, ContentName name, FormattingProperties properties)
		{
			PsalmTone psalmTone = this.PsalmTone;
			System.Windows.Media.Imaging.BitmapSource image = psalmTone == null ? null : psalmTone.image;
			if (image != null)
				xdmlPackage.AppendImage(image);

			// Add the Xaml content.
			xdmlPackage.AppendXaml("<Paragraph><Span><Run>#content#</Run></Span></Paragraph>");

			return true;
		}
		#endregion

		#region GetAssociatedRecords
		public override AssociatedRecordCollection GetAssociatedRecords()
		{
			AssociatedRecordCollection list = new AssociatedRecordCollection()
			{
				new AssociatedRecord()
				{
					Association = Association.Owns,
					LinkedTo = "",
					Record = this.PsalmTone
				}
			};
			return list;
		}
		#endregion
	}
}
