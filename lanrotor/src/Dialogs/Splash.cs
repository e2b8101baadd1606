#region


using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MediaColor = System.Windows.Media.Color;
using System.Windows.Media;
using LANROTOR.HymnLicenseWebServices;
using RENVATRA.Controls;

#endregion

namespace LANROTOR.Dialogs
{
	/// <summary>
	/// A callback that is handed the Splash instance to work with.
	/// </summary>
	public delegate void SplashMethod(Splash splash);

	/// <summary>
	/// The startup window: once it is shown, the method runs on a worker thread and reports its
	/// progress through the label and the bar; the window closes itself when the method returns.
	/// An exception that escapes the method is kept in Exception for the caller of ShowDialog.
	/// </summary>
	public class Splash : Window, IProgress
	{
		private readonly SplashMethod method;
		private readonly TextBlock textLabel;
		private readonly ProgressBar progressBar;
		private string label = "";
		private double maximum = 1;
		private double value;
		private bool finished;

		public Splash(SplashMethod method)
		{
			this.method = method;
			this.Title = RENVATRA.AppUtilities.AppTitle;
			this.Width = 420;
			this.SizeToContent = SizeToContent.Height;
			this.WindowStyle = WindowStyle.None;
			this.ResizeMode = ResizeMode.NoResize;
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			this.ShowInTaskbar = false;
			this.Topmost = true;
			this.BorderBrush = new SolidColorBrush(MediaColor.FromRgb(0x7C, 0x98, 0xE0));
			this.BorderThickness = new Thickness(1);

			StackPanel panel = new StackPanel() { Margin = new Thickness(16) };
			panel.Children.Add(new TextBlock() {
				Text = this.Title,
				FontSize = 18,
				FontWeight = FontWeights.Bold,
				Margin = new Thickness(0, 0, 0, 12)
			});
			this.textLabel = new TextBlock() { Margin = new Thickness(0, 0, 0, 4) };
			panel.Children.Add(this.textLabel);
			this.progressBar = new ProgressBar() { Height = 16, Minimum = 0, Maximum = this.maximum };
			panel.Children.Add(this.progressBar);
			this.Content = panel;

			this.ContentRendered += Splash_ContentRendered;
		}

		/// <summary>
		/// Set by the method (or by the splash when the method throws); null when it ran through.
		/// </summary>
		public Exception Exception { get; set; }

		#region IProgress
		public string Label
		{
			get { return this.label; }
			set
			{
				this.label = value ?? "";
				string text = this.label;
				this.Dispatcher.BeginInvoke(new Action(() => this.textLabel.Text = text));
			}
		}

		public double Maximum
		{
			get { return this.maximum; }
			set
			{
				this.maximum = value;
				this.Dispatcher.BeginInvoke(new Action(() => this.progressBar.Maximum = value));
			}
		}

		/// <summary>
		/// Values past the maximum are shown as a full bar.
		/// </summary>
		public double Value
		{
			get { return this.value; }
			set
			{
				this.value = value;
				double shown = Math.Min(value, this.maximum);
				this.Dispatcher.BeginInvoke(new Action(() => this.progressBar.Value = shown));
			}
		}

		bool IProgress.IsVisible
		{
			get { return this.Dispatcher.CheckAccess() ? this.IsVisible : (bool)this.Dispatcher.Invoke(new Func<bool>(() => this.IsVisible)); }
			set
			{
				Visibility visibility = value ? Visibility.Visible : Visibility.Hidden;
				this.Dispatcher.BeginInvoke(new Action(() => this.Visibility = visibility));
			}
		}

		/// <summary>
		/// The splash offers no cancel button.
		/// </summary>
		public bool UserCancelled
		{
			get { return false; }
		}
		#endregion

		/// <summary>
		/// The method starts only after the window has drawn itself, so the user sees the splash
		/// while the modules load. Work the method marshals onto the dispatcher runs in the
		/// splash's modal loop.
		/// </summary>
		private void Splash_ContentRendered(object sender, EventArgs e)
		{
			this.ContentRendered -= Splash_ContentRendered;
			Thread worker = new Thread(Run);
			worker.Name = "Splash";
			worker.IsBackground = true;
			worker.SetApartmentState(ApartmentState.STA);
			worker.Start();
		}

		private void Run()
		{
			try
			{
				this.method(this);
			}
			catch (Exception ex)
			{
				this.Exception = ex;
			}
			finally
			{
				this.Dispatcher.BeginInvoke(new Action(() => {
					this.finished = true;
					this.Close();
				}));
			}
		}

		/// <summary>
		/// The splash closes itself when the method is done; until then it cannot be closed.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (!this.finished)
				e.Cancel = true;
			base.OnClosing(e);
		}
	}
}
