using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace RENVATRA.Controls
{
	/// <summary>
	/// Shows one month ("March 2026") between a back and a forward button. It starts on the
	/// current month; CurrentStateChanged announces the month shown each time the browser is loaded
	/// and on each change of month.
	/// </summary>
	public class MonthBrowser : UserControl
	{
		private readonly TextBlock textMonth = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.Bold };
		private DateTime date;

		public MonthBrowser()
		{
			var btnPrevious = new Button { Content = "<", MinWidth = 24 };
			var btnNext = new Button { Content = ">", MinWidth = 24 };
			btnPrevious.Click += (sender, e) => SetMonth(date.AddMonths(-1));
			btnNext.Click += (sender, e) => SetMonth(date.AddMonths(1));

			var panel = new DockPanel { LastChildFill = true };
			DockPanel.SetDock(btnPrevious, Dock.Left);
			DockPanel.SetDock(btnNext, Dock.Right);
			panel.Children.Add(btnPrevious);
			panel.Children.Add(btnNext);
			panel.Children.Add(textMonth);
			this.Content = panel;

			DateTime today = DateTime.Today;
			date = new DateTime(today.Year, today.Month, 1);
			textMonth.Text = date.ToString("MMMM yyyy", CultureInfo.CurrentCulture);
			this.Loaded += (sender, e) => OnCurrentStateChanged(EventArgs.Empty);
		}

		public event EventHandler CurrentStateChanged;

		/// <summary>
		/// The first day of the month shown.
		/// </summary>
		public DateTime Date
		{
			get { return date; }
		}

		public int Month
		{
			get { return date.Month; }
		}

		public int Year
		{
			get { return date.Year; }
		}

		/// <summary>
		/// Shows the month of the given date; nothing is raised when that month is already shown.
		/// </summary>
		public void SetMonth(DateTime value)
		{
			DateTime first = new DateTime(value.Year, value.Month, 1);
			if (first == date)
				return;

			date = first;
			textMonth.Text = date.ToString("MMMM yyyy", CultureInfo.CurrentCulture);
			OnCurrentStateChanged(EventArgs.Empty);
		}

		protected virtual void OnCurrentStateChanged(EventArgs e)
		{
			if (CurrentStateChanged != null)
				CurrentStateChanged(this, e);
		}
	}
}
