/*
 * Login kinds for a data connection; Windows is zero and the default.
 */
namespace RENVATRA.Data
{
    public enum Authentication
    {
        Windows,
        SQLServer
    }
}
