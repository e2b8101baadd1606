using System;
using System.Collections.Generic;

namespace LANROTOR.Data
{
	/// <summary>
	/// A collection of Hymnal objects. A Hymnal is a Module, which means
	/// that it has a database file associated with it.
	/// </summary>
	public sealed class Hymnals : ModuleCollection<Hymnal>
	{
		#region Public
		/// <summary>
		/// Gets an array of all the unique hymn topics across all Hymnal modules.
		/// </summary>
		/// <returns>Returns an array of strings containing the unique hymn topics.</returns>
		public string[] GetUniqueHymnTopics()
		{
			// First, create a list of the unique topics across all hymn modules.
			List<string> list = new List<string>();
			// Walks every hymn of every hymnal. Topics keep the order in which they are first
			// seen, and List.Contains compares exactly, so "Easter" and "easter" both appear.
			foreach (Hymnal hymnal in this)
			foreach (Hymn hymn in hymnal.Hymns)
			{
				foreach (string topic in hymn.topics)
				{
					// Empty topics are skipped so they never show up as a choice. The Contains
					// check makes this pass grow with the square of the number of distinct topics.
					if (topic.Length > 0)
					if (!list.Contains(topic))
						list.Add(topic);
				}
			}

			// Then, put the strings of that list in a string array.
			// We don't want to return the list itself because we don't
			// want the person who gets the topics to accidentally change the list.
			string[] stringArray = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
				stringArray[i] = list[i];
			
			// Return them as arrays.
			return stringArray;
		}

		/// <summary>
		/// Gets an array of all the unique hymn authors across all Hymnal modules.
		/// </summary>
		/// <returns>Returns an array of strings containing the unique hymn authors.</returns>
		public string[] GetUniqueHymnAuthors()
		{
			// First, create a list of the unique authors across all hymn modules.
			List<string> list = new List<string>();

			// Then, put the strings of that list in a string array.
			// We don't want to return the list itself because we don't
			// want the person who gets the authors to accidentally change the list.
			string[] stringArray = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
				stringArray[i] = list[i];
			
			// Return them as arrays.
			return stringArray;
		}

		/// <summary>
		/// Gets an array of all the unique hymn "created by" authors across all Hymnal modules.
		/// </summary>
		/// <returns>Returns an array of strings containing the unique hymn "created by" authors.</returns>
		public string[] GetUniqueHymnCreatedBy()
		{
			// First, create a list of the unique "created by" authors across all hymn modules.
			List<string> list = new List<string>();
			foreach (Hymnal hymnal in this)
			foreach (Hymn hymn in hymnal.Hymns)
			{
				// Unlike the topic lists, createdBy is not filtered for empty values, so an empty
				// value is kept as one entry like any other.
				if (!list.Contains(hymn.createdBy))
					list.Add(hymn.createdBy);
			}

			// Then, put the strings of that list in a string array.
			// We don't want to return the list itself because we don't
			// want the person who gets the topics to accidentally change the list.
			string[] stringArray = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
				stringArray[i] = list[i];
			
			// Return them as arrays.
			return stringArray;
		}

		/// <summary>
		/// Gets an array of all the unique collect topics across all Hymnal modules.
		/// </summary>
		/// <returns>Returns an array of strings containing the unique collect topics.</returns>
		public string[] GetUniqueCollectTopics()
		{
			// First, create a list of the unique topics across all collect modules.
			List<string> list = new List<string>();
			// Same rules as GetUniqueHymnTopics, but over the collects of each hymnal: first-seen
			// order, exact comparison, empty topics skipped.
			foreach (Hymnal hymnal in this)
			foreach (Collect collect in hymnal.Collects)
			{
				foreach (string topic in collect.topics)
				{
					if (topic.Length > 0)
					if (!list.Contains(topic))
						list.Add(topic);
				}
			}

			// Then, put the strings of that list in a string array.
			// We don't want to return the list itself because we don't
			// want the person who gets the topics to accidentally change the list.
			string[] stringArray = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
				stringArray[i] = list[i];
			
			// Return them as arrays.
			return stringArray;
		}

		/// <summary>
		/// Creates a new <see cref="Hymnal" />, adds it to <b>this</b>
		/// <see cref="Hymnals" />, creates its database, and returns it.
		/// </summary>
		/// <param name="name">The name of the <see cref="Hymnal" />.</param>
		/// <param name="id">The <see cref="Guid" /> to associate with the database name of the module.</param>
		/// <returns>Returns the newly created <see cref="Hymnal" />.</returns>
		/// <exception cref="ArgumentNullException" />
		public override Hymnal New(string name, Guid id)
		{
			// The database name comes from the "hymnal" prefix and the id, so the same id always
			// yields the same database name.
			string databaseName = Globals.GetDatabaseName("hymnal", id);
			string newUsername = Globals.Preferences.UserName;

			Hymnal hymnal = new Hymnal(databaseName, newUsername, id, ModuleOpenMode.Editor);
			// The database is created before the name is set, and the hymnal is added to this
			// collection last. If CreateModule throws, the collection is left unchanged.
			CreateModule(hymnal);
			hymnal.Name = name;
			Add(hymnal);
			return hymnal;
		}

		/// <summary>
		/// Converts this collection of modules to an array.
		/// </summary>
		/// <returns>Returns the new array.</returns>
		public Hymnal[] ToArray()
		{
			// The result is a snapshot. Adding or removing modules later does not change an array
			// already returned.
			int count = this.Count;
			Hymnal[] array = new Hymnal[count];
			for (int i = 0; i < count; i++)
				array[i] = this[i];
			return array;
		}
		#endregion
	}
}
