using System;
using System.Text;

namespace LANROTOR.Data
{
	using LANROTOR.Data.Indexing;
	using LANROTOR.Dialogs;
	using RENVATRA.Data;
	using System.Windows;

	/// <summary>
	/// This class stores all the data about a lectionary module in the application.
	/// </summary>
	public sealed class Lectionary
		: ModuleBase
	{
		/// <summary>
		/// The type of module.
		/// </summary>
		public new const string TYPE = "lectionary";
		/// <summary>
		/// Stores the holidays and dates.
		/// </summary>
		private Holidays holidays;
		/// <summary>
		/// Stores the suggestions of titles for services.
		/// </summary>
		private Suggestions suggestions;

        /// <summary>
        /// The lectionary specific module scripture index.
        /// </summary>
        private LectionaryScriptureIndex moduleScriptureIndex;
        /// <summary>
        /// The lectionary specific module word index.
        /// </summary>
        private LectionaryWordIndex moduleWordIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="Lectionary"/> class.
		/// </summary>
		/// <param name="databaseName">The filename this instance was loaded from.</param>
		/// <param name="username">The username to associate with the table.</param>
		/// <param name="id">The id.</param>
		/// <param name="openMode">How to open the database.</param>
		public Lectionary(string databaseName, string username, Guid id, ModuleOpenMode openMode)
			: base(databaseName, id, openMode)
		{
			// instantiate the holidays.
			this.holidays = new Holidays(this);
			// instantiate the suggestions.
			this.suggestions = new Suggestions(this);
		}

		/// <summary>
		/// Gets a value indicating whether this instance has properties that can be edited.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has properties; otherwise, <c>false</c>.
		/// </value>
		public override bool HasProperties
		{
			get { return true; }
		}

		/// <summary>
		/// The amount of years in the lectionary cycle. 
		/// </summary>
		/// <value>The length of the series.</value>
		public int SeriesLength
		{
			get
			{
				// A missing or unparsable value yields 0, which GetIndexForDate treats as no
				// cycle.
				byte[] xf = this.Properties["seriesLength"];
				string str = "";
				if (xf != null)
				{
					str = Encoding.UTF8.GetString(xf);
				}
				int seriesLength;
				if (int.TryParse(str, out seriesLength))
				{
					return seriesLength;
				}
				return 0;
			}
			set
			{
				byte[] xf = DataUtilities.PreSaveString(value.ToString());
				this.Properties["seriesLength"] = xf;
			}
		}

		/// <summary>
		/// The RENVATRA Year in which the Lectionary Cycle had its first week. This does
		/// not have to be the actual starting year, since another book using this
		/// application (Idealized Worship Guide, hopefully ) could actually start at 
		/// another time), but we still need to know it for the other program to
		/// work w/o rollovers.
		/// </summary>
		/// <value>The year one.</value>
		public int YearOne
		{
			get
			{
				// Unlike SeriesLength, a non-numeric stored value makes int.Parse throw; only an
				// empty value falls back to the current year.
				string yearOneStr = Encoding.UTF8.GetString(this.Properties["yearOne"]);
				// if it is empty, return the current year...
				if (yearOneStr.Length == 0)
					return DateTime.Today.Year;
				else
					return int.Parse(yearOneStr);
			}
			set
			{
				this.Properties["yearOne"] = DataUtilities.PreSaveString(value.ToString());
			}
		}

		/// <summary>
		/// Gets the index of the current year in the lectionary.
		/// </summary>
		/// <value>The current year.</value>
		public int CurrentYear
		{
			// One-based form of the cycle index, for example index 0 shown as year 1.
			get { return this.GetIndexForDate() + 1; }
		}

        /// <summary>
        /// Gets the holidays.
        /// </summary>
        /// <value>The holidays.</value>
        public Holidays Holidays
		{
			get { return this.holidays; }
		}

        /// <summary>
        /// Gets the suggestions.
        /// </summary>
        /// <value>The suggestions.</value>
        public Suggestions Suggestions
		{
			get { return this.suggestions; }
		}

        /// <summary>
        /// Gets the lectionary specific module scripture index.
        /// </summary>
        /// <value>
        /// The lectionary specific module scripture index.
        /// </value>
        public override ModuleScriptureIndex ScriptureIndex
        {
            get
            {
                if (this.moduleScriptureIndex == null)
                {
                    this.moduleScriptureIndex = new LectionaryScriptureIndex(this);
                }
                return this.moduleScriptureIndex;
            }
        }

        /// <summary>
        /// Gets the lectionary specific module word index.
        /// </summary>
        /// <value>
        /// The lectionary specific module word index.
        /// </value>
        public override ModuleWordIndex WordIndex
        {
            get
            {
                if (this.moduleWordIndex == null)
                {
                    this.moduleWordIndex = new LectionaryWordIndex(this);
                }
                return this.moduleWordIndex;
            }
        }

		/// <summary>
		/// Shows a dialog to edit the properties of the lectionary.
		/// </summary>
		public override void EditProperties()
		{
			LectionaryPropertiesDialog dialog = new LectionaryPropertiesDialog(this);
			dialog.Owner = Application.Current.MainWindow;
			dialog.ShowDialog();
		}

		/// <summary>
		/// Gets the Index of the current year in a human format. 
		/// </summary>
		/// <returns></returns>
		public int GetIndexForDate()
		{
			return this.GetIndexForDate(DateTime.Today);
		}

		/// <summary>
		/// Gets the index of a RENVATRA Year's lectionary year
		/// </summary>
		/// <param name="date">The date to find the year of.</param>
		/// <returns></returns>
		public int GetIndexForDate(DateTime date)
		{
			RENVATRA.Year yearOne = new RENVATRA.Year(this.YearOne);
			RENVATRA.Year year = new RENVATRA.Year(date.Year);
			// A date before the first Sunday of Advent belongs to the previous church year, hence
			// the decrement below.
			int yearIndex = year.year - yearOne.year;
			if (date.Ticks < year.AdventOne.Ticks)
				yearIndex--;
			int seriesLength = this.SeriesLength;
			// Guards the loops below, which would never end with a zero or negative length.
			if (seriesLength <= 0)
				return 0;

			// Wraps into 0..seriesLength-1; for example with yearOne 2020, length 3 and a date in
			// December 2018 after Advent, -2 becomes 1.
			while (yearIndex < 0)
				yearIndex += seriesLength;
			while (yearIndex >= seriesLength)
				yearIndex -= seriesLength;
			return yearIndex;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			return this.Name + " Lectionary";
		}

		/// <summary>
		/// Gets all the tables.
		/// </summary>
		/// <returns></returns>
		protected override ITableCollection GetAllTables()
		{
			ITableCollection allTables = base.GetAllTables();
			allTables.Add(this.holidays);
			allTables.Add(this.suggestions);
			return allTables;
		}
	}
}
