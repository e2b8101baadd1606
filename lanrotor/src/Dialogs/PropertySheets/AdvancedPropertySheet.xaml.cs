/*
 * Options page that edits five warn-before confirmations and two maximum-DPI limits held in
 * application preferences. The constructor builds one check-box tree node per warning and keeps a
 * field for each; DisplayProperties copies the preference values into the nodes and the two
 * sliders, and SaveProperties writes them back. Edits stay in the controls until SaveProperties
 * runs, so DisplayProperties has to come first or the save stores whatever the controls held
 * before.
 */
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Data;
using RENVATRA.Controls;
using System.IO.Packaging;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace LANROTOR.Dialogs.PropertySheets
{
	/// <summary>
	/// Interaction logic for AdvancedPropertySheet.xaml
	/// </summary>
	public partial class AdvancedPropertySheet : FlashControlBase, IPropertySheet
	{
		#region Fields

		private TreeNode nodeWarnBeforeExportingTitleOfElectronicOnlyHymns;
		private TreeNode nodeWarnBeforeDeletingServices;
		private TreeNode nodeWarnBeforeDeletingServiceElements;
		private TreeNode nodeWarnBeforeReplacingLiturgies;
		private TreeNode nodeWarnBeforeExportingToDocx;

		#endregion

		#region Constructor

		public AdvancedPropertySheet()
		{
			this.InitializeComponent();

			// Each node is assigned to its field inside the array initializer, so the fields and
			// the tree share the same instances, and the array order is the order the nodes are
			// added to the tree.
			foreach (ITreeNode node in new ITreeNode[] {
				nodeWarnBeforeExportingTitleOfElectronicOnlyHymns = new TreeNode { Text = "Warn me before exporting the title of electronic-only hymns.", ShowCheckBox = true },
				nodeWarnBeforeDeletingServices = new TreeNode { Text = "Warn me before deleting a service.", ShowCheckBox = true },
				nodeWarnBeforeDeletingServiceElements = new TreeNode { Text = "Warn me before deleting service elements.", ShowCheckBox = true },
				nodeWarnBeforeReplacingLiturgies = new TreeNode { Text = "Warn me before replacing an order of service.", ShowCheckBox = true },
				nodeWarnBeforeExportingToDocx = new TreeNode { Text = "Warn me about Word 2007's bookfold problem.", ShowCheckBox = true } })
				tree.Nodes.Add(node);
		}

		#endregion

		#region Methods

		public string Header
		{
			get { return "Advanced"; }
		}

		public void DisplayProperties()
		{
            nodeWarnBeforeDeletingServices.IsChecked = LANROTOR.App.Preferences.WarnBeforeDeletingService;
			nodeWarnBeforeDeletingServiceElements.IsChecked = LANROTOR.App.Preferences.WarnBeforeDeletingServiceElement;
			nodeWarnBeforeExportingTitleOfElectronicOnlyHymns.IsChecked = LANROTOR.App.Preferences.WarnBeforeExportingTitleOfElectronicOnlyHymns;
			nodeWarnBeforeReplacingLiturgies.IsChecked = LANROTOR.App.Preferences.WarnBeforeReplacingLiturgy;
			nodeWarnBeforeExportingToDocx.IsChecked = LANROTOR.App.Preferences.WarnBeforeExportingToDocx;
            // The sliders hold the DPI limits between DisplayProperties and SaveProperties, so any
            // range limit the sliders apply also shapes what is saved.
            sliderBulletinDPI.Value = LANROTOR.App.Preferences.BulletinMaxDPI;
            sliderSlideDPI.Value = LANROTOR.App.Preferences.SlideMaxDPI;
		}

        public void RevertProperties()
        {
        
        }

		public void SaveProperties()
		{
            // Each value goes straight to its preference, without the BeginChanges and
            // CommitChanges pair the proxy page wraps around its writes.
            LANROTOR.App.Preferences.WarnBeforeDeletingService = nodeWarnBeforeDeletingServices.IsChecked;
			LANROTOR.App.Preferences.WarnBeforeDeletingServiceElement = nodeWarnBeforeDeletingServiceElements.IsChecked;
			LANROTOR.App.Preferences.WarnBeforeExportingTitleOfElectronicOnlyHymns = nodeWarnBeforeExportingTitleOfElectronicOnlyHymns.IsChecked;
			LANROTOR.App.Preferences.WarnBeforeReplacingLiturgy = nodeWarnBeforeReplacingLiturgies.IsChecked;
			LANROTOR.App.Preferences.WarnBeforeExportingToDocx = nodeWarnBeforeExportingToDocx.IsChecked;

            LANROTOR.App.Preferences.BulletinMaxDPI = sliderBulletinDPI.Value;
            LANROTOR.App.Preferences.SlideMaxDPI = sliderSlideDPI.Value;
		}

		#endregion

		#region Property Change Methods

		/// <summary>
		/// Validates the control.
		/// </summary>
		protected override void OnValidateControl(CancelEventArgs e)
		{
			base.OnValidateControl(e);
		}

		#endregion
	}
}
