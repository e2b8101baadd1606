using System.Windows.Media;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// Lets the user pick a colour, starting on SelectedColor; the system colour dialog does the
	/// picking.
	/// </summary>
	public class ColorPickerDialog
	{
		public Color SelectedColor { get; set; }

		/// <summary>
		/// True when the user chose a colour (SelectedColor then holds it), false on cancel.
		/// </summary>
		public bool? ShowDialog()
		{
			using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
			{
				dialog.FullOpen = true;
				dialog.Color = System.Drawing.Color.FromArgb(SelectedColor.A, SelectedColor.R, SelectedColor.G, SelectedColor.B);
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return false;
				SelectedColor = Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
				return true;
			}
		}
	}
}
