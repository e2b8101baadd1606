using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// Shows a label and a running bar while a method runs on its own (STA) thread, so the method
	/// may show message boxes and dialogs of its own. An exception thrown by the method is thrown
	/// again, wrapped in a HandoffException, once the dialog has closed.
	/// </summary>
	public class WaitingDialog : WindowBase
	{
		private readonly WaitingDialogEventHandler method;
		private readonly object argument;
		private object result;
		private Exception error;
		private bool finished;

		private WaitingDialog(string label, WaitingDialogEventHandler method, bool canCancel, object argument)
		{
			this.method = method;
			this.argument = argument;
			this.ActionOnClose = ActionOnClose.PromptToSave;
			this.Width = 360;
			this.SizeToContent = SizeToContent.Height;
			this.ResizeMode = ResizeMode.NoResize;

			var panel = new StackPanel { Margin = new Thickness(10) };
			panel.Children.Add(new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
			panel.Children.Add(new ProgressBar { Height = 18, IsIndeterminate = true });
			if (canCancel)
			{
				var btnCancel = new Button { Content = "Cancel", MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
				btnCancel.Click += (sender, e) => { finished = true; DialogResult = false; };
				panel.Children.Add(btnCancel);
			}
			this.Content = panel;
			this.Loaded += (sender, e) => Start();
		}

		/// <summary>
		/// Runs method(argument) under the dialog and returns its result. With canCancel, a
		/// Cancel button closes the dialog at once and gives null; the method is left to end on its
		/// own.
		/// </summary>
		public static object Show(string label, WaitingDialogEventHandler method, bool canCancel, object argument)
		{
			var dialog = new WaitingDialog(label, method, canCancel, argument);
			dialog.ShowDialog();
			if (dialog.error != null)
			{
				throw new HandoffException(dialog.error);
			}
			return dialog.result;
		}

		private void Start()
		{
			var thread = new Thread(() =>
			{
				object value = null;
				Exception ex = null;
				try
				{
					value = method(argument);
				}
				catch (Exception x)
				{
					ex = x;
				}
				Dispatcher.BeginInvoke(new Action(() =>
				{
					if (finished) return;
					finished = true;
					result = value;
					error = ex;
					DialogResult = ex == null;
				}));
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// The window closes only when the method has ended or was cancelled.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (!finished)
			{
				e.Cancel = true;
				return;
			}
			base.OnClosing(e);
		}
	}
}
