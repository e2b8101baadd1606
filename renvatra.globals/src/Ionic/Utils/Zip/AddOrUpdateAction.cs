/*
 * Add-only versus add-or-update choice; AddOnly is zero and the default.
 */
namespace Ionic.Utils.Zip
{
    internal enum AddOrUpdateAction
    {
        AddOnly = 0,
        AddOrUpdate = 1,
    }
}
