using System;
using RENVATRA.Data;

namespace LANROTOR.Data
{
	/// <summary>
	/// A role that a hymn or element is shared with (for example a choir part); only its name
	/// is kept.
	/// </summary>
	public sealed class SharedRole : ModuleRecordBase<SharedRole, SharedRoles>
	{
		protected override RecordFieldSchema[] schema
		{
			get { return _schema; }
		}

		private static RecordFieldSchema[] _schema = new RecordFieldSchema[]
		{
			new RecordFieldSchema("id", typeof(Guid), true, false),
			new RecordFieldSchema("created3", typeof(Int64)),
			new RecordFieldSchema("createdBy", typeof(string), 50),
			new RecordFieldSchema("modified3", typeof(Int64)),
			new RecordFieldSchema("modifiedBy", typeof(string), 50),
			new RecordFieldSchema("position", typeof(Int32)),
			new RecordFieldSchema("name", typeof(string), 150)
		};

		/// <summary>
		/// "No shared role" (id Guid.Empty, named "None"); lookups return it instead of null.
		/// </summary>
		public static SharedRole Empty;

		static SharedRole()
		{
			Empty = CreateDefault();
			Empty.id = Guid.Empty;
			Empty.Name = "None";
		}

		public override string ToString()
		{
			return this.Name;
		}
	}

	public sealed class SharedRoles : ModuleRecordsetBase<SharedRole, SharedRoles>
	{
		public SharedRoles(ModuleBase module)
			: base(module, new string[] { "position", "name" })
		{
			Name = "Shared Roles";
		}

		protected override SharedRole[] GetDefaults()
		{
			return new SharedRole[] { SharedRole.Empty };
		}
	}
}
