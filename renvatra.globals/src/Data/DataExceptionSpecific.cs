/*
 * Specific failure codes in which each member's value is the number it stands for, so an int code
 * casts straight to a member. A number with no member still casts, but it has no name. Several
 * ServerNotFound members share one meaning under different numbers.
 */
namespace RENVATRA.Data
{
    public enum DataExceptionSpecific
    {
        #region Negatives
        TimeoutExpired = -2,
        ServerNotFound1 = -1,
        #endregion

        #region Positives
        ServerNotFound2 = 0,
        #endregion
        ServerNotFound3 = 2,
        ServerNotFound4 = 26,
        ServerNotFound5 = 40,
        /// <summary>
        /// The order here is not numeric: 233 comes before 207 and 208, and 948 before 945, so
        /// don't rely on declaration order.
        /// </summary>
        BadConnection = 233,
        InvalidColumnName = 207,
        InvalidObjectName = 208,
        PermissionDeniedOnObject = 229,
        ConversionResultedInOutOfRangeValue = 242,
        InsufficientMemory = 802,
        DatabaseNotFound = 911,
        ServerUnableToAccessDatabase = 916,
        DatabaseFilesTooCoolForYou = 948,
        DatabaseFilesInaccessible = 945,
        DatabaseAlreadyExists = 1801,
        NoDBCCPermissionOnObject = 2557,
        NoDBCCPermission = 2571,
        PrimaryKeyViolated = 2627,
        StatementTerminated = 3621,
        AggregatorNotFound = 4121,
        MDFIsCompressed = 5118,
        ClrExecutionDisabled = 6263,
        ClrFailedToInitialize = 6513,
        NoDBCCPermissionOnDatabase = 7983,
        InsertIdentityAlreadyOn = 8107,
        UserDoesNotHavePermission = 18456,
        ServerIsInSingleUserMode = 18461
    }
}
