/*
 * Describes one module's migration in XML. The database name and target state are written as the
 * DbName and State attributes. The table differences form the TableDiffs child collection, which
 * is also the default property. Setters raise a property-change notice only when the value
 * actually changes, and any change to the table collection raises an object-change notice for the
 * whole module.
 */
using System.Collections.Generic;
using RENVATRA.Xml;

namespace RENVATRA.Data.Migration
{
	public sealed class dModule : XmlObjectBase
	{
		private readonly XmlObjectCollection<dTable> tableDiffs;
		private string databaseName = "";
		private string targetState = "";

		public dModule()
		{
			this.tableDiffs = new XmlObjectCollection<dTable>();
			// Subscribing here forwards the collection's change events to the module as
			// object-change notices.
			this.tableDiffs.CollectionChanged += new CollectionChangedEventHandler(tableDiffs_CollectionChanged);
		}

		public string DatabaseName
		{
			get
			{
				return this.databaseName;
			}
			set
			{
				if (this.databaseName != value)
				{
					this.databaseName = value;
					OnPropertyChanged("DatabaseName");
				}
			}
		}

		/// <summary>
		/// This property is not among the XML attributes that are written or read below.
		/// </summary>
		public Database Database { get; set; }

		public string TargetState
		{
			get
			{
				return this.targetState;
			}
			set
			{
				if (this.targetState != value)
				{
					this.targetState = value;
					OnPropertyChanged("TargetState");
				}
			}
		}

		public XmlObjectCollection<dTable> TableDiffs
		{
			get
			{
				return this.tableDiffs;
			}
		}

		private void tableDiffs_CollectionChanged(object sender, CollectionChangedEventArgs e)
		{
			OnObjectChanged();
		}

		protected override XmlAttributeCollection ToAttributes()
		{
			XmlAttributeCollection atts = base.ToAttributes();
			// Null or empty values are left out, so reading such XML leaves the field at its
			// initial empty string.
			atts.AddAttributeIf("DbName", databaseName, (databaseName != null && databaseName.Length > 0));
			atts.AddAttributeIf("State", targetState, (targetState != null && targetState.Length > 0));
			return atts;
		}

		protected override bool TryReadingAttribute(XmlAttribute attribute)
		{
			switch (attribute.Name)
			{
				case "DbName":
					// Attributes are stored straight into the fields, so loading raises no
					// property-change notices.
					this.databaseName = attribute.Value;
					return true;

				case "State":
					this.targetState = attribute.Value;
					return true;

				default:
					return base.TryReadingAttribute(attribute);
			}
		}

		protected override Dictionary<string, IXmlCollection> Collections
		{
			get
			{
				Dictionary<string, IXmlCollection> collections = base.Collections;

				collections.Add("TableDiffs", this.tableDiffs);

				return collections;
			}
		}

		protected override string DefaultProperty
		{
			get { return "TableDiffs"; }
		}
	}
}
