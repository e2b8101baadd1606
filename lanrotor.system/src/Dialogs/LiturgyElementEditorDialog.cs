using RENVATRA.Dialogs;
using LANROTOR.Data;
using System.Windows;

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// Interaction logic for LiturgyElementEditorDialog.xaml
	/// </summary>
	public partial class LiturgyElementEditorDialog : DialogBase
	{
		/// <summary>
		/// Gets or sets the allowed element types.
		/// </summary>
		/// <value>The allowed element types.</value>
		public LiturgyElementType[] AllowedElementTypes { get { return editor.AllowedElementTypes; } set { editor.AllowedElementTypes = value; } }

		/// <summary>
		/// Gets or sets whether the advanced section is shown.
		/// </summary>
		public bool ShowAdvancedOptions { get { return editor.ShowAdvancedOptions; } set { editor.ShowAdvancedOptions = value; } }

		/// <summary>
		/// Gets the liturgy element.
		/// </summary>
		public ILiturgyElement LiturgyElement { get { return editor.LiturgyElement; } }

		/// <summary>
		/// Called when [accept].
		/// </summary>
		protected override void OnAccept()
		{
			// The base handling runs first; the editor's changes are applied to the element only
			// afterwards.
			base.OnAccept();
			editor.ApplyEdits();
		}

		/// <summary>
		/// Called when [validate dialog].
		/// </summary>
		/// <param name="e">The <see cref="RENVATRA.Dialogs.ValidateDialogEventArgs"/> instance containing the event data.</param>
		protected override void OnValidateDialog(ValidateDialogEventArgs e)
		{
			base.OnValidateDialog(e);
			// A null DialogResult counts as cancel, so closing or cancelling skips validation and
			// always succeeds.
			if (!(e.DialogResult ?? false))
				return;

			// Only the editor's own validation can keep an accepted dialog open.
			if (!editor.ValidateControl())
				e.Cancel = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LiturgyElementEditorDialog"/> class.
		/// </summary>
		/// <param name="element">The element.</param>
		public LiturgyElementEditorDialog(ILiturgyElement element)
		{
			InitializeComponent();
			// The editor edits this element; the caller reads the result back through
			// LiturgyElement after accept.
			editor.LiturgyElement = element;
		}
	}
}
