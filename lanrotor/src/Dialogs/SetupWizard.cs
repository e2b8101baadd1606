/*
 * Puts welcome and locations pages before the activation pages, which makes indexOffset 2. It
 * makes sure at least one location exists and is open. When activation is not required, it jumps
 * between locations and finish.
 */
using RENVATRA;
using RENVATRA.Controls;
using RENVATRA.IO;
using RENVATRA.Xml;
using LANROTOR.Data;
using LANROTOR.Dialogs;
using LANROTOR.Dialogs.PropertySheets;

namespace LANROTOR.Dialogs {

	public sealed class SetupWizard : ActivationWizard {

		private bool skipActivation;

		public SetupWizard() : base(new IPropertySheet[] {
				new SetupWelcomePropertySheet(),
				new LocationsPropertySheet(),
			}, false) {
			this.Width = 794;
			this.Height = 560;
			this.Title = "Setup Wizard";
			if (Globals.User.Locations.Count == 0) {
				Location location = Globals.User.Locations.Append();
				location.Name = Globals.Preferences.CongregationName;
				App.Instance.OpenLocation = location;
			}
			this.skipActivation = !App.RequiresActivation;
		}

		protected override void OnNext(int index) {

			// Page 2 is the activation options page and page 5 is the finish page (offset 2 plus
			// 3). The text set here is what the base class puts on the finish page.
			if (index == 2) {
				if (this.skipActivation) {
					index = 5;
					this.activationResponseHeading = "Setup Complete!";
					this.activationResponse = "Lutheran Service Builder has been successfully setup!";
				}
			}

			base.OnNext(index);

		}

		protected override void OnPrevious(int index) {

			if (index == 4) {
				if (this.skipActivation) {
					index = 1;
				}
			}

			base.OnPrevious(index);
		}



	}
}
