#region


using System.Windows;
using System.Windows.Controls;
using MediaColor = System.Windows.Media.Color;
using System.Windows.Media;
using LANROTOR.Upgrades;
using FcWindows =
	System.Windows.Forms.Control;
using LANROTOR.HymnLicenseWebServices;
using LANROTOR.CatechismLicenseWebServices;

#endregion

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// A callback that is handed the Splash instance to work with.
	/// </summary>
	public delegate void SplashMethod(Splash splash);
}
