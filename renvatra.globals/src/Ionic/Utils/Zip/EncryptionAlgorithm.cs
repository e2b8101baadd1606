using Interop = System.Runtime.InteropServices;

namespace Ionic.Utils.Zip
{
    /// <summary>
    /// An enum representing the encryption algorithm to use for a particular
    /// zip entry. 
    /// </summary>
    public enum EncryptionAlgorithm
    {
        /// <summary>
        /// No encryption at all.
        /// </summary>
        None = 0,
        /// <summary>
        /// PkZip 2.0 encryption, also known as ZipCrypto.  <c>PkzipWeak</c>
        /// implies <c>ZipCrypto</c>.
        /// </summary>
        PkzipWeak,
    };

}
