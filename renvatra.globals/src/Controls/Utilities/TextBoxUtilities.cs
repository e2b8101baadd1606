using System.Windows.Input;

namespace RENVATRA.Controls.Utilities
{
	/// <summary>
	/// Input filters for text boxes that take numbers: hook them to PreviewTextInput and
	/// PreviewKeyDown.
	/// </summary>
	public static class TextBoxUtilities
	{
		/// <summary>
		/// Lets only digits through; any other typed text is swallowed.
		/// </summary>
		public static void PreviewTextInput_CoerceNumerical(object sender, TextCompositionEventArgs e)
		{
			foreach (char c in e.Text)
			{
				if (!char.IsDigit(c))
				{
					e.Handled = true;
					return;
				}
			}
		}

		/// <summary>
		/// Swallows the space bar, which PreviewTextInput does not see.
		/// </summary>
		public static void PreviewKeyDown_ProhibitSpaces(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space)
				e.Handled = true;
		}
	}
}
