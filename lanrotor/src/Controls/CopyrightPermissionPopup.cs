using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Shown when an export uses copyrighted content that no licence of the user covers: one form
	/// per package and copyright, where the user states the permission held. The popup accepts
	/// only when every copyright has a permission (a licence or another permission); the
	/// permissions are then stored with the exporting content, and the export goes on.
	/// </summary>
	public class CopyrightPermissionPopup : PopupFrame
	{
		private readonly StackPanel panelForms;
		private ICopyrightProvider copyrightProvider;

		public CopyrightPermissionPopup()
		{
			StackPanel panel = new StackPanel() { Margin = new Thickness(8), MaxWidth = 560 };
			panel.Children.Add(new TextBlock() {
				Text = "The following resources are protected by copyright. For each one, state the permission you hold to reproduce it.",
				TextWrapping = TextWrapping.Wrap,
				Margin = new Thickness(0, 0, 0, 8)
			});
			this.panelForms = new StackPanel();
			panel.Children.Add(new ScrollViewer() {
				Content = this.panelForms,
				MaxHeight = 400,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto
			});
			this.Content = panel;
		}

		public void Initialize(ICopyrightProvider copyrightProvider, UsedContentPackageCollection usedPackages)
		{
			this.copyrightProvider = copyrightProvider;
			this.panelForms.Children.Clear();
			foreach (UsedContentPackage package in usedPackages)
			{
				foreach (Copyright copyright in package.UsedCopyrights)
				{
					PackageCopyrightPermissionForm form = new PackageCopyrightPermissionForm(package, copyright);
					form.Margin = new Thickness(0, 0, 0, 12);
					Permission permission = copyrightProvider.Permissions.Contains(copyright) ? copyrightProvider.Permissions[copyright] : null;
					if (permission != null)
					{
						form.PermissionType = permission.PermissionType;
						form.LicenseName = permission.LicenseName;
						form.LicenseNumber = permission.LicenseNumber;
					}
					else
					{
						form.PermissionType = PermissionType.None;
					}
					this.panelForms.Children.Add(form);
				}
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			btnOne.Content = "Continue";
		}

		protected override void OnValidateControl(CancelEventArgs e)
		{
			foreach (PackageCopyrightPermissionForm form in this.panelForms.Children)
			{
				if (form.PermissionType == PermissionType.None)
				{
					this.Flash = "State the permission you hold for each copyright, or cancel.";
					this.FlashControl(form);
					e.Cancel = true;
					return;
				}
			}
			base.OnValidateControl(e);
		}

		/// <summary>
		/// Stores each form's permission with the content, replacing an earlier one for the same
		/// copyright.
		/// </summary>
		protected override void Accept()
		{
			PermissionCollection permissions = this.copyrightProvider.Permissions;
			foreach (PackageCopyrightPermissionForm form in this.panelForms.Children)
			{
				Permission permission = permissions.Contains(form.Copyright) ? permissions[form.Copyright] : null;
				if (permission == null)
				{
					permission = new Permission(form.Copyright);
					permissions.Add(permission);
				}
				permission.PermissionType = form.PermissionType;
				permission.LicenseName = form.LicenseName;
				permission.LicenseNumber = form.LicenseNumber;
			}
			base.Accept();
		}
	}
}
