/*
 * Settings a connection is built from: server, database, authentication kind, credentials and
 * timeout.
 */
namespace RENVATRA.Data
{
	public interface IDataConnectionProperties
	{
		Authentication Authentication { get; set; }
		string InitialDatabase { get; set; }
		string Password { get; set; }
		string ServerName { get; set; }
		int Timeout { get; set; }
		string Username { get; set; }
	}
}
