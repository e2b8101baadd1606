namespace RENVATRA.Data
{
	/// <summary>
	/// Encapsulates the SQL Server ServerName server string and InstanceName
	/// </summary>
	public class SqlServer
	{
		public string ServerName;
		public string InstanceName;
		public string Version;
		public bool CanLogin;
		public object Tag;

		public override string ToString()
		{
			// A null instance name means the default SQLEXPRESS named instance. An empty string is
			// not treated as null and produces a trailing backslash.
			if (InstanceName == null)
				return ServerName + @"\SQLEXPRESS";
			else
				return ServerName + @"\" + InstanceName;
		}
	}
}
