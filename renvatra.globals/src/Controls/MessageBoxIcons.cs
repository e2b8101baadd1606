/*
 * Exposes the standard Windows system icons as WPF bitmaps and maps message box image values onto
 * them for data binding. Each static property turns the matching System.Drawing system icon into a
 * BitmapSource through its native handle on first read. It keeps the result in a private static
 * field, so later reads return that same instance. MessageBoxImageConverter reads four of those
 * properties, which lets XAML bind a MessageBoxImage value straight to an image source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;


using System.IO.Packaging;
using System.Web;
using System.Web.Services;
using static RENVATRA.AppUtilities;

namespace RENVATRA.Controls
{
    /// <summary>
    /// Evaluates icon values and returns the corresponding icon.
    /// </summary>
	public static class MessageBoxIcons
	{
		/// <summary>
		/// Lazily filled caches, one per property below; each stays null until its property is
		/// first read and is not reset afterwards.
		/// </summary>
		static BitmapSource cachedApplication;
		static BitmapSource cachedAsterisk;
		static BitmapSource cachedError;
		static BitmapSource cachedExclamation;
		static BitmapSource cachedHand;
		static BitmapSource cachedInformation;
		static BitmapSource cachedQuestion;
		static BitmapSource cachedShield;
		static BitmapSource cachedWarning;
		static BitmapSource cachedWinLogo;

		public static BitmapSource Application
		{
			get
			{
				// Int32Rect.Empty copies the whole icon and FromEmptyOptions keeps its native
				// pixel size; every getter below repeats this same call shape with its own icon.
				if (cachedApplication == null)
					cachedApplication = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Application.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedApplication;
			}
		}

		public static BitmapSource Asterisk
		{
			get
			{
				if (cachedAsterisk == null)
					cachedAsterisk = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Asterisk.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedAsterisk;
			}
		}

		public static BitmapSource Error
		{
			get
			{
				if (cachedError == null)
					cachedError = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedError;
			}
		}

		public static BitmapSource Exclamation
		{
			get
			{
				if (cachedExclamation == null)
					cachedExclamation = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Exclamation.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedExclamation;
			}
		}

		public static BitmapSource Hand
		{
			get
			{
				if (cachedHand == null)
					cachedHand = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Hand.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedHand;
			}
		}

		public static BitmapSource Information
		{
			get
			{
				if (cachedInformation == null)
					cachedInformation = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedInformation;
			}
		}

		public static BitmapSource Question
		{
			get
			{
				if (cachedQuestion == null)
					cachedQuestion = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Question.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedQuestion;
			}
		}

		public static BitmapSource Shield
		{
			get
			{
				if (cachedShield == null)
					cachedShield = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Shield.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedShield;
			}
		}

		public static BitmapSource Warning
		{
			get
			{
				if (cachedWarning == null)
					cachedWarning = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedWarning;
			}
		}

		public static BitmapSource WinLogo
		{
			get
			{
				if (cachedWinLogo == null)
					cachedWinLogo = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.WinLogo.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

				return cachedWinLogo;
			}
		}
	}

	/// <summary>
	/// Converts values to one of the MessageBox/icons defined in this namespace:
	/// RENVATRA.Controls.MessageBoxIcons
	/// </summary>
	public class MessageBoxImageConverter : IValueConverter
	{
		/// <summary>
		/// Relies on the aliases in MessageBoxImage: Hand and Stop share the value of Error,
		/// Exclamation shares Warning and Asterisk shares Information, so those inputs reach the
		/// matching case below and get the Error, Warning or Information icon rather than the Hand,
		/// Exclamation or Asterisk one.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The binding must supply a MessageBoxImage; null or an unrelated boxed type makes
			// this unboxing cast throw.
			MessageBoxImage boxImage = (MessageBoxImage)value;

			switch (boxImage)
			{
				case MessageBoxImage.Error:
					return MessageBoxIcons.Error;

				case MessageBoxImage.Question:
					return MessageBoxIcons.Question;

				case MessageBoxImage.Warning:
					return MessageBoxIcons.Warning;

				case MessageBoxImage.Information:
					return MessageBoxIcons.Information;

				// MessageBoxImage.None and any undefined number give null, which leaves the bound
				// image empty.
				default:
					return null;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only: a bound icon cannot be turned back into a MessageBoxImage.
			throw new NotSupportedException();
		}
	}
}
