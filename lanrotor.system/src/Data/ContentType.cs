using System;
using RENVATRA.Data;
using LANROTOR.Data.Formats;

namespace LANROTOR.Data
{
	/// <summary>
	/// A kind of content a package holds (title, text, melody, setting, tune). The built-in kinds
	/// are shared instances with fixed ids, so callers compare them by reference.
	/// </summary>
	public sealed class ContentType : ModuleRecordBase<ContentType, ContentTypes>
	{
		private static RecordFieldSchema[] _schema = new RecordFieldSchema[]
		{
			new RecordFieldSchema("id", typeof(Guid), true, false),
			new RecordFieldSchema("created3", typeof(Int64)),
			new RecordFieldSchema("createdBy", typeof(string), 50),
			new RecordFieldSchema("modified3", typeof(Int64)),
			new RecordFieldSchema("modifiedBy", typeof(string), 50),
			new RecordFieldSchema("position", typeof(int)),
			new RecordFieldSchema("name", typeof(string), 150)
		};

		/// <summary>
		/// No content; its id is Guid.Empty, which Globals.FindContentType maps to it.
		/// </summary>
		public static ContentType Empty;
		public static ContentType Title;
		public static ContentType Text;
		public static ContentType Melody;
		public static ContentType Setting;
		public static ContentType Tune;

		static ContentType()
		{
			Empty = CreateBuiltIn(Guid.Empty, "None");
			Title = CreateBuiltIn(new Guid("5b0b3f0e7c1d4c1a9a52d1f3c4e2a001"), "Title");
			Text = CreateBuiltIn(new Guid("5b0b3f0e7c1d4c1a9a52d1f3c4e2a002"), "Text");
			Melody = CreateBuiltIn(new Guid("5b0b3f0e7c1d4c1a9a52d1f3c4e2a003"), "Melody");
			Setting = CreateBuiltIn(new Guid("5b0b3f0e7c1d4c1a9a52d1f3c4e2a004"), "Setting");
			Tune = CreateBuiltIn(new Guid("5b0b3f0e7c1d4c1a9a52d1f3c4e2a005"), "Tune");
		}

		private static ContentType CreateBuiltIn(Guid id, string name)
		{
			ContentType type = CreateDefault();
			type.id = id;
			type.Name = name;
			return type;
		}

		protected override RecordFieldSchema[] schema
		{
			get { return _schema; }
		}

		/// <summary>
		/// The formats content of this type can be stored in, the usual one first: text as text
		/// (plain, with images, in stanzas or as BML), melody and setting as sliced music or
		/// images, a tune as MIDI. Empty and Title hold no content; other types allow every format.
		/// </summary>
		public IContentFormat[] supportedFormats
		{
			get
			{
				if (this == Empty || this == Title)
					return new IContentFormat[0];
				if (this == Text)
					return new IContentFormat[] { ContentFormats.Text, ContentFormats.TextWithImages, ContentFormats.SlicedText, ContentFormats.Bml };
				if (this == Melody || this == Setting)
					return new IContentFormat[] { ContentFormats.SlicedMusic, ContentFormats.TextWithImages };
				if (this == Tune)
					return new IContentFormat[] { ContentFormats.Midi };
				return ContentFormats.GetFormats();
			}
		}

		public override string ToString()
		{
			return this.Name;
		}
	}

	/// <summary>
	/// The content types of a module; the built-in types are its defaults, so Find returns
	/// ContentType.Empty for an unknown id.
	/// </summary>
	public sealed class ContentTypes : ModuleRecordsetBase<ContentType, ContentTypes>
	{
		public ContentTypes(ModuleBase module)
			: base(module, new string[] { "position", "name" })
		{
			this.Name = "Content Types";
		}

		protected override ContentType[] GetDefaults()
		{
			return new ContentType[]
			{
				ContentType.Empty,
				ContentType.Title,
				ContentType.Text,
				ContentType.Melody,
				ContentType.Setting,
				ContentType.Tune
			};
		}
	}
}
