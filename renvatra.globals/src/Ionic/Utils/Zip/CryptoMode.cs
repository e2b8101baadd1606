/*
 * Direction of a crypto operation; Encrypt is zero and the default.
 */
namespace Ionic.Utils.Zip
{
    internal enum CryptoMode
    {
        Encrypt = 0,
        Decrypt = 1,
    }
}
