using RENVATRA;
using RENVATRA.Data;

namespace LANROTOR.Legacy
{
	/// <summary>
	/// Deprecated element type
	/// </summary>
	public sealed class DeprecatedElement
	{
		public DeprecatedElement()
		{

		}

		/// <summary>
		/// Plain data holder for an element; its fields are filled and read elsewhere.
		/// </summary>
		public LANROTOR.Data.IModule hymnal;

		public string name;
		public OldAuthorCollection authors;
		public OldCopyrightCollection copyrights;
		public string text;
		public string melody;
		public string setting;
		public string midiPath;
	}
}
