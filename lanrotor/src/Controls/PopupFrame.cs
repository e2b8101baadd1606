using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RENVATRA.Controls;

namespace LANROTOR.Controls
{
	/// <summary>
	/// A dialog shown inside the main window's popup layer instead of in a window of its own. The
	/// frame draws a border round its content and two buttons under it (btnOne "OK" and btnTwo
	/// "Cancel", which subclasses relabel or hide once the template is applied). Accepting raises
	/// Accepted and rejecting raises Rejected; the layer that shows the popup handles both by
	/// closing it and completing or cancelling the caller's callback.
	/// </summary>
	public class PopupFrame : FlashControlBase
	{
		protected Button btnOne;
		protected Button btnTwo;

		public PopupFrame()
		{
			this.Template = CreateTemplate();
			this.HorizontalAlignment = HorizontalAlignment.Center;
			this.VerticalAlignment = VerticalAlignment.Center;
			this.MinWidth = 320;
		}

		/// <summary>
		/// Raised by Accept, after the subclass has stored its values.
		/// </summary>
		public event PopupEventHandler Accepted;

		/// <summary>
		/// Raised by Reject.
		/// </summary>
		public event PopupEventHandler Rejected;

		public override void OnApplyTemplate()
		{
			if (this.btnOne != null)
				this.btnOne.Click -= btnOne_Click;
			if (this.btnTwo != null)
				this.btnTwo.Click -= btnTwo_Click;

			base.OnApplyTemplate();

			this.btnOne = this.GetTemplateChild("btnOne") as Button;
			this.btnTwo = this.GetTemplateChild("btnTwo") as Button;
			if (this.btnOne != null)
				this.btnOne.Click += btnOne_Click;
			if (this.btnTwo != null)
				this.btnTwo.Click += btnTwo_Click;
		}

		protected virtual void Accept()
		{
			PopupEventHandler h = this.Accepted;
			if (h != null)
				h(this);
		}

		protected virtual void Reject()
		{
			PopupEventHandler h = this.Rejected;
			if (h != null)
				h(this);
		}

		/// <summary>
		/// The first button accepts, but only when the popup's values pass validation.
		/// </summary>
		protected virtual void OnButtonOneClicked(RoutedEventArgs e)
		{
			if (this.ValidateControl())
				this.Accept();
		}

		/// <summary>
		/// The second button rejects.
		/// </summary>
		protected virtual void OnButtonTwoClicked(RoutedEventArgs e)
		{
			this.Reject();
		}

		private void btnOne_Click(object sender, RoutedEventArgs e)
		{
			this.OnButtonOneClicked(e);
		}

		private void btnTwo_Click(object sender, RoutedEventArgs e)
		{
			this.OnButtonTwoClicked(e);
		}

		/// <summary>
		/// Border (content over a flash line over the button row).
		/// </summary>
		private static ControlTemplate CreateTemplate()
		{
			FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
			border.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(0x7C, 0x98, 0xE0)));
			border.SetValue(Border.BorderThicknessProperty, new Thickness(2));
			border.SetValue(Border.CornerRadiusProperty, new CornerRadius(10));
			border.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0xD8, 0xE0, 0xF5)));
			border.SetValue(Border.PaddingProperty, new Thickness(8));

			FrameworkElementFactory dock = new FrameworkElementFactory(typeof(DockPanel));
			border.AppendChild(dock);

			FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(StackPanel));
			buttons.SetValue(DockPanel.DockProperty, Dock.Bottom);
			buttons.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			buttons.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
			buttons.AppendChild(CreateButton("btnOne", "OK", true, false));
			buttons.AppendChild(CreateButton("btnTwo", "Cancel", false, true));
			dock.AppendChild(buttons);

			FrameworkElementFactory flash = new FrameworkElementFactory(typeof(TextBlock));
			flash.Name = "PART_Flash";
			flash.SetValue(DockPanel.DockProperty, Dock.Bottom);
			flash.SetValue(TextBlock.ForegroundProperty, Brushes.DarkRed);
			flash.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
			flash.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
			dock.AppendChild(flash);

			dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

			ControlTemplate template = new ControlTemplate(typeof(PopupFrame));
			template.VisualTree = border;
			return template;
		}

		private static FrameworkElementFactory CreateButton(string name, string content, bool isDefault, bool isCancel)
		{
			FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
			button.Name = name;
			button.SetValue(ContentControl.ContentProperty, content);
			button.SetValue(Button.IsDefaultProperty, isDefault);
			button.SetValue(Button.IsCancelProperty, isCancel);
			button.SetValue(FrameworkElement.MinWidthProperty, 75.0);
			button.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 8, 0, 0));
			return button;
		}
	}
}
