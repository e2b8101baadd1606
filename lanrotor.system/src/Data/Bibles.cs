/*
 * Creates Bible modules. The database name comes from the type and id, the module is created
 * before the name is set, and the module is then added.
 */
using System;
using RENVATRA.Data;
using RENVATRA.Xml;
using LANROTOR.Data;

namespace LANROTOR.Data
{
	public sealed class Bibles : ModuleCollection<Bible>
	{
		public override Bible New(string name, Guid id)
		{
			string databaseName = Globals.GetDatabaseName(Bible.TYPE, id);
			Bible module = new Bible(databaseName, Globals.Preferences.UserName, id, ModuleOpenMode.Editor);
			CreateModule(module);
			module.Name = name;
			Add(module);
			return module;
		}
	}
}
