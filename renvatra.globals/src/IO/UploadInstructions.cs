using System;

namespace RENVATRA.IO
{
	/// <summary>
	/// Instruction about what file should be uploaded where
	/// </summary>
	public struct UploadInstructions
	{
		#region Fields

		/// <summary>
		/// Path to a local file to upload
		/// </summary>
		public string sourceFile;

		/// <summary>
		/// Destination for the upload; must not be null
		/// </summary>
		public Uri destinationUri;

		/// <summary>
		/// Username for the destination site; may be null if no authentication is
		/// required
		/// </summary>
		public string username;

		/// <summary>
		/// Password for destination site; may be null if no authentication is
		/// required
		/// </summary>
		public string password;

		#endregion
	}
}
