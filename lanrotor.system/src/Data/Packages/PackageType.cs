using RENVATRA.Data;
using RENVATRA.Documents;
namespace LANROTOR.Data.Packages
{
	public enum PackageType
	{
		/// <summary>
		/// A hymn, psalm, or other song package.
		/// </summary>
		Hymn,

		/// <summary>
		/// An orders of service package, normally the default package for a service element.
		/// </summary>
		Liturgy,

		/// <summary>
		/// A scripture reading package.
		/// </summary>
		Reading,

		/// <summary>
		/// A Lectionary Propers package.
		/// </summary>
		Proper,

		/// <summary>
		/// A general-purpose package for miscellaneous content.
		/// </summary>
		Other
	}
}
