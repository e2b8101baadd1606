using static RENVATRA.AppUtilities;

namespace LANROTOR.Data
{
	using System;
	using RENVATRA.Data;
	using RENVATRA.IO;

	/// <summary>
	/// A lectionary collection.
	/// </summary>
    public sealed class Lectionaries
		:ModuleCollection<Lectionary>
	{
		/// <summary>
		/// Creates the new.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="id">The id.</param>
		public override Lectionary New(string name, Guid id)
		{
			// The module is created on disk before Name is set and before it joins the collection.
			string filename = Globals.GetDatabaseName(Lectionary.TYPE, id);
			Lectionary module = new Lectionary(filename, Globals.Preferences.UserName, id, ModuleOpenMode.Editor);
			this.CreateModule(module);
			module.Name = name;
			this.Add(module);
			return module;
		}

		/// <summary>
		/// Finds the holiday.
		/// </summary>
		/// <param name="holidayID">The holiday ID.</param>
		/// <param name="lectionaryName">Name of the lectionary.</param>
		/// <returns>The holiday record</returns>
		public Holiday FindHoliday(Guid holidayID, ref String lectionaryName)
		{
			// When the named lectionary exists only it is searched, and its result is returned
			// even if the holiday is not found there.
			Lectionary l = null;
			l = this.Find(lectionaryName);
			if (l != null)
				return l.Holidays.Find(holidayID);
			
			for(int i=0;i<this.Count;i++)
			{
				l = this[i];
				Holiday h = l.Holidays.Find(holidayID);
				if(!(h == Holiday.Empty))
				{
					// The ref parameter is updated with the lectionary where the holiday was
					// found.
					lectionaryName = l.Name;
					return h;
				}
			}

			// An empty id is an expected miss and is not logged.
			if (holidayID != Guid.Empty)
			{
				AppLog.WriteLine(String.Format("Lectionary.FindHoliday: Could not find holiday with id ({0}) in lectionary ({1}).", holidayID, lectionaryName));
			}
			return Holiday.Empty;
		}
	}
}
