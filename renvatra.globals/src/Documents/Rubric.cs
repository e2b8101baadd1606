using RENVATRA.Documents;
using System.Windows;
using RENVATRA.Controls;
using System.Xml.Serialization;
using RENVATRA.IO.Packaging.OpenXml;
using System.Xml.Schema;
using System.IO.Packaging;
using System.Windows.Controls;

namespace RENVATRA.Documents
{
	/// <summary>
	/// Abstract and adds no members of its own. Rubric derives from it.
	/// </summary>
	public abstract class StyledSectionBase : ExtendedSection
	{
	}

	public class Rubric : StyledSectionBase
	{
        /// <summary>
        /// XamlOpen and XamlClose must name the same element. The prefix maps to this namespace in
        /// the renvatra.globals assembly.
        /// </summary>
        public const string XamlOpen = "<RENVATRA.Documents:Rubric xmlns:RENVATRA.Documents=\"clr-namespace:RENVATRA.Documents;assembly=renvatra.globals\" Tag=\"Rubric\">";
        public const string XamlClose = "</RENVATRA.Documents:Rubric>";

		#region Constructor
		public Rubric()
			: base()
		{
		}
		#endregion
	}
}
