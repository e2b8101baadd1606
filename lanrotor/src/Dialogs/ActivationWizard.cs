/*
 * Builds a wizard from pages passed in by the caller, followed by four activation pages: options,
 * phone, EULA and finish. indexOffset turns the base class's page numbers into positions among
 * those four. OnNext and OnPrevious use those positions to skip the phone page unless phone
 * activation was chosen. They skip the EULA unless activation succeeded and a hymn license is
 * owned. OnNext also runs DoActivate and fills in the finish page text. Preference edits start a
 * change block in the constructor, which Save keeps on accept and Revert drops on reject.
 */
using System;
using System.Web.Services;
using System.Windows;
using System.IO;
using RENVATRA;
using RENVATRA.IO;
using RENVATRA.Xml;
using RENVATRA.Controls;
using LANROTOR;
using LANROTOR.Dialogs.PropertySheets;
using LANROTOR.UnlockWebServices;

namespace LANROTOR.Dialogs {
	
	public class ActivationWizard : LanrotorPropertySheetsWizardBase {

		private bool activateSuccess;
		private ActivationOptionsPropertySheet activateOptionsSheet;
		private EulaPropertySheet eulaPropertYSheet;
		private FinishPropertySheet finishPropertySheet;
		/// <summary>
		/// Number of leading pages; the four activation pages start at this index.
		/// </summary>
		private int indexOffset;


		public ActivationWizard(bool renewOnly) : this(new IPropertySheet[] { }, renewOnly) {
		}
		
		/// <summary>
		/// Protected so a subclass can set the finish page text when it skips activation.
		/// </summary>
		protected string activationResponseHeading = "";
		protected string activationResponse = "";

		
		protected ActivationWizard(IPropertySheet[] sheets, bool renewOnly) : base(Combine(sheets,
			new IPropertySheet[] {
				new ActivationOptionsPropertySheet(),
				new PhoneActivationPropertySheet(),
				new EulaPropertySheet(),
				new FinishPropertySheet()
			})) {
			indexOffset = sheets.Length;
			// The casts rely on the page order given to Combine just above.
			activateOptionsSheet = (ActivationOptionsPropertySheet)PropertySheets[indexOffset];
			eulaPropertYSheet = (EulaPropertySheet)PropertySheets[indexOffset + 2];
			finishPropertySheet = (FinishPropertySheet)PropertySheets[indexOffset + 3];
			activateOptionsSheet.RenewOnly = renewOnly;
			
			string eulaFile;
			eulaFile = Globals.InstallPath + "hymneula.txt";
			// A missing EULA file gives an empty agreement text, not an exception.
			if (File.Exists(eulaFile)) {
				eulaPropertYSheet.EulaText = File.ReadAllText(eulaFile);
			} else {
				eulaPropertYSheet.EulaText = "";
			}
			
			this.ResizeMode = ResizeMode.NoResize;
			this.Width = 700;
			this.Height = 480;
			this.Title = "Activation Wizard";
			// The pages save as the wizard moves on; Finish commits this change block, Cancel drops it.
			App.Preferences.BeginChanges();
		}

		protected override void OnAccept() {
			base.OnAccept();
			App.Preferences.Save();
		}
		
		protected override void OnReject() {
			base.OnReject();
			App.Preferences.Revert();
		}

		protected override void OnNext(int index) {
			
			// The index here is the target page. For example, choosing Internet and moving on from
			// options gives 1, which becomes 2, so the phone page is skipped and activation runs.
			index -= indexOffset;
			if (index == 1) { // Activate?
				if (activateOptionsSheet.ActivationOption != ActivationOption.Phone) {
					index = 2;
				}
			}
			// This must come before the EULA check below, which reads activateSuccess. Activation
			// runs again each time the wizard moves forward to this position.
			if (index == 2) { // Do Activate
				activateSuccess = DoActivate();
			}
			if (index == 2) { // EULA
				if (!activateSuccess || !App.Preferences.OwnsHymnLicense) { // Skip EULA if no hymns activated
					index = 3;
				}
			}
			if (index == 3) {
				// This message replaces the activation response when a hymn license is owned but
				// its EULA is not accepted.
				if (App.Preferences.OwnsHymnLicense && (App.Preferences.AcceptedHymnLicenseEula != true)) {
					// special remark
					finishPropertySheet.Header = "Activation Complete";
					finishPropertySheet.Content = "LANROTOR Hymn License .NET has been activated but is not available. To enable the Hymn License, accept the End-User License Agreement.";
				} else {
					finishPropertySheet.Header = activationResponseHeading;
					finishPropertySheet.Content = activationResponse;
				}
			}
			index += indexOffset;
			
			base.OnNext(index);
		}

		protected override void OnPrevious(int index) {
			
			// Applies the same skips as OnNext in reverse order: EULA first, then the phone page.
			index -= indexOffset;
			if (index == 2) { // EULA
				if (!activateSuccess || !App.Preferences.OwnsHymnLicense) { // Skip EULA if no hymns activated
					index = 1;
				}
			}
			if (index == 1) { // Activate?
				if (activateOptionsSheet.ActivationOption != ActivationOption.Phone) {
					index = 0;
				}
			}
			index += indexOffset;
			
			base.OnPrevious(index);
		}

		#region Utility Functions/Eventhandlers
		
		private bool DoActivate() {
			// Only a successful Internet activation or the Phone option returns true. Later and
			// Unneccessary return false, so the EULA page is skipped.
			switch (activateOptionsSheet.ActivationOption) {
				case ActivationOption.Internet:
					bool success = App.Instance.ActivateInternet(false);
					if (success) {
						activationResponseHeading = "Activation Complete!";
						activationResponse = "Lutheran Service Builder has been successfully activated!";
					} else {
						activationResponseHeading = "Activation Failed";
						activationResponse =
							"Lutheran Service Builder could not be activated at this time. Click the \"Previous\" button to try again or select \"Activate Lutheran Service Builder...\" in the \"Tools\" menu to activate at another time.";
					}
					return success;
				case ActivationOption.Phone:
					activationResponseHeading = "Activation Complete!";
					activationResponse = "Lutheran Service Builder has been successfully activated!";
					return true;
				case ActivationOption.Later:
					activationResponseHeading = "Activation Complete";
					activationResponse =
						"You have chosen not to activate Lutheran Service Builder - Congregational Edition. Some features will be disabled until you do. Select \"Activate Lutheran Service Builder...\" in the \"Tools\" menu to activate Lutheran Service Builder later.";
					break;
				case ActivationOption.Unneccessary:
					App.Preferences.Edition = LANROTOREdition2.Home;
					activationResponseHeading = "Activation Complete";
					activationResponse = "You have finished setting up Lutheran Service Builder!";
					break;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Returns a new array with sheets1 first, so indexOffset equals sheets1.Length.
		/// </summary>
		private static IPropertySheet[] Combine(IPropertySheet[] sheets1, IPropertySheet[] sheets2) {
			IPropertySheet[] arr = new IPropertySheet[sheets1.Length + sheets2.Length];
			sheets1.CopyTo(arr, 0);
			sheets2.CopyTo(arr, sheets1.Length);
			return arr;
		}


	}
}
