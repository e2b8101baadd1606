using System;
using System.Windows;

using RENVATRA;
using static RENVATRA.AppUtilities;
using RENVATRA.Data;
using LANROTOR.Data;
using LANROTOR.Data.Packages;

namespace LANROTOR
{
	public struct ModuleName // used to represent simple meta information bits in other structures
	{
		public string name;
		public string type; // like Service, Hymn Service, Rite, Liturgy, etc.
		public Guid id;
		public ModuleName(string type, Guid id)
		{
			this.type = type;
			this.id = id;
			// The name is looked up once here and is not refreshed if the stored name changes
			// later.
			this.name = Globals.GetDatabaseName(type, id);
		}
	}
}
