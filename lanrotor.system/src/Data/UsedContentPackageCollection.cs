using RENVATRA.Data;
using System.Collections.Generic;

namespace LANROTOR.Data
{
	/// <summary>
	/// A collection of used Content Packages.
	/// </summary>
	public class UsedContentPackageCollection : List<UsedContentPackage>
	{
	}
}
