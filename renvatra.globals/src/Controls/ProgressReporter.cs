using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RENVATRA.Dialogs;

namespace RENVATRA.Controls
{
	/// <summary>
	/// Shows the progress of work that runs on a background worker inside a window, as
	/// ProgressDialog does in a dialog of its own: a label and a bar. RunAsync starts the DoWork
	/// handlers with an argument; WorkCompleted is raised on the window's thread when they are
	/// done. An exception thrown by the work is written to the log.
	/// </summary>
	public class ProgressReporter : UserControl
	{
		private readonly TextBlock textLabel = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
		private readonly ProgressBar progress1 = new ProgressBar { Height = 18, Maximum = 100 };
		private BackgroundWorker worker;

		public event ProgressedMethod DoWork;
		public event EventHandler WorkCompleted;

		public ProgressReporter()
		{
			var panel = new StackPanel();
			panel.Children.Add(textLabel);
			panel.Children.Add(progress1);
			this.Content = panel;
		}

		/// <summary>
		/// Runs the DoWork handlers on a new worker with the argument (ProgressedMethodArgs.Argument).
		/// </summary>
		public void RunAsync(object argument)
		{
			textLabel.Text = "";
			progress1.Value = 0;
			progress1.IsIndeterminate = false;

			worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			worker.DoWork += worker_DoWork;
			worker.ProgressChanged += worker_ProgressChanged;
			worker.RunWorkerCompleted += worker_RunWorkerCompleted;
			worker.RunWorkerAsync(argument);
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			var args = new ProgressedMethodArgs((BackgroundWorker)sender, e.Argument, 100, 100, "", false);
			DoWork?.Invoke(this, args);
		}

		private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressReport report = e.UserState as ProgressReport;
			if (report == null) return;

			if (report.useLabel1) textLabel.Text = report.Label;
			if (report.useValue1) progress1.Value = report.Value1;
			if (report.useIsIndeterminate) progress1.IsIndeterminate = report.IsIndeterminate;
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				AppUtilities.AppLog.WriteLine("RENVATRA.Controls.ProgressReporter: " + e.Error.Message);
				AppUtilities.AppLog.WriteLine(e.Error.GetCallStack().WithoutOverloads);
			}
			WorkCompleted?.Invoke(this, EventArgs.Empty);
		}
	}
}
