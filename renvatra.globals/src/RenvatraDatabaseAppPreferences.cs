using System;
using System.ComponentModel;
using RENVATRA.Data;
using RENVATRA.IO;

namespace RENVATRA
{
	/// <summary>
	/// The settings of an application that keeps its data on SQL Server, read from and written to
	/// the application's ini file: the server, how to log in to it, and the user's name. They are
	/// also the connection properties the application's databases are opened with.
	/// </summary>
	public class RenvatraDatabaseAppPreferences : IDataConnectionProperties, INotifyPropertyChanged
	{
		private const string SECTION = "Database";

		private readonly IniFile ini;

		/// <summary>
		/// Uses the running application's own ini file.
		/// </summary>
		public RenvatraDatabaseAppPreferences()
			: this(AppUtilities.AppIni)
		{
		}

		/// <summary>
		/// Uses the ini file at the given path (for example another application's).
		/// </summary>
		public RenvatraDatabaseAppPreferences(string iniPath)
			: this(new IniFile(iniPath))
		{
		}

		private RenvatraDatabaseAppPreferences(IniFile ini)
		{
			this.ini = ini;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected IniFile Ini
		{
			get { return ini; }
		}

		/// <summary>
		/// The SQL Server instance; by default the SQLEXPRESS instance of this computer.
		/// </summary>
		public string ServerPath
		{
			get { return ini.GetString(SECTION, "ServerPath", Environment.MachineName + @"\SQLEXPRESS"); }
			set { Set("ServerPath", value); }
		}

		/// <summary>
		/// Windows authentication unless SQL Server logins were chosen.
		/// </summary>
		public Authentication SqlAuthentication
		{
			get { return ini.GetEnum<Authentication>(SECTION, "SqlAuthentication", Authentication.Windows); }
			set
			{
				if (SqlAuthentication != value)
				{
					ini.SetEnum<Authentication>(SECTION, "SqlAuthentication", value);
					OnPropertyChanged(new PropertyChangedEventArgs("SqlAuthentication"));
				}
			}
		}

		public string SqlUsername
		{
			get { return ini.GetString(SECTION, "SqlUsername", ""); }
			set { Set("SqlUsername", value); }
		}

		public string SqlPassword
		{
			get { return ini.GetString(SECTION, "SqlPassword", ""); }
			set { Set("SqlPassword", value); }
		}

		/// <summary>
		/// The name records are stamped with (createdBy, modifiedBy); the Windows user name by
		/// default.
		/// </summary>
		public string UserName
		{
			get { return ini.GetString("Program", "UserName", Environment.UserName); }
			set
			{
				if (UserName != value)
				{
					ini.SetString("Program", "UserName", value ?? "");
					OnPropertyChanged(new PropertyChangedEventArgs("UserName"));
				}
			}
		}

		/// <summary>
		/// Seconds to wait for a connection; 15 by default.
		/// </summary>
		public int Timeout
		{
			get { return ini.GetInt32(SECTION, "Timeout", 15); }
			set
			{
				if (Timeout != value)
				{
					ini.SetInt32(SECTION, "Timeout", value);
					OnPropertyChanged(new PropertyChangedEventArgs("Timeout"));
				}
			}
		}

		private void Set(string property, string value)
		{
			if (value == null)
				value = "";
			if (ini.GetString(SECTION, property, null) != value)
			{
				ini.SetString(SECTION, property, value);
				OnPropertyChanged(new PropertyChangedEventArgs(property));
			}
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}

		#region IDataConnectionProperties Members
		Authentication IDataConnectionProperties.Authentication
		{
			get { return SqlAuthentication; }
			set { SqlAuthentication = value; }
		}

		/// <summary>
		/// Each database sets its own; the preferences keep none.
		/// </summary>
		string IDataConnectionProperties.InitialDatabase
		{
			get { return null; }
			set { }
		}

		string IDataConnectionProperties.Password
		{
			get { return SqlPassword; }
			set { SqlPassword = value; }
		}

		string IDataConnectionProperties.ServerName
		{
			get { return ServerPath; }
			set { ServerPath = value; }
		}

		string IDataConnectionProperties.Username
		{
			get { return SqlUsername; }
			set { SqlUsername = value; }
		}
		#endregion
	}
}
