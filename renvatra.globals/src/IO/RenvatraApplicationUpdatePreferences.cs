using System.Text;

namespace RENVATRA.IO
{
	/// <summary>
	/// Provides a .NET interface to cphupdate.ini
	/// </summary>
	public class RenvatraApplicationUpdatePreferences : ISupportsTransactions
	{
		#region RENVATRA_UPDATE_DISPLAY_NAME
		/// <summary>
		/// The name of the cphupdate section in the <b>Application.Ini</b> file.
		/// </summary>
		public const string RENVATRA_UPDATE_DISPLAY_NAME = "RENVATRA Software Updater";
		#endregion

		#region RENVATRA_UPDATE_EXECUTABLE_NAME
		/// <summary>
		/// The name of the cphupdate file minus the file extension.
		/// </summary>
		public const string RENVATRA_UPDATE_EXECUTABLE_NAME = "cphupdate";
		#endregion

        #region Initialization
        #region RenvatraApplicationUpdatePreferences ()
        /// <summary>
        /// Initializes a new instance of the RenvatraApplicationUpdatePreferences class.
        /// </summary>
        public RenvatraApplicationUpdatePreferences( ) : this( AppUtilities.AppTitle ) { }
        #endregion

        #region RenvatraApplicationUpdatePreferences (applicationName)
        /// <summary>
        /// Initializes a new instance of the RenvatraApplicationUpdatePreferences class.
        /// </summary>
        /// <param name="applicationName">The application name.</param>
        public RenvatraApplicationUpdatePreferences( string applicationName ) : this( new IniFile( AppUtilities.GetAppIniPath( RENVATRA_UPDATE_DISPLAY_NAME, RENVATRA_UPDATE_EXECUTABLE_NAME ) ), applicationName ) { }
        #endregion

        #region RenvatraApplicationUpdatePreferences (ini, applicationName)
        /// <summary>
        /// Initializes a new instance of the RenvatraApplicationUpdatePreferences class.
        /// </summary>
        /// <param name="ini">The ini.</param>
        /// <param name="applicationName">The application name.</param>
        public RenvatraApplicationUpdatePreferences( IniFile ini, string applicationName )
        {
            // The section name is kept as given. Keys are read from the file on each property
            // access, not cached.
            this.ini = ini;
            this.applicationName = applicationName;
        }
        #endregion

        #region ForExecutable (ini, executableName)
        /// <summary>
        /// The application entry of the updater's ini whose ExecutableName is the given executable
        /// (as the updater lists its updatable applications), or null when there is none.
        /// </summary>
        public static RenvatraApplicationUpdatePreferences ForExecutable( IniFile ini, string executableName )
        {
            foreach ( string section in ini.Sections )
                if ( string.Equals( ini.GetString( section, "ExecutableName" ), executableName, System.StringComparison.OrdinalIgnoreCase ) )
                    return new RenvatraApplicationUpdatePreferences( ini, section );
            return null;
        }
        #endregion
        #endregion

        #region Properties
        #region ApplicationName
        public string ApplicationName
        {
            get { return applicationName; }
        }
        #endregion

        #region ExecutableName
        /// <summary>
        /// Gets or sets the executable name.
        /// </summary>
        /// <value>The executable name.</value>
        public string ExecutableName
		{
			get { return ini.GetString( applicationName, "ExecutableName" ); }
			set { ini.SetString( applicationName, "ExecutableName", value ); }
		}
		#endregion

		#region GimmeBetas
		public bool GimmeBetas
		{
			get { return ini.GetBool( applicationName, "GimmeBetas" ); }
			set { ini.SetBool( applicationName, "GimmeBetas", value ); }
		}
		#endregion

		#region InstallPath
		public string InstallPath
		{
			get { return ini.GetString( applicationName, "InstallPath" ); }
			set { ini.SetString( applicationName, "InstallPath", value ); }
		}
		#endregion

		#region ApplicationProduct
		public string ApplicationProduct
		{
			get { return ini.GetString( applicationName, "Product" ); }
			set { ini.SetString( applicationName, "Product", value ); }
		}
		#endregion

		#region IsRenvatraDatabaseApplication
		public bool IsRenvatraDatabaseApplication
		{
			get { return ini.GetBool( applicationName, "IsRenvatraDatabaseApplication" ); }
			set { ini.SetBool( applicationName, "IsRenvatraDatabaseApplication", value ); }
		}
		#endregion

		#region CongregationName
		public string CongregationName
		{
			get { return ini.GetString( applicationName, "CongregationName" ); }
			set { ini.SetString( applicationName, "CongregationName", value ); }
		}
		#endregion

		#region CustomerNumber
		public string CustomerNumber
		{
			get { return ini.GetString( applicationName, "CustomerNumber" ); }
			set { ini.SetString( applicationName, "CustomerNumber", value ); }
		}
		#endregion

		#region UserName
		public string UserName
		{
			get { return ini.GetString( applicationName, "UserName" ); }
			set { ini.SetString( applicationName, "UserName", value ); }
		}
		#endregion
		#endregion

		#region Methods
		#region BeginChanges
		public void BeginChanges()
		{
			ini.BeginChanges();
		}
		#endregion

		#region CommitChanges
		public void CommitChanges()
		{
			ini.CommitChanges();
		}
		#endregion

		#region RevertChanges
		public void RevertChanges()
		{
			ini.RevertChanges();
		}
		#endregion

		#region GetExecutablePath
		public string GetExecutablePath()
		{
			// Joined with no separator, so InstallPath must end with a directory separator.
			return InstallPath + ExecutableName + ".exe";
		}
		#endregion

		#region GetAppVersion
		public int GetAppVersion()
		{
			return AppUtilities.GetFileVersion( GetExecutablePath() );
		}
		#endregion

		#region GetServerPath
		public string GetServerPath()
		{
			// Opens the application's own ini file, found by name and executable, to read its
			// server path.
			string renvatraIni = AppUtilities.GetAppIniPath( ApplicationName, ExecutableName );
			RenvatraDatabaseAppPreferences prefs = new RenvatraDatabaseAppPreferences( renvatraIni );
			return prefs.ServerPath;
		}
		#endregion
		#endregion

		#region Declarations
		IniFile ini;
		string applicationName;
		#endregion
	}
}
