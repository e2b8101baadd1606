using System.IO;
using RENVATRA.Controls;
using RENVATRA.Dialogs;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Asks an owner of the hymn licence to accept or reject its end-user licence agreement
	/// (hymneula.txt in the install folder). Until it is accepted the hymn licence is not used.
	/// </summary>
	public class AcceptEulaDialog : PropertySheetsDialogBase
	{
		private readonly EulaPropertySheet eulaPropertySheet;

		public AcceptEulaDialog() : base(new IPropertySheet[] { new EulaPropertySheet() })
		{
			this.eulaPropertySheet = (EulaPropertySheet)PropertySheets[0];
			// A missing EULA file leaves the agreement text empty instead of failing.
			string eulaFile = Globals.InstallPath + "hymneula.txt";
			this.eulaPropertySheet.EulaText = File.Exists(eulaFile) ? File.ReadAllText(eulaFile) : "";
			this.Width = 700;
			this.Height = 480;
			this.Title = "Hymn License Agreement";
		}

		/// <summary>
		/// True when accepted, false when rejected, null when neither was chosen.
		/// </summary>
		public bool? IsEulaAccepted
		{
			get { return this.eulaPropertySheet.IsEulaAccepted; }
		}
	}
}
