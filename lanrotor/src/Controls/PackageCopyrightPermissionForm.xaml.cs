namespace LANROTOR.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using LANROTOR.Data;

	/// <summary>
	/// Interaction logic for PackageCopyrightPermissionForm.xaml.
	/// </summary>
	public partial class PackageCopyrightPermissionForm : Grid
	{
		private UsedContentPackage package;
		private Copyright copyright;

		public PackageCopyrightPermissionForm( UsedContentPackage package, Copyright copyright )
		{
			this.InitializeComponent();

			this.package = package;
			this.copyright = copyright;

			this.runContent.Text = this.copyright.GetPrefix( this.package.SelectedStanzas, ", ", " and " );
			this.runResource.Text = this.package.ToString();

			CopyrightHolder copyrightHolder = this.copyright.CopyrightHolder;
			this.runCopyrightHolder.Text = copyrightHolder.Name;
			// Only the holder's first contact is shown, so the holder needs at least one contact.
			this.runAddress.Text = copyrightHolder.contacts[0].Address;
			this.runPhoneNumber.Text = copyrightHolder.contacts[0].Phone;
			this.runEmail.Text = copyrightHolder.contacts[0].Email;
		}

		public Copyright Copyright
		{
			get { return this.copyright; }
		}

		public UsedContentPackage Package
		{
			get { return this.package; }
		}

		public PermissionType PermissionType
		{
			get
			{
				// IsChecked is a nullable bool, so comparing it with true treats both unchecked
				// and indeterminate as not selected. If neither License nor Other is checked, the
				// result is None.
				if( this.radioPermissionLicense.IsChecked == true) {
					return PermissionType.License;
				}
				else if( this.radioPermissionOther.IsChecked == true ) {
					return PermissionType.Individual;
				}
				return PermissionType.None;
			}
			set
			{
				// Any value other than License or Individual, including None, checks the None
				// radio button.
				switch( value ) {
					case PermissionType.License:
						this.radioPermissionLicense.IsChecked = true;
						break;
					case PermissionType.Individual:
						this.radioPermissionOther.IsChecked = true;
						break;
					default:
						this.radioPermissionNone.IsChecked = true;
						break;
				}
			}
		}

		public string LicenseName
		{
			get { return this.comboLicense.Text; }
			set { this.comboLicense.Text = value; }
		}

		public string LicenseNumber
		{
			get { return this.textLicenseNumber.Text; }
			set { this.textLicenseNumber.SetText( value ); }
		}
	}
}
