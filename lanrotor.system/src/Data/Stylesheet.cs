using System;
using RENVATRA.Data;
using RENVATRA.Documents;

namespace LANROTOR.Data
{
	/// <summary>
	/// A named set of print styles (a PrintTextStylesheet) that bulletins are formatted with.
	/// </summary>
	public sealed class Stylesheet : ModuleRecordBase<Stylesheet, Stylesheets>
	{
		protected override RecordFieldSchema[] schema { get { return _schema; } }
		private static RecordFieldSchema[] _schema = new RecordFieldSchema[]
		{
			new RecordFieldSchema("id", typeof(Guid), true, false),
			new RecordFieldSchema("created3", typeof(long)),
			new RecordFieldSchema("createdBy", typeof(string), 50),
			new RecordFieldSchema("modified3", typeof(long)),
			new RecordFieldSchema("modifiedBy", typeof(string), 50),
			new RecordFieldSchema("name", typeof(string), 150),
			new RecordFieldSchema("values2", typeof(string))
		};

		/// <summary>
		/// The built-in stylesheet (id Guid.Empty). Lookups of an unknown id fall back to it, and
		/// the program uses it (as UIDefault) wherever no stylesheet has been chosen.
		/// </summary>
		public static Stylesheet Default;

		public static Stylesheet UIDefault
		{
			get { return Default; }
		}

		static Stylesheet()
		{
			Default = CreateDefault();
			Default.id = Guid.Empty;
			Default.Name = "Default";
			Default.Values = CreateValues();
		}

		/// <summary>
		/// New stylesheets start with the default print styles.
		/// </summary>
		protected override void OnInstantiateNew()
		{
			base.OnInstantiateNew();
			this.Values = CreateValues();
		}

		/// <summary>
		/// The default print styles: one plain style for each name the bulletin uses.
		/// </summary>
		private static PrintTextStylesheet CreateValues()
		{
			PrintTextStylesheet values = new PrintTextStylesheet();
			foreach (PrintStyleNames name in Enum.GetValues(typeof(PrintStyleNames)))
				values[name] = new PrintTextStyle() { Name = name.ToString() };
			return values;
		}

		/// <summary>
		/// These events hide the base events and forward subscriptions to the current Values
		/// stylesheet. A handler stays on the old stylesheet if Values is later replaced.
		/// </summary>
		public new event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add { Values.PropertyChanged += value; }
			remove { Values.PropertyChanged -= value; }
		}

		public new event ItemPropertyChangedEventHandler ItemPropertyChanged
		{
			add { Values.ItemPropertyChanged += value; }
			remove { Values.ItemPropertyChanged -= value; }
		}

		public PrintTextStylesheet Values
		{
			get { return (PrintTextStylesheet)this["values2"]; }
			set { this["values2"] = value; }
		}

		public override string ToString()
		{
			return this.Name;
		}

		protected override object PreLoadField(string field, object value)
		{
			value = base.PreLoadField(field, value);
			switch (field)
			{
				case "values2":
					// A missing or unreadable value gives the default print styles.
					return XmlObjectSerializer.ParseObject<PrintTextStylesheet>(value as string, null) ?? CreateValues();
			}
			return value;
		}

		protected override object PreSaveField(string field, object value)
		{
			value = base.PreSaveField(field, value);
			switch (field)
			{
				case "values2":
					return XmlObjectSerializer.WriteObject(value as PrintTextStylesheet);
			}
			return value;
		}
	}

	public sealed class Stylesheets : ModuleRecordsetBase<Stylesheet, Stylesheets>
	{
		public Stylesheets(UserModule user) : base(user, new string[] { "name" })
		{
		}

		protected override Stylesheet[] GetDefaults()
		{
			return new[] { Stylesheet.Default };
		}
	}
}
