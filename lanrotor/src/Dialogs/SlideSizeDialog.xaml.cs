/*
 * Edits a SlideSettings object's page size and margins. The constructor copies each value into an
 * up-down control as a decimal. Accepting converts them back to doubles and writes new Size and
 * Thickness values into the same settings instance, so it changes only on accept.
 */
using System.Windows;
using System.Windows.Media.Effects;

using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Dialogs;
using RENVATRA.Documents;

using LANROTOR.Data;

using RENVATRA.IO;

namespace LANROTOR.Dialogs
{
	public partial class SlideSizeDialog : DialogBase
	{
		private SlideSettings settings;

		public SlideSizeDialog(SlideSettings settings)
		{
			this.InitializeComponent();
			this.settings = settings;
			this.udWidth.Value = (decimal) settings.Size.Width;
			this.udHeight.Value = (decimal) settings.Size.Height;
			this.udLeft.Value = (decimal) settings.Margins.Left;
			this.udTop.Value = (decimal) settings.Margins.Top;
			this.udRight.Value = (decimal) settings.Margins.Right;
			this.udBottom.Value = (decimal) settings.Margins.Bottom;
		}

		protected override void OnAccept()
		{
			base.OnAccept();
			// Whole new Size and Thickness values are assigned because both are structs reached
			// through properties, and their fields cannot be set in place.
			this.settings.Size = new Size((double) this.udWidth.Value, (double) this.udHeight.Value);
			this.settings.Margins = new Thickness((double) this.udLeft.Value, (double) this.udTop.Value, (double) this.udRight.Value, (double) this.udBottom.Value);
		}
	}
}
