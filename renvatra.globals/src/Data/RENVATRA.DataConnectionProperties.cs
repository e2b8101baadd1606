/*
 * Holds database connection settings, defaulting to Windows authentication and a timeout of 15,
 * with server, database and credentials null until the caller sets them.
 */
using System.Data.SqlClient;

namespace RENVATRA.Data
{
	public class DataConnectionProperties : IDataConnectionProperties
	{
		public DataConnectionProperties()
		{
			Authentication = Authentication.Windows;
			InitialDatabase = null;
			Password = null;
			ServerName = null;
			Timeout = 15;
			Username = null;
		}

		public Authentication Authentication { get; set; }
		public string InitialDatabase { get; set; }
		public string Password { get; set; }
		public string ServerName { get; set; }
		public int Timeout { get; set; }
		public string Username { get; set; }
	}
}
