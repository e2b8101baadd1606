using System;

namespace LANROTOR.Data
{
	/// <summary>
	/// Represents a collection of Services
	/// </summary>
	public sealed class ServiceCollection : ModuleBase
	{
		#region Private Fields
		/// <summary>
		/// Gets the type associated with this class
		/// </summary>
		public const string TYPE = "servicecollection";
		#endregion

		#region Public Constructors
		public ServiceCollection(string databaseName, string username, Guid id, ModuleOpenMode openMode)
			: base(databaseName, id, openMode)
		{
			// Every table is created here with this module as its owner, so none of the table
			// properties is ever null.
			collects = new Collects(this);
			commonElements = new CommonElements(this);
			copyrightHolders = new CopyrightHolders(this);
			psalmTones = new PsalmTones(this);
			sharedRoles = new SharedRoles(this);
			tunes = new Tunes(this);
			hymns = new Hymns(this);
			liturgies = new Liturgies(this);
			services = new Services(this);
		}
		#endregion

		#region Overridden Properties

		#region HasProperties
		public override Boolean HasProperties
		{
			get { return true; }
		}
		#endregion
		#endregion

		#region Public Properties

		#region Lectionary
		private Lectionary lectionary;
		/// <summary>
		/// Gets or sets the <see cref="Lectionary" /> associated with the
		/// <see cref="ServiceCollection.WhereCategory" /> the
		/// <see cref="Scripture" /> references in the
		/// <see cref="Service" /> collection.
		/// </summary>
		/// <value>A value of <c>null</c> means that there is no lectionary
		/// associated with this service collection.</value>
		public Lectionary Lectionary
		{
			get
			{
				if (lectionary == null)
				{
					// The lectionary is stored as the 16 bytes of its Guid. A missing entry or any
					// other length means no lectionary. While the result is null, the lookup is
					// retried on every read.
					byte[] id = this.Properties["lectionaryID"];
					if (id != null && id.Length == 16)
					{
						// new Guid(byte[]) requires exactly 16 bytes, which the length check above
						// ensures.
						Guid guid = new Guid(id);
						lectionary = Globals.Lectionaries.Find(guid);
					}
				}
				return lectionary;
			}
			set
			{
				lectionary = value;
				// Clearing writes the 16 bytes of Guid.Empty rather than removing the entry.
				if (value == null)
					this.Properties["lectionaryID"] = Guid.Empty.ToByteArray();
				else
					this.Properties["lectionaryID"] = value.ID.ToByteArray();
			}
		}
		#endregion

		#region Collects
		private Collects collects;
		/// <summary>
		/// Gets the collects associated with this service collection.
		/// </summary>
		public Collects Collects
		{
			get { return collects; }
		}
		#endregion

		#region CommonElements
		private CommonElements commonElements;
		/// <summary>
		/// Gets the common liturgical elements contained in this service collection.
		/// </summary>
		/// <value>Values can not be modified.</value>
		public CommonElements CommonElements
		{
			get { return commonElements; }
		}
		#endregion

		#region CopyrighHolders
		private CopyrightHolders copyrightHolders;
		/// <summary>
		/// Gets the copyright holders contained in this service collection.
		/// </summary>
		public CopyrightHolders CopyrightHolders
		{
			get { return copyrightHolders; }
		}
		#endregion

		#region Hymns
		private Hymns hymns;
		/// <summary>
		/// Gets the hymn collection contained in this service collection.
		/// </summary>
		public Hymns Hymns
		{
			get { return hymns; }
		}
		#endregion

		#region Liturgies
		private Liturgies liturgies;
		/// <summary>
		/// Gets the liturgies contained in this service collection.
		/// </summary>
		/// <value>Value cannot be modified.</value>
		public Liturgies Liturgies
		{
			get { return liturgies; }
		}
		#endregion

		#region PsalmTones
		private PsalmTones psalmTones = null;
		/// <summary>
		/// Gets the psalmtones associated with this service collection.
		/// </summary>
		public PsalmTones PsalmTones
		{
			get { return psalmTones; }
		}
		#endregion

		#region Services
		private Services services;
		/// <summary>
		/// Gets the services contained by this service collection.
		/// </summary>
		public Services Services
		{
			get { return services; }
		}
		#endregion

		#region SharedRoles
		private SharedRoles sharedRoles;
		/// <summary>
		/// Gets the liturgical working that is common the all services
		/// in this module.
		/// </summary>
		public SharedRoles SharedRoles
		{
			get { return sharedRoles; }
		}
		#endregion

		#region Tunes
		private Tunes tunes;
		/// <summary>
		/// Gets the tunes associated with this service collection.
		/// </summary>
		public Tunes Tunes
		{
			get { return tunes; }
		}
		#endregion

		#region WhereCategory
		/// <summary>
		/// Gets or sets the category to use when showing the services
		/// contained in this service collection.  The lectionary assigns
		/// scripture readings to the services in this collection.
		/// </summary>
		/// <remarks>This value is stored with the Lectionary object.  However,
		/// it is appropriate to store it in this collection because a lectionary
		/// could be assigned to many different service collections.  If we stored
		/// the WhereCondition in the Lectionary, then all the service collections
		/// would have the same WhereCondition.</remarks>
		public Category WhereCategory
		{
			// The category is kept by the Services table, not by this module or the lectionary.
			get { return services.WhereCategory; }
			set { services.WhereCategory = value; }
		}
		#endregion

		#endregion

		#region Public Methods
		public override void EditProperties()
		{
		}
		#endregion

		#region Overridden Methods
		#region GetAllTables
		protected override RENVATRA.Data.ITableCollection GetAllTables()
		{
			// A table is included in this module's table list only if it is added here. A new
			// table created in the constructor must also be listed here.
			RENVATRA.Data.ITableCollection list = base.GetAllTables();
			list.Add(collects);
			list.Add(commonElements);
			list.Add(copyrightHolders);
			list.Add(hymns);
			list.Add(liturgies);
			list.Add(psalmTones);
			list.Add(services);
			list.Add(sharedRoles);
			list.Add(tunes);
			return list;
		}
		#endregion
		#endregion
	}
}
