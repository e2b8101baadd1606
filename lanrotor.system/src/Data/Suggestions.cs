/*
 * The recordset that holds the Suggestion records of a lectionary. Append builds a record and adds
 * it, and both GetSuggestions overloads scan every record in order, filtering by holiday ID,
 * optionally by year, and in one overload by type.
 */
using System;
using System.Collections.Generic;

namespace LANROTOR.Data
{
	public sealed class Suggestions
		: ModuleRecordsetBase<Suggestion, Suggestions>
	{
		#region <Constructors/Destructors>
		/// <summary>
		/// When the lectionary is opened in Builder mode, position is left out of the field list
		/// passed to the base.
		/// </summary>
		internal Suggestions(Lectionary lectionary) : base(lectionary, 
            lectionary.OpenMode == ModuleOpenMode.Builder ? new string[] { "holidayID", "year", "hymnID", "type" } : new string[] { "holidayID", "year", "hymnID", "type", "position" })
		{
		}
		#endregion

		public Suggestion Append(Holiday holiday, int year, Hymn hymn, SuggestionType type)
		{
			Suggestion record = Suggestion.Create();
			record.Holiday = holiday;
			record.year = year;
			record.Hymn = hymn;
			record.type = type;
			Add(record);
			return record;
		}

		internal List<Suggestion> GetSuggestions(Holiday holiday, int year, SuggestionType type)
		{
			List<Suggestion> results = new List<Suggestion>();
			// A negative year turns off the year filter. For example, -1 returns every year for
			// the holiday, while 0 matches only records whose year is 0, which is also what an
			// unset year reads as.
			bool limitToYear = year >= 0;
			// A null holiday throws NullReferenceException here.
			Guid holidayID = holiday.id;
			for (int i = 0; i < Count; i++)
			{
				Suggestion record = this[i];
				if (record.holidayID.Equals(holidayID) && record.type.Equals(type))
				{
					if (limitToYear)
					{
						if (!record.year.Equals(year))
							continue;
					}
					results.Add(record);
				}
			}
			return results;
		}

		public List<Suggestion> GetSuggestions(Holiday holiday, int year)
		{
			List<Suggestion> results = new List<Suggestion>();
			bool limitToYear = year >= 0;
			Guid holidayID = holiday.id;
			for (int i = 0; i < Count; i++)
			{
				Suggestion record = this[i];
				if (record.holidayID.Equals(holidayID))
				{
					if (limitToYear)
					{
						if (!record.year.Equals(year))
							continue;
					}
					results.Add(record);
				}
			}
			return results;
		}
	}
}
