/*
 * Defines the service format record, which decides how hymns, readings, propers and liturgy are
 * shown. Each of the four groups is a GroupFormat kept in a string field: PreLoadField parses it
 * on load and PreSaveField serializes it on save. The include flags are plain bool fields with
 * fallback values. Four built-in formats are made in the static constructor, and ApplyFormatting
 * derives a new format from an existing one plus a formatting context. SetDefaultSubcaptionValues
 * must run after all four groups are set, because it reads and writes each of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANROTOR.Data {
	public sealed class ServiceFormat : ModuleRecordBase<ServiceFormat, ServiceFormats>, INotifyPropertyChanged, IServiceFormat {
		protected override RENVATRA.Data.RecordFieldSchema[] schema { get { return _schema; } }
		private static RENVATRA.Data.RecordFieldSchema[] _schema = new RENVATRA.Data.RecordFieldSchema[] {
				new RENVATRA.Data.RecordFieldSchema("id", typeof(Guid), true, false),
				new RENVATRA.Data.RecordFieldSchema("created3", typeof(long)),
				new RENVATRA.Data.RecordFieldSchema("createdBy", typeof(string), 50),
				new RENVATRA.Data.RecordFieldSchema("modified3", typeof(long)),
				new RENVATRA.Data.RecordFieldSchema("modifiedBy", typeof(string), 50),
				new RENVATRA.Data.RecordFieldSchema("name", typeof(string), 150),
				new RENVATRA.Data.RecordFieldSchema("hymns", typeof(string)),
				new RENVATRA.Data.RecordFieldSchema("readings", typeof(string)),
				new RENVATRA.Data.RecordFieldSchema("propers", typeof(string)),
				new RENVATRA.Data.RecordFieldSchema("liturgy", typeof(string)),
				new RENVATRA.Data.RecordFieldSchema("includeChantPointing", typeof(bool)),
				new RENVATRA.Data.RecordFieldSchema("includeHeadings", typeof(bool)),
				new RENVATRA.Data.RecordFieldSchema("includeStanzaNumbers", typeof(bool)),
				new RENVATRA.Data.RecordFieldSchema("includeVerseNumbers", typeof(bool)),
				new RENVATRA.Data.RecordFieldSchema("includeWordsOfChristInRed", typeof(bool))
			};

		/// <summary>
		/// These built-ins are offered by ServiceFormats.GetDefaults; each gets an id fixed in
		/// code, and the four ids differ only in their final byte.
		/// </summary>
		public static ServiceFormat Default, TextOnly, TitleOnly, HymnList;
		static ServiceFormat() {
			//
			// Default
			//
			Default = CreateDefault();
			Default.id = new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
			Default.Name = "Default";
			// Default and TextOnly get the same group settings and leave caption visibility at its
			// default, whereas TitleOnly and HymnList set it to Show.
			Default.HymnFormat = new GroupFormat { CaptionName = CaptionNameSource.PackageName, ContentType = ContentType.Text };
			Default.ReadingFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, ContentType = ContentType.Text };
			Default.ProperFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, ContentType = ContentType.Text };
			Default.LiturgyFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, ContentType = ContentType.Text };
			Default.SetDefaultSubcaptionValues();
			//
			// TextOnly
			//
			TextOnly = CreateDefault();
			TextOnly.id = new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01);
			TextOnly.Name = "Text Only";
			TextOnly.HymnFormat = new GroupFormat { CaptionName = CaptionNameSource.PackageName, ContentType = ContentType.Text };
			TextOnly.ReadingFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, ContentType = ContentType.Text };
			TextOnly.ProperFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, ContentType = ContentType.Text };
			TextOnly.LiturgyFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, ContentType = ContentType.Text };
			TextOnly.SetDefaultSubcaptionValues();
			//
			// TitleOnly
			//
			TitleOnly = CreateDefault();
			TitleOnly.id = new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02);
			TitleOnly.Name = "Title Only";
			TitleOnly.HymnFormat = new GroupFormat { CaptionName = CaptionNameSource.PackageName, CaptionVisibility = CaptionVisibility.Show, ContentType = ContentType.Title };
			TitleOnly.ReadingFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, CaptionVisibility = CaptionVisibility.Show, ContentType = ContentType.Title };
			TitleOnly.ProperFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, CaptionVisibility = CaptionVisibility.Show, ContentType = ContentType.Title };
			TitleOnly.LiturgyFormat = new GroupFormat { CaptionName = CaptionNameSource.ElementName, CaptionVisibility = CaptionVisibility.Show, ContentType = ContentType.Title };
			TitleOnly.SetDefaultSubcaptionValues();
			//
			// HymnList
			//
			HymnList = CreateDefault();
			HymnList.id = new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03);
			HymnList.Name = "Hymn List";
			HymnList.HymnFormat = new GroupFormat { CaptionName = CaptionNameSource.PackageName, CaptionVisibility = CaptionVisibility.Show, ContentType = ContentType.Title };
			// The hidden groups keep every other setting at the GroupFormat defaults: element-name
			// captions and text content.
			HymnList.ReadingFormat = new GroupFormat { IsVisible = false };
			HymnList.ProperFormat = new GroupFormat { IsVisible = false };
			HymnList.LiturgyFormat = new GroupFormat { IsVisible = false };
			// Called last in each block because it reads the group formats assigned just above it.
			HymnList.SetDefaultSubcaptionValues();
		}

		/// <summary>
		/// Gives a new record four fresh group formats, so SetDefaultSubcaptionValues and
		/// ApplyFormatting always have a group to read.
		/// </summary>
		protected override void OnInstantiateNew() {
			base.OnInstantiateNew();
			HymnFormat = new GroupFormat();
			ReadingFormat = new GroupFormat();
			ProperFormat = new GroupFormat();
			LiturgyFormat = new GroupFormat();
		}

		// hymns
		public GroupFormat HymnFormat {
			// This is a direct cast, so a field holding anything other than a GroupFormat or null
			// throws InvalidCastException.
			get { return (GroupFormat)this["hymns"]; }
			set { this["hymns"] = value; }
		}
		// readings
		public GroupFormat ReadingFormat {
			get { return (GroupFormat)this["readings"]; }
			set { this["readings"] = value; }
		}
		// propers
		public GroupFormat ProperFormat {
			get { return (GroupFormat)this["propers"]; }
			set { this["propers"] = value; }
		}
		// liturgy
		public GroupFormat LiturgyFormat {
			get { return (GroupFormat)this["liturgy"]; }
			set { this["liturgy"] = value; }
		}
		// includeChantPointing
		public bool IncludeChantPointing {
			// When the field is unset or not a bool, a fallback applies: true here and for stanza
			// numbers, and false for headings, verse numbers and words of Christ in red.
			get { var value = this["includeChantPointing"]; return value is Boolean ? (bool)value : true; }
			set { this["includeChantPointing"] = value; }
		}
		// includeHeadings
		public bool IncludeHeadings {
			get { var value = this["includeHeadings"]; return value is Boolean ? (bool)value : false; }
			set { this["includeHeadings"] = value; }
		}
		// includeSelahs
		public bool IncludeSelahs {
			// Has no schema field: it always reads false, and setting it has no effect.
			get { return false; }
			set { }
		}
		// includeStanzaNumbers
		public bool IncludeStanzaNumbers {
			get { var value = this["includeStanzaNumbers"]; return value is Boolean ? (bool)value : true; }
			set { this["includeStanzaNumbers"] = value; }
		}
		// includeVerseNumbers
		public bool IncludeVerseNumbers {
			get { var value = this["includeVerseNumbers"]; return value is Boolean ? (bool)value : false; }
			set { this["includeVerseNumbers"] = value; }
		}
		// includeWordsOfChristInRed
		public bool IncludeWordsOfChristInRed {
			get { var value = this["includeWordsOfChristInRed"]; return value is Boolean ? (bool)value : false; }
			set { this["includeWordsOfChristInRed"] = value; }
		}

		protected override object PreLoadField(string field, object value) {
			// The base conversion runs first; the four group fields are then turned from stored
			// XML text into GroupFormat objects, and all other fields pass through unchanged.
			value = base.PreLoadField(field, value);
			switch(field) {
				case "hymns":
				case "readings":
				case "propers":
				case "liturgy":
					return GroupFormat.PreLoad(value as string);
			}
			return value;
		}

		protected override object PreSaveField(string field, object value) {
			// Mirrors PreLoadField: each group format is written back to its XML string before
			// saving.
			value = base.PreSaveField(field, value);
			switch(field) {
				case "hymns":
				case "readings":
				case "propers":
				case "liturgy":
					return GroupFormat.PreSave(value as GroupFormat);
			}
			return value;
		}

		/// <summary>
		/// Returns a copy of this format that carries the given formatting, as
		/// ServiceFormats.OnCreated builds "User Settings" from the preferences. This format and its
		/// group formats stay unchanged.
		/// </summary>
		public ServiceFormat ApplyFormatting(IEditableFormattingContext formatting) {
			// The name is not copied from this format.
			var format = Create();
			format.HymnFormat = CopyGroupFormat(HymnFormat, formatting.DefaultContentTypeForHymns, formatting.DefaultCaptionNameForHymns);
			format.ReadingFormat = CopyGroupFormat(ReadingFormat, formatting.DefaultContentTypeForReadings, formatting.DefaultCaptionNameForReadings);
			format.ProperFormat = CopyGroupFormat(ProperFormat, formatting.DefaultContentTypeForPropers, formatting.DefaultCaptionNameForPropers);
			format.LiturgyFormat = CopyGroupFormat(LiturgyFormat, formatting.DefaultContentTypeForLiturgies, formatting.DefaultCaptionNameForLiturgies);
			// The include flags come from the context, not from this format.
			format.IncludeChantPointing = formatting.IncludeChantPointing;
			format.IncludeHeadings = formatting.IncludeHeadings;
			format.IncludeStanzaNumbers = formatting.IncludeStanzaNumbers;
			format.IncludeVerseNumbers = formatting.IncludeVerseNumbers;
			format.IncludeWordsOfChristInRed = formatting.IncludeWordsOfChristInRed;
			// Subcaptions are recomputed here, replacing the ones CopyGroupFormat carried over.
			format.SetDefaultSubcaptionValues();
			return format;
		}

		private static GroupFormat CopyGroupFormat(GroupFormat group, ContentType contentType, CaptionNameSource captionName) {
			// Makes a deep copy by an XML round trip, so the result shares no object with the
			// source group. Visibility, caption visibility and subcaption carry over, and then the
			// content type and caption source are overridden. A null contentType throws
			// ArgumentNullException from the ContentType setter.
			var copy = GroupFormat.PreLoad(GroupFormat.PreSave(group));
			copy.ContentType = contentType;
			copy.CaptionName = captionName;
			return copy;
		}

		/// <summary>
		/// Propers always get "#ref#" and liturgy always gets "#pg#". The reading and hymn
		/// subcaptions both follow the reading group's caption source. For ElementName, as in
		/// Default, readings get "#pkg#" and hymns get "#pg##sts#". For PackageName or Both,
		/// readings get null and hymns get "#sts#". All four groups must be non-null.
		/// </summary>
		internal void SetDefaultSubcaptionValues() {
			ReadingFormat.Subcaption = this.ReadingFormat.CaptionName == CaptionNameSource.PackageName || ReadingFormat.CaptionName == CaptionNameSource.Both ? null : "#pkg#";
			HymnFormat.Subcaption = this.ReadingFormat.CaptionName == CaptionNameSource.PackageName || ReadingFormat.CaptionName == CaptionNameSource.Both ? "#sts#" : "#pg##sts#";
			ProperFormat.Subcaption = "#ref#";
			LiturgyFormat.Subcaption = "#pg#";
		}
	}
}
