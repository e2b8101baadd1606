/*
 * Shows the Win32 open and save file dialogs through GetOpenFileName and GetSaveFileName. One
 * OPENFILENAME struct is kept for the object's lifetime, so the title, default extension, initial
 * directory and filter index carry over between calls. ShowOpen and ShowSave fill the struct, copy
 * FileName into a fixed-size buffer, run the native call, and read back the chosen path. They then
 * store its directory in the application INI file and may append an extension from the selected
 * filter. Open and the callback overloads of ShowSave wrap these calls in a retry loop. That loop
 * shows error boxes and reopens the dialog until the work finishes or the user cancels. The static
 * helpers use Open to pick and load an image or MIDI bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using RENVATRA.Imaging;

namespace RENVATRA.Dialogs
{
	/// <summary>
	/// Wraps Win32 Common Dialog.
	/// </summary>
	public sealed class CommonDialog
	{
		#region Private Data

		/// <summary>
		/// Holds the preset name before a dialog is shown and the chosen path afterwards.
		/// </summary>
		private string fileName = "";
        /// <summary>
        /// Shared with the native call by ref; the properties read and write its fields directly.
        /// </summary>
        private OPENFILENAME ofn = new OPENFILENAME();
		/// <summary>
		/// Size of the path buffer. FileName must not be longer than this when a dialog is shown,
		/// or CopyTo throws.
		/// </summary>
		private const int MAX_FILE = 512;
		private const int MAX_TITLE = 100;
		private FilterEntryCollection filter = new FilterEntryCollection();

		#endregion
		#region Constructor

		public CommonDialog() { }

		#endregion

		#region Accessor Methods

		/// <summary>
		/// Gets or sets the default file extension.
		/// </summary>
		public string DefaultExtension
		{
			get { return ofn.lpstrDefExt; }
			set { ofn.lpstrDefExt = value; }
		}

		/// <summary>
		/// Gets or sets the default directory.
		/// </summary>
		public string InitialDirectory
		{
			get { return ofn.lpstrInitialDir; }
			set { ofn.lpstrInitialDir = value; }
		}

		/// <summary>
		/// Gets or sets the path and filename of the select file.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>
		/// Gets the filename of the selected file.
		/// </summary>
		public string FileTitle
		{
			get { return ofn.lpstrFileTitle; }
		}

		/// <summary>
		/// Gets or sets a value indicating filter information.
		/// </summary>
		public FilterEntryCollection Filter
		{
			get
			{
				return filter;
			}
			set { filter = value; }
		}

		/// <summary>
		/// Gets or sets the current filter index.
		/// </summary>
		public int FilterIndex
		{
			// The public index is zero-based and the native one is one-based. Setting 0 stores
			// nFilterIndex = 1, the first filter.
			get { return ofn.nFilterIndex - 1; }
			set { ofn.nFilterIndex = value + 1; }
		}

		/// <summary>
		/// Gets or sets the title of the window.
		/// </summary>
		public string Title
		{
			get { return ofn.lpstrTitle; }
			set { ofn.lpstrTitle = value; }
		}
		#endregion

		#region Open

		public bool ShowOpen()
		{
			// Uses the application's main window as owner.
			return ShowOpen(Application.Current.MainWindow);
		}

		public bool ShowOpen(Window owner)
		{
			// The native API requires lStructSize to hold the marshaled size of the struct.
			ofn.lStructSize = (int)Marshal.SizeOf(ofn);

			// Set properties
			ofn.nMaxFile = CommonDialog.MAX_FILE;
			// Gives the native side a writable buffer of MAX_TITLE characters for the bare file
			// name.
			ofn.lpstrFileTitle = new string(new char[CommonDialog.MAX_TITLE]);
			ofn.nMaxFileTitle = CommonDialog.MAX_TITLE;
			// OFN_FILEMUSTEXIST: the dialog accepts only an existing file.
			ofn.Flags = 0x1000;
			// Makes the dialog modal to the owner window.
			ofn.hwndOwner = new WindowInteropHelper(owner).Handle;

			if (filter.Count == 0)
			{
				ofn.lpstrFilter = FilterEntryCollection.AllFiles.ToString();
			}

			// Build filter string
			ofn.lpstrFilter = filter.ToString();

			// The remembered directory is used only when no initial directory is already set.
			// Because ofn persists, a value set once stays for later calls on this instance.
			if (string.IsNullOrEmpty(ofn.lpstrInitialDir))
				ofn.lpstrInitialDir = AppUtilities.AppIni.GetString(
					"Program",
					"LastOpenDirectory",
					Environment.GetFolderPath(Environment.SpecialFolder.Personal));

			// Builds a MAX_FILE buffer with the current name at its start and zeros after it. The
			// dialog pre-fills from this and writes the selection back into it.
			char[] chFile = new char[CommonDialog.MAX_FILE];
			this.fileName.CopyTo(0, chFile, 0, this.fileName.Length);
			ofn.lpstrFile = new string(chFile);

			// Returns false when the user cancels; nothing is saved then.
			if (NativeMethods.GetOpenFileName(ref ofn))
			{
				this.fileName = ofn.lpstrFile;
				AppUtilities.AppIni.SetString("Program", "LastOpenDirectory", System.IO.Path.GetDirectoryName(this.fileName));

				// Check filename comprising of the extension
				if (!System.IO.File.Exists(this.fileName))
				{
					// The extension check only runs when the returned path does not exist and
					// filters were given.
					if (filter.Count > 0)
					{
						// nFilterIndex is one-based, hence the minus one.
						FilterEntry fe = filter[ofn.nFilterIndex - 1];

						string fileExtension;
						for (int i = 0; i < fe.Extensions.Length; ++i)
						{
							fileExtension = fe.Extensions[i];
							// A "*" entry accepts any name as it is.
							if (fileExtension.Equals("*")) return true;
							// Matches the raw extension text without a dot. For "png", both
							// "a.png" and "apng" pass.
							if (this.fileName.EndsWith(fileExtension))
							{
								return true;
							}

						}
						// No extension matched, so the first one is appended. For example, "scan"
						// with extensions {"png","jpg"} becomes "scan.png".
						this.fileName += "." + fe.Extensions[0];	// try to take the first extension of the list
					}


				}

				return true;
			}

			return false;
		}

        /// <summary>
        /// Loops until openFile returns or the user backs out. It returns default(T) on cancel of
        /// the dialog or of any error box. Exceptions thrown by the dialog code itself land in the
        /// same handlers.
        /// </summary>
        public T Open<T>(Window owner, Func<string, T> openFile)
        {
            while (true)
            {
                try
                {
                    if (ShowOpen(owner))
                        return openFile(FileName);
                    return default(T);
                }
                catch (UnauthorizedAccessException ex)
                {
					AppUtilities.AppLog.WriteLine("CommonDialog.ShowOpen: " + ex.Message);
					AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
                    if (MessageBox.Show(
                        "You do not have permission to access this file.",
                        AppUtilities.AppTitle,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        return default(T);
                    // OK on the message box reopens the dialog.
                    continue;
                }
                catch (IOException ex)
                {
                    if (MessageBox.Show(
                        ex.Message,
                        AppUtilities.AppTitle,
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Error) == MessageBoxResult.Cancel)
                        return default(T);
                    continue;
                }
                catch (Exception ex)
                {
                    AppUtilities.AppLog.WriteEx(ex, true);
                    // ReportException returning null counts as Cancel.
                    if ((AppUtilities.ReportException(ReportExceptionButtons.ContinueCancel, ex) ?? false) == false)
                        return default(T);
                    continue;
                }
            }
        }

		#endregion



        #region Save

        public bool ShowSave()
        {
            return ShowSave(Application.Current.MainWindow);
        }

		public bool ShowSave(Window owner)
		{
			// Repeats the dialog while the final name exists and the user answers No to replacing
			// it.
			do
			{
				ofn.lStructSize = (int)Marshal.SizeOf(ofn);

				// Set properties
				ofn.nMaxFile = CommonDialog.MAX_FILE;
				ofn.lpstrFileTitle = new string(new char[CommonDialog.MAX_TITLE]);
				ofn.nMaxFileTitle = CommonDialog.MAX_TITLE;
				// OFN_PATHMUSTEXIST | OFN_OVERWRITEPROMPT: the folder must exist, and the dialog
				// itself asks before overwriting.
				ofn.Flags = 0x00000800 | 0x00000002;
				ofn.hwndOwner = new WindowInteropHelper(owner).Handle;
				// Build filter string
				ofn.lpstrFilter = filter.ToString();

				if (string.IsNullOrEmpty(ofn.lpstrInitialDir))
					ofn.lpstrInitialDir = AppUtilities.AppIni.GetString(
						"Program",
						"LastSaveDirectory",
						Environment.GetFolderPath(Environment.SpecialFolder.Personal));

				char[] chFile = new char[CommonDialog.MAX_FILE];
				this.fileName.CopyTo(0, chFile, 0, this.fileName.Length);
				ofn.lpstrFile = new string(chFile);

				// On cancel the method returns false at once, with FileName already left as it
				// was.
				if (NativeMethods.GetSaveFileName(ref ofn))
				{
					fileName = ofn.lpstrFile;
					string extension = System.IO.Path.GetExtension(fileName);
					AppUtilities.AppIni.SetString("Program", "LastSaveDirectory", System.IO.Path.GetDirectoryName(this.fileName));
					// Assumes at least one filter, since the one-based index is read
					// unconditionally.
					FilterEntry fe = filter[ofn.nFilterIndex - 1];
					{
						string fileExtension;
						bool extensionValid = false;
						for (int i = 0; i < fe.Extensions.Length; ++i)
						{
							fileExtension = fe.Extensions[i];
							if (extension.Equals("." + fileExtension, StringComparison.OrdinalIgnoreCase))
							{
								extensionValid = true;
								break;
							}

						}
						// A matching extension leaves the do-while at once, skipping the replace
						// prompt below; only the dialog's own overwrite prompt applies then. The
						// comparison ignores case and expects the dot, so ".PNG" matches "png".
						if (extensionValid) break;
					}

					// Only a name without a matching extension gets the first filter extension
					// added. Then the loop condition asks about replacing that new name.
					fileName = fileName + "." + fe.Extensions[0]; // try to take the first extension of the list
				}
				else
					return false;
			} while (File.Exists(fileName) &&
				MessageBox.Show(
				System.IO.Path.GetFileName(fileName) + " already exists.\r\nDo you want to replace it?",
				"Confirm Save As",
				MessageBoxButton.YesNo,
				MessageBoxImage.Warning,
				MessageBoxResult.No) == MessageBoxResult.No);

			return true;
		}

		/// <summary>
		/// saveFile decides the outcome. True or false is returned as is, and null reopens the
		/// dialog so the user can choose again.
		/// </summary>
		public bool ShowSave(Window owner, Func<string, bool?> saveFile)
		{
			while (true)
			{
				try
				{
					if (ShowSave(owner))
					{
						bool? result = saveFile(FileName);
						// A null result skips the return and falls through to continue below.
						if (result.HasValue)
							return result.Value;
						continue;
					}
					return false;
				}
				catch (UnauthorizedAccessException ex)
				{
					AppUtilities.AppLog.WriteLine("CommonDialog.ShowOpen: " + ex.Message);
					AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
					if (MessageBox.Show(
						"You do not have permission to access this file.",
						AppUtilities.AppTitle,
						MessageBoxButton.OKCancel,
						MessageBoxImage.Error) == MessageBoxResult.Cancel)
						return false;
					continue;
				}
				catch (IOException ex)
				{
					// Rewrites the usual sharing-violation text so it reads as a save failure.
					if (MessageBox.Show(
						ex.Message.Replace("The process cannot access", "Cannot save to"),
						AppUtilities.AppTitle,
						MessageBoxButton.OKCancel,
						MessageBoxImage.Error) == MessageBoxResult.Cancel)
						return false;
					continue;
				}
				catch (Exception ex)
				{
					AppUtilities.AppLog.WriteEx(ex, true);
					if ((AppUtilities.ReportException(ReportExceptionButtons.ContinueCancel, ex) ?? false) == false)
						return false;
					continue;
				}
			}
		}

		/// <summary>
		/// Returns true once saveFile completes without throwing. Access and IO errors offer a
		/// retry.
		/// </summary>
		public bool ShowSave(Window owner, Action<string> saveFile)
		{
			while (true)
			{
				try
				{
					if (ShowSave(owner))
					{
						saveFile(FileName);
						return true;
					}
					return false;
				}
				catch (UnauthorizedAccessException ex)
				{
					AppUtilities.AppLog.WriteLine("CommonDialog.ShowOpen: " + ex.Message);
					AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
					if (MessageBox.Show(
						"You do not have permission to access this file.",
						AppUtilities.AppTitle,
						MessageBoxButton.OKCancel,
						MessageBoxImage.Error) == MessageBoxResult.Cancel)
						return false;
					continue;
				}
				catch (IOException ex)
				{
					if (MessageBox.Show(
						ex.Message.Replace("The process cannot access", "Cannot save to"),
						AppUtilities.AppTitle,
						MessageBoxButton.OKCancel,
						MessageBoxImage.Error) == MessageBoxResult.Cancel)
						return false;
					continue;
				}
				catch (Exception ex)
				{
					// Unlike the other overloads, an unexpected exception here is only logged,
					// with no prompt or retry.
					AppUtilities.AppLog.WriteLine("CommonDialog.ShowOpen: " + ex.Message);
					AppUtilities.AppLog.WriteLine(ex.GetCallStack().WithoutOverloads);
					return false;
				}
			}
		}

		/// <summary>
		/// Returns null both when the user cancels and when the file is not a supported image.
		/// </summary>
		public static BitmapSource AskUserForImage()
		{
			CommonDialog cd = new CommonDialog();
			cd.Filter = Filters.ImageFilter;
			return cd.Open(Application.Current.MainWindow, fileName => LoadImage(fileName));
		}

		/// <summary>
		/// Only NotSupportedException is handled here. Other load errors propagate to the caller,
		/// which in AskUserForImage is Open's retry loop.
		/// </summary>
		public static BitmapSource LoadImage(string fileName)
		{
			try
			{
				return ImageSerializationUtilities.LoadBitmap(fileName);
			}
			catch (NotSupportedException)
			{
				MessageBox.Show(
					"This file is not a supported image type.",
					Application.Current.MainWindow.Title,
					MessageBoxButton.OK,
					MessageBoxImage.Information);
				return null;
			}
		}

		public static byte[] AskUserForMidi()
		{
			CommonDialog cd = new CommonDialog();
			cd.Filter = Filters.MidiFilter;
			// Returns null when the user cancels. ReadAllBytes is called with true, and read
			// errors go through Open's error prompts.
			return cd.Open(Application.Current.MainWindow, fileName => File.OpenRead(fileName).ReadAllBytes(true));
		}

		#endregion
    }

	#region OPENFILENAME

	/// <summary>
	/// Marshaled in declaration order, so fields must not be reordered or removed. CharSet.Auto
	/// picks the same character set as the imports below.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct OPENFILENAME
	{
		public int lStructSize;
		public IntPtr hwndOwner;
		public IntPtr hInstance;
		public string lpstrFilter;
		public string lpstrCustomFilter;
		public int nMaxCustFilter;
		public int nFilterIndex;
		public string lpstrFile;
		public int nMaxFile;
		public string lpstrFileTitle;
		public int nMaxFileTitle;
		public string lpstrInitialDir;
		public string lpstrTitle;
		public int Flags;
		public short nFileOffset;
		public short nFileExtension;
		public string lpstrDefExt;
		public IntPtr lCustData;
		public OFNHookProcDelegate lpfnHook;
		public string lpTemplateName;
		public IntPtr pvReserved;
		public int dwReserved;
		public int flagsEx;
	}
	#endregion

	#region NativeMethods

	/// <summary>
	/// Win32 Wrapper Methods
	/// </summary>
	internal class NativeMethods
	{
		/// <summary>
		/// Each call shows the dialog modally and returns true only when the user confirms a file.
		/// The struct is updated in place.
		/// </summary>
		[DllImport("Comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool GetOpenFileName(
			[In, Out] ref OPENFILENAME ofn);

		[DllImport("Comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool GetSaveFileName(
			[In, Out] ref OPENFILENAME ofn);
	}
	#endregion



}
