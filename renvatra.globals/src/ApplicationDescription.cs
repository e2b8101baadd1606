/*
 * Reads the application title and version from AppUtilities when constructed and renders them as a
 * short HTML fragment behind a bold "Application:" label.
 */
using System.Text;

namespace RENVATRA
{
	public class ApplicationDescription
	{
		#region Constructors

		public ApplicationDescription()
		{
			Name = AppUtilities.AppTitle;
			Version = AppUtilities.AppVersionString;
		}

		#endregion

		#region Properties

		public string Name { get; private set; }

		public string Version { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// The result is the bold label followed by Name and Version joined by one space.
		/// </summary>
		public virtual string ToHtml()
		{
			var html = new StringBuilder();
			html.Append("<span style=\"font-weight:bold\">Application: </span>");
			html.Append(Name + " " + Version);

			return html.ToString();
		}

		#endregion
	}
}
