#region

using System.Web.Services;
using LANROTOR.Data;
using LANROTOR.HymnLicenseWebServices;

#endregion

namespace LANROTOR.HymnLicenseWebServices
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
	public delegate void ReportUsageCompletedEventHandler(
		object sender, ReportUsageCompletedEventArgs e);
}
