using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Controls;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// Runs the DoWork handlers on a background worker while it shows their progress: a label,
	/// a bar, an optional second bar and a log. The handlers report through ProgressedMethodArgs.
	/// ShowDialog returns true when the work ran to its end, false when the user cancelled it or
	/// the work set its result false; an exception thrown by the work is thrown again, wrapped in
	/// a HandoffException, once the dialog has closed.
	/// </summary>
	public class ProgressDialog : WindowBase
	{
		private readonly BackgroundWorker worker = new BackgroundWorker();
		private readonly bool canCancel;
		private readonly TextBlock textLabel = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
		private readonly ProgressBar progress1 = new ProgressBar { Height = 18, Maximum = 100 };
		private readonly ProgressBar progress2 = new ProgressBar { Height = 18, Maximum = 100, Margin = new Thickness(0, 6, 0, 0) };
		private readonly TextBox textLog = new TextBox { IsReadOnly = true, Height = 120, Margin = new Thickness(0, 6, 0, 0), VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Visibility = Visibility.Collapsed };
		private readonly Button btnCancel = new Button { Content = "Cancel", MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
		private double maximum = 100;
		private double maximum2 = 100;
		private bool isIndeterminate;
		private object argument;
		private object result;
		private Exception error;

		public event ProgressedMethod DoWork;

		public ProgressDialog() : this(false) { }

		public ProgressDialog(bool canCancel) : this(canCancel, false, false) { }

		/// <summary>
		/// canCancel shows a Cancel button; showValue2 shows the second bar from the start;
		/// isIndeterminate starts the first bar as a running bar with no value.
		/// </summary>
		public ProgressDialog(bool canCancel, bool showValue2, bool isIndeterminate)
		{
			this.canCancel = canCancel;
			this.isIndeterminate = isIndeterminate;
			this.ActionOnClose = ActionOnClose.PromptToSave;
			this.Width = 400;
			this.SizeToContent = SizeToContent.Height;
			this.ResizeMode = ResizeMode.NoResize;

			progress1.IsIndeterminate = isIndeterminate;
			progress2.Visibility = showValue2 ? Visibility.Visible : Visibility.Collapsed;
			btnCancel.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;
			btnCancel.Click += (sender, e) => Cancel();

			var panel = new StackPanel { Margin = new Thickness(10) };
			panel.Children.Add(textLabel);
			panel.Children.Add(progress1);
			panel.Children.Add(progress2);
			panel.Children.Add(textLog);
			panel.Children.Add(btnCancel);
			this.Content = panel;

			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = canCancel;
			worker.DoWork += worker_DoWork;
			worker.ProgressChanged += worker_ProgressChanged;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;
			this.Loaded += (sender, e) => worker.RunWorkerAsync();
		}

		public string Label
		{
			get { return textLabel.Text; }
			set { textLabel.Text = value; }
		}

		/// <summary>
		/// The maximum the first bar starts with; the work may change it through its args.
		/// </summary>
		public double Maximum
		{
			get { return maximum; }
			set { maximum = value; }
		}

		public double Maximum2
		{
			get { return maximum2; }
			set { maximum2 = value; }
		}

		/// <summary>
		/// What the work put in ProgressedMethodArgs.Result.
		/// </summary>
		public object Result
		{
			get { return result; }
		}

		public new bool? ShowDialog()
		{
			return ShowDialog(null);
		}

		/// <summary>
		/// Shows the dialog and runs the work with the argument (ProgressedMethodArgs.Argument).
		/// </summary>
		public bool? ShowDialog(object argument)
		{
			this.argument = argument;
			bool? dialogResult = base.ShowDialog();
			if (error != null)
			{
				throw new HandoffException(error);
			}
			return dialogResult;
		}

		/// <summary>
		/// Asks the work to stop; it sees UserCancelled and returns.
		/// </summary>
		public void Cancel()
		{
			if (canCancel && worker.IsBusy)
			{
				btnCancel.IsEnabled = false;
				worker.CancelAsync();
			}
		}

		/// <summary>
		/// The window stays open while the work runs; closing it then asks the work to stop.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (worker.IsBusy)
			{
				e.Cancel = true;
				Cancel();
				return;
			}
			base.OnClosing(e);
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			var args = new ProgressedMethodArgs(worker, argument, maximum, maximum2, Dispatcher.Invoke(() => Label), isIndeterminate);
			DoWork?.Invoke(this, args);
			result = args.Result;
			e.Cancel = args.UserCancelled;
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressReport report = e.UserState as ProgressReport;
			if (report == null) return;

			if (report.useLabel1) textLabel.Text = report.Label;
			if (report.useValue1) progress1.Value = report.Value1;
			if (report.useValue2) progress2.Value = report.Value2;
			if (report.useShowValue2) progress2.Visibility = report.ShowValue2 ? Visibility.Visible : Visibility.Collapsed;
			if (report.useIsIndeterminate) progress1.IsIndeterminate = report.IsIndeterminate;
			if (report.useLog)
			{
				textLog.Visibility = Visibility.Visible;
				textLog.Text = report.Log;
				textLog.ScrollToEnd();
			}
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			error = e.Error;
			this.DialogResult = e.Error == null && !e.Cancelled && (result as bool?) != false;
		}
	}
}
