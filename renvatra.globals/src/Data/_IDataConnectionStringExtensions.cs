/*
 * Extension methods on connection properties: GetConnectionString passes the six fields to
 * DataUtilities.GetConnectionString, and CopyTo writes the same six fields from source to target.
 */
namespace RENVATRA.Data
    {
    public static class _IDataConnectionStringExtensions
        {
        public static string GetConnectionString(this IDataConnectionProperties idcs)
            {
            return DataUtilities.GetConnectionString(
                idcs.ServerName,
                idcs.Authentication,
                idcs.Username,
                idcs.Password,
                idcs.InitialDatabase,
                idcs.Timeout);
            }

        public static void CopyTo(this IDataConnectionProperties source, IDataConnectionProperties target)
            {
            // Every field is overwritten, including Password, even when the source value is empty
            // or null.
            target.Authentication = source.Authentication;
            target.InitialDatabase = source.InitialDatabase;
            target.Password = source.Password;
            target.ServerName = source.ServerName;
            target.Timeout = source.Timeout;
            target.Username = source.Username;
            }
        }
    }
