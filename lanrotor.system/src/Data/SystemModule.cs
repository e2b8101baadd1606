using System;
using System.Windows.Controls;

using RENVATRA;
using RENVATRA.Xml;
using RENVATRA.IO;

using LANROTOR.Properties;

namespace LANROTOR.Data
{
	/// <summary>
	/// Represents a database file containing content needed to run Lutheran Service Builder.
	/// </summary>
	public sealed class SystemModule : ModuleBase
	{
		/// <summary>
		/// Creates an instance of SystemModule.
		/// </summary>
		/// <param name="databaseName">Name of the associated database.</param>
		/// <param name="username">The user's username.</param>
		/// <param name="openMode">Mode used to open the module.</param>
		public SystemModule(string databaseName, string username, ModuleOpenMode openMode)
			: base(databaseName, Guid.Empty, openMode)
		{
			//
			// Create the system module collection wrappers
			// to expose module content.
			//
			this.commonElements = new CommonElements(this);
			// Each wrapper is built with this module as its owner; GetAllTables adds the same
			// instances, so fields must be set here before any table enumeration.
			this.copyrightHolders = new CopyrightHolders(this);
			this.lanrotorHymnLicense = new LanrotorHymnLicense(this);
			this.psalmTones = new PsalmTones(this);
			this.sharedRoles = new SharedRoles(this);
			this.tunes = new Tunes(this);

		}


		/// <summary>
		/// Gets whether or not the module has any associated properties to edit.
		/// </summary>
		public override bool HasProperties
		{
			// System content is not user-editable, so EditProperties is an empty body and callers
			// should check this first.
			get { return false; }
		}


		/// <summary>
		/// Gets or sets the name of the module.  The SystemModule and UserModule classes
		/// override this method to return a fixed name.
		/// </summary>
		public override string Name
		{
			get
			{
				// Fixed display name; the setter ignores assignments so the name cannot drift from
				// this value.
				return "General";
			}
			set
			{
			}
		}


		private CommonElements commonElements;

		/// <summary>
		/// Gets the collection of CommonElements instances.
		/// </summary>
		public CommonElements CommonElements
		{
			get { return commonElements; }
		}


		private CopyrightHolders copyrightHolders;

		/// <summary>
		/// Refers to the collection of CopyrightHolders instances.
		/// </summary>
		public CopyrightHolders CopyrightHolders
		{
			get { return copyrightHolders; }
		}


		private LanrotorHymnLicense lanrotorHymnLicense;

		/// <summary>
		/// Gets the collections of LanrotorHymnLicense instances.
		/// </summary>
		public LanrotorHymnLicense LanrotorHymnLicense
		{
			get { return lanrotorHymnLicense; }
		}


		private PsalmTones psalmTones;

		/// <summary>
		/// Gets the collection of PsalmTones instances.
		/// </summary>
		public PsalmTones PsalmTones
		{
			get { return psalmTones; }
		}


		private SharedRoles sharedRoles;

		/// <summary>
		/// Refers to the collection of SharedRoles instances.
		/// </summary>
		public SharedRoles SharedRoles
		{
			get { return sharedRoles; }
		}


		private Tunes tunes;

		/// <summary>
		/// Refers to the collection of Tunes instances.
		/// </summary>
		public Tunes Tunes
		{
			get { return tunes; }
		}


		/// <summary>
		/// Displays a dialog allowing the user to edit module properties (via a PropertyGrid).
		/// </summary>
		public override void EditProperties()
		{
		}


		/// <summary>
		/// Returns a list of the content tables associated with the module and
		/// their associated tables.
		/// </summary>
		/// <returns></returns>
		protected override RENVATRA.Data.ITableCollection GetAllTables()
		{
			RENVATRA.Data.ITableCollection tables = base.GetAllTables();

			// Base tables come first, then the six system collections; anything that walks this
			// list sees them in this order.
			tables.Add(this.commonElements);
			tables.Add(this.copyrightHolders);
			tables.Add(this.lanrotorHymnLicense);
			tables.Add(this.psalmTones);
			tables.Add(this.sharedRoles);
			tables.Add(this.tunes);

			return tables;

		}

	}
}
