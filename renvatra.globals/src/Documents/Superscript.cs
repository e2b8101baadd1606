/*
 * A Run whose font is shrunk to 80% and raised to superscript baseline once it is initialized.
 */
using System;
using System.Windows;

namespace RENVATRA.Documents
{
	public class Superscript : System.Windows.Documents.Run
	{
		#region Protected Methods

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			FontSize = FontSize * 0.8;
			BaselineAlignment = BaselineAlignment.Superscript;
		}

		#endregion
	}
}
