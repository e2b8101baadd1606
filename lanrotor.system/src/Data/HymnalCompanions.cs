/*
 * Creates HymnalCompanion modules, giving each a database name made from its type key and ID,
 * opening it in Editor mode, and adding it to this collection.
 */
namespace LANROTOR.Data
{
	using RENVATRA;
	using System;

	public sealed class HymnalCompanions : ModuleCollection<HymnalCompanion>
	{
		public override HymnalCompanion New(string name, Guid id)
		{
			string databaseName = Globals.GetDatabaseName(HymnalCompanion.TYPE, id);
			HymnalCompanion hymnalCompanion = new HymnalCompanion(databaseName, Globals.Preferences.UserName, id, ModuleOpenMode.Editor);
			// The module is registered as open before its name is set and before it is added to
			// this collection.
			CreateModule(hymnalCompanion);
			hymnalCompanion.Name = name;
			Add(hymnalCompanion);
			return hymnalCompanion;
		}
	}
}
