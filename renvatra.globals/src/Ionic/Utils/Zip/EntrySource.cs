/*
 * Where an entry's data comes from; None is zero and the default.
 */
namespace Ionic.Utils.Zip
{
    internal enum EntrySource
    {
        None = 0,
        Filesystem = 1,
        Zipfile = 2,
        Stream = 3,
    }
}
