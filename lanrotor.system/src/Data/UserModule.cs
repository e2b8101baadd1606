using System;

namespace LANROTOR.Data
{
	/// <summary>
	/// Represents the user's own database: the resources the user makes (collects, common
	/// elements, liturgies, hymns, services...) and the user's settings records (locations,
	/// service formats, stylesheets, slide templates, the usage report queue and comments).
	/// </summary>
	public sealed class UserModule : ModuleBase
	{
		/// <summary>
		/// The user module's fixed id.
		/// </summary>
		public static readonly Guid UserModuleId = new Guid("3d6c1f0a9b2e4f7c8a5d0e1b2c3d4e5f");

		private Collects collects;
		private Comments comments;
		private CommonElements commonElements;
		private CopyrightHolders copyrightHolders;
		private Hymns hymns;
		private Liturgies liturgies;
		private Locations locations;
		private PsalmTones psalmTones;
		private ReportQueue reportQueue;
		private Rites rites;
		private ServiceFormats serviceFormats;
		private Services services;
		private SharedRoles sharedRoles;
		private SlideTemplates slideTemplates;
		private Stylesheets stylesheets;
		private Tunes tunes;

		/// <summary>
		/// Creates an instance of UserModule.
		/// </summary>
		/// <param name="databaseName">Name of the associated database.</param>
		/// <param name="username">The user's username.</param>
		/// <param name="openMode">Mode used to open the module.</param>
		public UserModule(string databaseName, string username, ModuleOpenMode openMode)
			: base(databaseName, UserModuleId, openMode)
		{
			// Every table is created here with this module as its owner, so none of the table
			// properties is ever null; GetAllTables lists the same instances.
			collects = new Collects(this);
			comments = new Comments(this);
			commonElements = new CommonElements(this);
			copyrightHolders = new CopyrightHolders(this);
			hymns = new Hymns(this);
			liturgies = new Liturgies(this);
			locations = new Locations(this);
			psalmTones = new PsalmTones(this);
			reportQueue = new ReportQueue(this);
			rites = new Rites(this);
			serviceFormats = new ServiceFormats(this);
			services = new Services(this);
			sharedRoles = new SharedRoles(this);
			slideTemplates = new SlideTemplates(this);
			stylesheets = new Stylesheets(this);
			tunes = new Tunes(this);
		}

		/// <summary>
		/// The user's resources have no module properties to edit.
		/// </summary>
		public override bool HasProperties
		{
			get { return false; }
		}

		/// <summary>
		/// Fixed display name; the setter ignores assignments.
		/// </summary>
		public override string Name
		{
			get { return "My Resources"; }
			set { }
		}

		public Collects Collects { get { return collects; } }
		public Comments Comments { get { return comments; } }
		public CommonElements CommonElements { get { return commonElements; } }
		public CopyrightHolders CopyrightHolders { get { return copyrightHolders; } }
		public Hymns Hymns { get { return hymns; } }
		public Liturgies Liturgies { get { return liturgies; } }
		public Locations Locations { get { return locations; } }
		public PsalmTones PsalmTones { get { return psalmTones; } }
		public ReportQueue ReportQueue { get { return reportQueue; } }
		public Rites Rites { get { return rites; } }
		public ServiceFormats ServiceFormats { get { return serviceFormats; } }
		public Services Services { get { return services; } }
		public SharedRoles SharedRoles { get { return sharedRoles; } }
		public SlideTemplates SlideTemplates { get { return slideTemplates; } }
		public Stylesheets Stylesheets { get { return stylesheets; } }
		public Tunes Tunes { get { return tunes; } }

		public override void EditProperties()
		{
		}

		protected override RENVATRA.Data.ITableCollection GetAllTables()
		{
			RENVATRA.Data.ITableCollection tables = base.GetAllTables();
			tables.Add(collects);
			tables.Add(comments);
			tables.Add(commonElements);
			tables.Add(copyrightHolders);
			tables.Add(hymns);
			tables.Add(liturgies);
			tables.Add(locations);
			tables.Add(psalmTones);
			tables.Add(reportQueue);
			tables.Add(rites);
			tables.Add(serviceFormats);
			tables.Add(services);
			tables.Add(sharedRoles);
			tables.Add(slideTemplates);
			tables.Add(stylesheets);
			tables.Add(tunes);
			return tables;
		}
	}
}
