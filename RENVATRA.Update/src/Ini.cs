using System.Collections.Generic;
using RENVATRA.IO;

namespace RENVATRA.Update
{
	/// <summary>
	/// The updater's own ini file (cphupdate.ini). Each section that names an executable is an
	/// updatable application; the [Proxy] section holds the proxy settings the updater connects with.
	/// </summary>
	public class Ini : IniFile, IProxySettings
	{
		#region PROXY_SECTION
		/// <summary>
		/// The name of the section that holds the proxy settings.
		/// </summary>
		public const string PROXY_SECTION = "Proxy";
		#endregion

		#region Initialization
		/// <summary>
		/// Opens the updater's ini file in the updater's data folder.
		/// </summary>
		public Ini() : this(AppUtilities.GetAppIniPath(RenvatraApplicationUpdatePreferences.RENVATRA_UPDATE_DISPLAY_NAME, RenvatraApplicationUpdatePreferences.RENVATRA_UPDATE_EXECUTABLE_NAME)) { }

		/// <summary>
		/// Opens the ini file at the given path.
		/// </summary>
		public Ini(string path) : base(path) { }
		#endregion

		#region UpdatableApps
		/// <summary>
		/// Gets the applications the ini file lists: every section with an ExecutableName, in the
		/// order of the file.
		/// </summary>
		public List<RenvatraApplicationUpdatePreferences> UpdatableApps
		{
			get
			{
				List<RenvatraApplicationUpdatePreferences> apps = new List<RenvatraApplicationUpdatePreferences>();

				foreach (string section in Sections)
				{
					if (GetString(section, "ExecutableName").Length > 0)
						apps.Add(new RenvatraApplicationUpdatePreferences(this, section));
				}

				return apps;
			}
		}
		#endregion

		#region IProxySettings
		public bool ProxyUseProxy
		{
			get { return GetBool(PROXY_SECTION, "UseProxy"); }
			set { SetBool(PROXY_SECTION, "UseProxy", value); }
		}

		public string ProxyHost
		{
			get { return GetString(PROXY_SECTION, "Host"); }
			set { SetString(PROXY_SECTION, "Host", value); }
		}

		public int ProxyPort
		{
			get { return GetInt32(PROXY_SECTION, "Port", 80); }
			set { SetInt32(PROXY_SECTION, "Port", value); }
		}

		public bool ProxyLogin
		{
			get { return GetBool(PROXY_SECTION, "Login"); }
			set { SetBool(PROXY_SECTION, "Login", value); }
		}

		public string ProxyUsername
		{
			get { return GetString(PROXY_SECTION, "Username"); }
			set { SetString(PROXY_SECTION, "Username", value); }
		}

		public string ProxyPassword
		{
			get { return GetString(PROXY_SECTION, "Password"); }
			set { SetString(PROXY_SECTION, "Password", value); }
		}

		public string[] ProxyBypassList
		{
			get { return GetMultiString(PROXY_SECTION, "BypassList", new string[0]); }
			set { SetMultiString(PROXY_SECTION, "BypassList", value); }
		}
		#endregion
	}
}
