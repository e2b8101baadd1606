/*
 * Defines the slide template record, whose one payload is a SlideTextStylesheet. It is kept as
 * text in the values2 field and converted on load and save through SlideTextStylesheet.PreLoad and
 * PreSave. Three built-in templates, Empty, Basic and Iron, are made in the static constructor
 * from the stylesheet builders at the end. A newly instantiated record starts from a fresh Basic
 * stylesheet, and property-change subscriptions on the record are passed through to its
 * stylesheet.
 */
using System;
using System.ComponentModel;
using RENVATRA.Documents;
using LANROTOR.Presentations;

namespace LANROTOR.Data {
	public sealed class SlideTemplate : ModuleRecordBase<SlideTemplate, SlideTemplates> {
		protected override RENVATRA.Data.RecordFieldSchema[] schema { get { return _schema; } }
		private static RENVATRA.Data.RecordFieldSchema[] _schema = new RENVATRA.Data.RecordFieldSchema[] {
				new RENVATRA.Data.RecordFieldSchema("id", typeof(Guid), true, false),
				new RENVATRA.Data.RecordFieldSchema("created3", typeof(long)),
				new RENVATRA.Data.RecordFieldSchema("createdBy", typeof(string), 50),
				new RENVATRA.Data.RecordFieldSchema("modified3", typeof(long)),
				new RENVATRA.Data.RecordFieldSchema("modifiedBy", typeof(string), 50),
				new RENVATRA.Data.RecordFieldSchema("name", typeof(string), 150),
				new RENVATRA.Data.RecordFieldSchema("values2", typeof(string))
			};

		/// <summary>
		/// These are offered as defaults by SlideTemplates; their ids are fixed in code and differ
		/// only in the last byte.
		/// </summary>
		public static SlideTemplate Empty, Basic, Iron;
		static SlideTemplate() {
			Empty = CreateDefault();
			Empty.id = new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
			Empty.Name = "Empty";
			Empty.Values = GetEmptyStylesheet();
			Basic = CreateDefault();
			Basic.id = new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01);
			Basic.Name = "LANROTOR Basic";
			Basic.Values = GetBasicStylesheet();
			Iron = CreateDefault();
			Iron.id = new Guid(0, 0, 0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02);
			Iron.Name = "LANROTOR Iron";
			Iron.Values = GetIronStylesheet();
		}
		protected override void OnInstantiateNew() {
			base.OnInstantiateNew();
			// A new stylesheet is built on each call, so edits to a new template never touch the
			// static Basic one.
			this.Values = GetBasicStylesheet();
		}

		/// <summary>
		/// These hide the base events and forward each handler to the current Values stylesheet, so
		/// listeners hear about changes inside the stylesheet. Values must be non-null when a
		/// handler subscribes.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged {
			add { Values.PropertyChanged += value; }
			remove { Values.PropertyChanged -= value; }
		}
		public new event RENVATRA.Data.ItemPropertyChangedEventHandler ItemPropertyChanged {
			add { Values.ItemPropertyChanged += value; }
			remove { Values.ItemPropertyChanged -= value; }
		}
		public SlideTextStylesheet Values {
			get { return (SlideTextStylesheet)this["values2"]; }
			// The setter is private, so only this class replaces the stylesheet object; callers
			// edit it in place.
			private set { this["values2"] = value; }
		}

		protected override object PreLoadField(string field, object value) {
			// After the base conversion, values2 is parsed from stored text into a stylesheet;
			// other fields pass through unchanged.
			value = base.PreLoadField(field, value);
			switch(field) {
				case "values2":
					return SlideTextStylesheet.PreLoad(value as string);
			}
			return value;
		}

		protected override object PreSaveField(string field, object value) {
			// values2 is written back to text; a value that is not a stylesheet reaches PreSave as
			// null.
			value = base.PreSaveField(field, value);
			switch(field) {
				case "values2":
					return SlideTextStylesheet.PreSave(value as SlideTextStylesheet);
			}
			return value;
		}


		#region setting up initial data

		private static SlideTextStylesheet GetEmptyStylesheet() {
			// Returns a stylesheet to which this code assigns no styles.
			return new SlideTextStylesheet();
		}
		private static SlideTextStylesheet GetBasicStylesheet() {
			var style = new SlideTextStylesheet();
			var family = new System.Windows.Media.FontFamily("Verdana");
			SlideTextStyle ts;
			// Caption
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 42;
			ts.FontWeight = System.Windows.FontWeights.Bold;
			style[SlideStyleNames.Caption] = ts;
			// Heading
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 52;
			ts.FontWeight = System.Windows.FontWeights.Bold;
			ts.IsUnderlined = true;
			style[SlideStyleNames.Heading] = ts;
			// Rubric
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 42;
			ts.FontWeight = System.Windows.FontWeights.Bold;
			ts.FontStyle = System.Windows.FontStyles.Italic;
			style[SlideStyleNames.Rubric] = ts;
			// Body
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 40;
			style[SlideStyleNames.Body] = ts;
			// Copyright
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 22;
			style[SlideStyleNames.Copyright] = ts;
			return style;
		}
		private static SlideTextStylesheet GetIronStylesheet() {
			var style = new SlideTextStylesheet();
			// The file name is appended to AppDataPath directly, so that path needs its trailing
			// separator.
			style.BackgroundImagePath = RENVATRA.AppUtilities.AppDataPath + @"Backgrounds\Iron.jpg";
			style.BackgroundColor = System.Windows.Media.Color.FromArgb(0xFF, 0x36, 0x38, 0x3E);
			var family = new System.Windows.Media.FontFamily("Verdana");
			SlideTextStyle ts;
			// Caption
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 48;
			ts.FontWeight = System.Windows.FontWeights.Bold;
			ts.Color = System.Windows.Media.Color.FromArgb(0xFF, 0xA8, 0xA9, 0xAA);
			style[SlideStyleNames.Caption] = ts;
			// Heading
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 58;
			ts.FontWeight = System.Windows.FontWeights.Bold;
			ts.TextAlignment = System.Windows.TextAlignment.Center;
			ts.Color = System.Windows.Media.Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC);
			style[SlideStyleNames.Heading] = ts;
			// Rubric
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 48;
			ts.FontWeight = System.Windows.FontWeights.Bold;
			ts.FontStyle = System.Windows.FontStyles.Italic;
			ts.Color = System.Windows.Media.Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC);
			style[SlideStyleNames.Rubric] = ts;
			// Body
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 42;
			ts.FontWeight = System.Windows.FontWeights.Bold;
			ts.Color = System.Windows.Media.Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC);
			style[SlideStyleNames.Body] = ts;
			// Copyright
			ts = new SlideTextStyle();
			ts.FontFamily = family;
			ts.FontSize = 24;
			ts.Color = System.Windows.Media.Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC);
			style[SlideStyleNames.Copyright] = ts;
			return style;
		}

		#endregion
	}
}
