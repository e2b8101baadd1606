/*
 * Dialog that adds a new named content entry to a content package, asking for a name, a content
 * type and a format. The existing names are captured once, at construction, for the duplicate
 * check. OnValidateDialog blocks acceptance until the name is non-empty and unused and a real type
 * is chosen; only then does OnAccept build the ContentName and add it to the package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using RENVATRA.Dialogs;
using LANROTOR.Data;
using LANROTOR.Data.Formats;
using LANROTOR.Data.Packages;

namespace LANROTOR.Dialogs
{
	public partial class AddContentNameDialog : DialogBase
	{
		private IContentPackage package;
		private ICollection<ContentName> existingNames;
		private ContentName newName;
		private IModule owner;

		public AddContentNameDialog(IModule owner, IContentPackage package)
		{
			this.owner = owner;
			this.package = package;
			this.existingNames = package.QueryContentNames();
			InitializeComponent();
			// Title is not offered. The selection starts at ContentType.Empty, which validation
			// rejects until the user picks another type.
			this.comboType.ItemsSource = Globals.SystemModule.ContentTypes.RecordsAndDefaults.
				Where(type => type != ContentType.Title);
			this.comboType.SelectedItem = ContentType.Empty;
			this.textName.Focus();
		}

		public ContentName NewContentName { get { return newName; } }

		protected override void OnAccept()
		{
			base.OnAccept();
			String name = this.textName.Text;
			ContentType type = this.comboType.SelectedItem as ContentType;
			IContentFormat format = (IContentFormat)this.comboFormat.SelectedItem;
			newName = new ContentName(type, format, name);
			package.AddContent(newName);
		}

		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			base.OnValidateDialog(e);
			// Checks run only when the dialog is being accepted; cancelling skips them.
			if (e.DialogResult != true)
				return;
			String name = this.textName.Text;
			ContentType type = this.comboType.SelectedItem as ContentType;
			IContentFormat format = (IContentFormat)this.comboFormat.SelectedItem;
			if (name.Length == 0)
			{
				Flash = "What would you like to call the new content?";
				FlashControl(this.textName);
				e.Cancel = true;
				return;
			}
			bool isDuplicateName = false;
			// Exact, case-sensitive match against the names captured when the dialog opened.
			foreach (var iname in existingNames)
			{
				if (iname.Name.Equals(name))
				{
					isDuplicateName = true;
					break;
				}
			}
			if (isDuplicateName)
			{
				Flash = "This item already has content with the name \"" + name + "\".";
				FlashControl(this.textName);
				e.Cancel = true;
				return;
			}
			if (type == null || type == ContentType.Empty)
			{
				Flash = "What type of content do you want to add?";
				FlashControl(this.comboType);
				e.Cancel = true;
				return;
			}
		}

		private void comboType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ContentType type = this.comboType.SelectedItem as ContentType;
			if (type != null)
			{
				image.Source = ContentTypeImage.GetImage(type);
				comboFormat.ItemsSource = type.supportedFormats;
				comboFormat.SelectedIndex = 0;
				comboFormat.IsEnabled = comboFormat.Items.Count > 0;
				textName.Text = type.Name;
			}
		}
	}
}
