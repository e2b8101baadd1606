/*
 * Broad categories of data failure; Unrecognized is zero, so an unset value reads as uncategorized
 * rather than as a real cause.
 */
namespace RENVATRA.Data
{
    public enum DataException
    {
        Unrecognized,
        ClrExecutionFailed,
        CommandFailed,
        DatabaseAlreadyExists,
        DatabaseFilesInvalid,
        DatabaseMissing,
        InvalidValue,
        LoginInvalid,
        ObjectMissing,
        OutOfMemory,
        PermissionInsufficient,
        SchemaInvalid,
        ServerInaccessible,
        ServerConfigurationInvalid,
        TimeoutExpired,
    }
}
