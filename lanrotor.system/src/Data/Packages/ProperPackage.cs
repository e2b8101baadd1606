namespace LANROTOR.Data.Packages
{
	public class ProperPackage : ContentPackageBase<ProperPackage>, IProperPackage
	{
		#region Private Methods
		public ProperPackage() : base() {}
		#endregion

		#region Public Methods
		public static ProperPackage Create(string name)
		{
			ProperPackage package = ProperPackage.Create();
			package.Name = name;
			return package;
		}
		#endregion

		#region Protected Methods
		protected override void AddDefaultContentTypes()
		{
			base.AddDefaultContentTypes();
			// The Text content is added after the base defaults, so it comes after them in the
			// content list.
			this.AddContent(new ContentName(ContentType.Text, LANROTOR.Data.Formats.ContentFormats.Text));
		}
		#endregion

		#region Public Properties
		#region Pericope
		private Pericope pericope;
		/// <summary>
		/// Gets or sets the scripture <see cref="Pericope" /> of this Proper.
		/// </summary>
		public Pericope Pericope
		{
			get
			{
				// The parsed pericope is cached. Setting Reference directly does not clear the
				// cache; only the Pericope setter replaces it.
				if (pericope == null)
					pericope = Pericope.Parse(Reference);
				return pericope;
			}
			set
			{
				pericope = value;
				// Keeps Reference in step with the pericope. Null stores an empty reference.
				Reference = value == null ? "" : value.WellFormatedPassage;
			}
		}
		#endregion

		#region Reference
		public string Reference
		{
			get { return this.GetDynamicProperty("Reference"); }
			set { this.SetDynamicProperty("Reference", value); }
		}
		#endregion

		#region WasSuppliedByService
		private bool wasSuppliedByService = false;
		/// <summary>
		/// Gets or sets a <see cref="bool" /> value indicating if this Lesson was
		/// supplied by an external (non-LANROTOR-System) service.  A value of <c>false</c>
		/// means that it was authored through the LANROTOR System.  A value of <c>true</c>
		/// means that it was authored through an external service.
		/// </summary>
		public bool WasSuppliedByService
		{
			get { return wasSuppliedByService; }
			set { wasSuppliedByService = value; }
		}
		#endregion

		#region Year
		/// <summary>
		/// -1 means no year is assigned.
		/// </summary>
		private int year = -1;
		/// <summary>
		/// Gets or sets the year associated with this Proper.
		/// </summary>
		/// <value>The year can be from 1 to (about) 5000.  A value of -1 means no year is assigned.</value>
		public int Year
		{
			get { return year; }
			set { year = value; }
		}
		#endregion
		#endregion

		#region Overridden Properties
		#region LongName
		public override string LongName
		{
			get
			{
				// With a record, the long name reads "<Name> for <record name>", e.g. "Gradual"
				// and "Advent 1" give "Gradual for Advent 1".
				IModuleRecord record = this.Record as IModuleRecord;
				if (record == null)
					return base.LongName;
				else
					return this.Name + " for " + record.Name;
			}
		}
		#endregion
		#endregion

		#region Overridden Methods
		public override string GetPericopesIndicated(LANROTOR.Data.Indexing.iHit hit)
		{
			string pericopes = base.GetPericopesIndicated(hit);
			// This proper's passage is appended after whatever the base reports, each ending with
			// "\r\n".
			pericopes += this.Pericope.WellFormatedPassage + "\r\n";
			return pericopes;
		}

		public override void PopulateScriptureIndex(LANROTOR.Data.Indexing.ScriptureIndex index)
		{
			base.PopulateScriptureIndex(index);
			// Indexes this proper under its own pericope, in addition to the entries the base
			// adds.
			index.Add(this.Pericope, this);
		}
		#endregion
	}
}
