/*
 * Asks whether an imported item should replace an existing match, using the given type name in
 * every text and showing both previews. It then exposes the choice and whether to apply it to all
 * remaining conflicts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// Interaction logic for ReplaceDataDialog.xaml
	/// </summary>
	public partial class ReplaceDataDialog : DialogBase
	{
		private ReplaceDataResult result;

		public ReplaceDataDialog(string type, object previewNew, object previewOld)
		{
			InitializeComponent();

			Title = runMessageTitle.Text = String.Format("Replace {0}", type);
			runMessage.Text = String.Format("An imported {0} matches one that already exists", type);
			runReplaceMessage.Text = String.Format("Replace the existing {0} with the one being imported", type);
			runSkipMessage.Text = String.Format("Keep the existing {0} and do not import the new one", type);

			placeholderNew.Content = previewNew;
			placeholderOld.Content = previewOld;
		}

		private void btnReplace_Click(object sender, RoutedEventArgs e)
		{
			result = ReplaceDataResult.Replace;
			// Setting DialogResult closes the dialog. Closing it any other way leaves result at
			// its default value.
			DialogResult = true;
		}

		private void btnSkip_Click(object sender, RoutedEventArgs e)
		{
			result = ReplaceDataResult.Skip;
			DialogResult = true;
		}

		public ReplaceDataResult Result { get { return result; } }
		public bool OverwriteConflict { get { return result == ReplaceDataResult.Replace; } }
		/// <summary>
		/// An indeterminate (null) checkbox counts as unchecked.
		/// </summary>
		public bool DoTheSameForAll { get { return checkDoTheSame.IsChecked.GetValueOrDefault() == true; } }
	}
}
