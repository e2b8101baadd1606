using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace RENVATRA.IO.Packaging.OpenXml
{
    /// <summary>
    /// OpenXmlPackageException represents an exception thrown while working with Packages.
    /// </summary>
    public sealed class OpenXmlPackageException : Exception
    {
        /// <summary>
        /// OpenXmlPackageException constructor.
        /// </summary>
        public OpenXmlPackageException()
        {
        }

        /// <summary>
        /// OpenXmlPackageException constructor.
        /// </summary>
        /// <param name="message">exception message</param>
        public OpenXmlPackageException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// OpenXmlPackageException constructor.
        /// </summary>
        /// <param name="message"> exception message </param>
        /// <param name="innerException"> inner exception that caused message</param>
        public OpenXmlPackageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// OpenXmlPackageException constructor.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">serialization context</param>
        private OpenXmlPackageException(SerializationInfo info, StreamingContext context):base(info,context)
        {
        }
    }
}
