/*
 * Restores a window's placement from the application ini file when the window loads and writes it
 * back when it closes, keyed by a section name that defaults to "AppWindow". A maximized window
 * records only its state. A normal window records its state and a comma-separated rectangle in
 * invariant culture. A minimized window writes nothing, so its previous record stays. Loading is
 * skipped when the section name is null or no location has been stored yet.
 */
using System.Windows;
using RENVATRA.IO;
using System;
using System.Globalization;

namespace RENVATRA.Dialogs
{
	public class PersistentWindowBase : WindowBase
	{
		/// <summary>
		/// Captured at construction, so a later SetIniFileName does not move an already-built
		/// window to the new ini.
		/// </summary>
		private IniFile ini = AppUtilities.AppIni;
		private string persistentWindowName;

		public PersistentWindowBase()
			: this("AppWindow")
		{
		}

		public PersistentWindowBase(string persistentWindowName)
			: base()
		{
			Loaded += PersistentWindowBase_Loaded;
			this.persistentWindowName = persistentWindowName;
		}

		public string PersistentWindowName
		{
			get { return persistentWindowName; }
			set { persistentWindowName = value; }
		}

		private void PersistentWindowBase_Loaded(object sender, RoutedEventArgs e)
		{
			LoadLocation();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			SaveLocation();
		}

		private void LoadLocation()
		{
			if (persistentWindowName == null) return;

			// Without a stored WindowLocation, the window keeps its own startup placement.
			if (!ini.Contains(persistentWindowName, "WindowLocation")) return;

			WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;

			WindowState state = ini.GetEnum<WindowState>(persistentWindowName, "WindowState", WindowState.Normal);

			if (state == WindowState.Maximized)
			{
				WindowState = WindowState.Maximized;
				// A maximized restore skips the rectangle, so the one stored at the last normal
				// close is not applied.
				return;
			}
			
			WindowState = WindowState.Normal;

			Rect rect = PreLoadRect(ini[persistentWindowName, "WindowLocation"]);
			// A record that is not four numbers keeps the window's default placement.
			if (rect.IsEmpty) return;
			Left = rect.Left;
			Top = rect.Top;
			Width = rect.Width;
			Height = rect.Height;
		}

		private void SaveLocation()
		{
			if (persistentWindowName == null) return;

			if (WindowState == WindowState.Maximized)
			{
				ini[persistentWindowName, "WindowState"] = "Maximized";
				return;
			}

			if (WindowState == WindowState.Normal)
			{
				var rect = new Rect(Left, Top, Width, Height);
				ini[persistentWindowName, "WindowState"] = "Normal";
				ini[persistentWindowName, "WindowLocation"] = PreSaveRect(rect);
			}
		}

		private Rect PreLoadRect(string value)
		{
			// For example, "10,20,800,600" gives a rectangle at (10,20) sized 800 by 600. A part
			// that fails to parse becomes 0.
			string[] values = value.Split(new char[] { ',' });
			double[] elements = new double[values.Length];

			double element;
			for (int i = 0; i < values.Length; i++)
			{
				if (double.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out element))
				{
					elements[i] = element;
				}
				else
				{
					elements[i] = 0;
				}
			}

			if (elements.Length == 4)
			{
				return new Rect(elements[0], elements[1], elements[2], elements[3]);
			}

			return Rect.Empty;
		}

		private string PreSaveRect(Rect rect)
		{
			// Invariant culture keeps '.' as the decimal point, so the commas split cleanly and
			// PreLoadRect reads the same numbers back in any locale.
			return
				rect.X.ToString(CultureInfo.InvariantCulture) + "," +
				rect.Y.ToString(CultureInfo.InvariantCulture) + "," +
				rect.Width.ToString(CultureInfo.InvariantCulture) + "," +
				rect.Height.ToString(CultureInfo.InvariantCulture);
		}
	}
}
