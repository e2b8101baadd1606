namespace RENVATRA.Documents
{
	/// <summary>
	/// Represents a text pattern that can undergo simple find-and-replace of a base text
	/// pattern replacing it with a different one (such as an edited one supplied by the
	/// user)
	/// </summary>
	public interface IReplacePattern
	{
        #region Properties

        /// <summary>
        /// Base text to look for before it is replaced.
        /// </summary>
        string TextPattern { get; }

		#endregion
	}
}
