/*
 * Derives the application's data, ini, log and temp paths from the entry assembly's product
 * attribute under the common application data folder, creating each folder as it is resolved, and
 * keeps a lazily built ini file and log. The ini name starts as the executable's name, and
 * SetIniFileName replaces it. Exception reporting passes through a chain of ReportException
 * overloads that ends in the report dialog. Trap runs a delegate so that a thrown exception is
 * logged, reported and turned into a false return. File versions are read from version info and
 * packed into a single integer, which can be unpacked back into a string.
 */
using System;
using System.Windows;
using System.IO;
using System.Diagnostics;

using RENVATRA.IO;
using RENVATRA.Xml;

namespace RENVATRA
{
	public static class AppUtilities
	{
		private static RENVATRA.IO.LogFile appLog = null;
		private static string iniFileName;
		/// <summary>
		/// Ends with a backslash, so the path helpers append product names directly.
		/// </summary>
		public static readonly string RenvatraDataPath;
		static AppUtilities()
		{
			RenvatraDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
			          @"\Ixnenor Publishing House\";
			// Reading ExecutableName here makes the default ini file share the entry assembly's
			// file name, so an executable Foo.exe gives Foo.ini.
			iniFileName = ExecutableName;
		}

		/// <summary>
		/// Each read calls GetAppDataPath, which creates the folder if it is missing.
		/// </summary>
		public static string AppDataPath { get { return GetAppDataPath(AppProduct); } }

		private static RENVATRA.IO.IniFile appIni = null;
		public static RENVATRA.IO.IniFile AppIni
		{
			get
			{
				// Built on first access, and again after SetIniFileName, from the ini path in effect at that moment.
				if (appIni == null)
				{
					appIni = new RENVATRA.IO.IniFile(AppIniPath);
				}
				
				return appIni;
			}
		}
		public static string AppIniPath { get { return GetAppIniPath(iniFileName); } }

		public static RENVATRA.IO.LogFile AppLog
		{
			get
			{
				if (appLog == null)
				{
					appLog = new RENVATRA.IO.LogFile();
				}

				return appLog;
			}
		}
		/// <summary>
		/// SetIniFileName does not change this path: the log file name always comes from the
		/// executable name.
		/// </summary>
		public static string AppLogPath { get { return GetAppLogPath(AppProduct, ExecutableName); } }
		public static string AppProduct
		{
			get
			{
				System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
				return GetAppProduct(assembly);
			}
		}
		public static string AppTempPath { get { return GetAppTempPath(AppProduct); } }
		public static string AppTitle
		{
			get
			{
				System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
				return GetAppTitle(assembly);
			}
		}
		/// <summary>
		/// Packed as major*1000000 + minor*10000 + build, or -1 when the file or its version cannot
		/// be read.
		/// </summary>
		public static int AppVersion { get { return GetFileVersion(ExecutablePath); } }
		public static string AppVersionString { get { return GetFileVersionString(ExecutablePath); } }
		public static string ExecutableDirectory { get { return Path.GetDirectoryName(ExecutablePath) + @"\"; } }
		public static string ExecutableName { get { return Path.GetFileNameWithoutExtension(ExecutablePath); } }
		public static string ExecutablePath
		{
			get
			{
				System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();

				// GetEntryAssembly can return null, and the path is then null for every property
				// built on it.
				if (assembly == null) return null;

				return assembly.Location;
			}
		}

		public static void SetIniFileName(string iniFileName)
		{
			AppUtilities.iniFileName = iniFileName;
			// The log and the cached ini are reset here; the ini path is recomputed on each AppIniPath read.
			appLog = null;
			appIni = null;
		}

		public static bool? ReportException(params Exception[] exception)
		{
			return ReportException(Dialogs.ReportExceptionButtons.IgnoreQuit, exception);
		}
		public static bool? ReportException(Dialogs.ReportExceptionButtons buttons, params Exception[] exceptions)
		{
			return ReportException(null, buttons, exceptions);
		}
		/// <summary>
		/// Falls back to a new ApplicationDescription when there is no current application or it is
		/// not a RenvatraApplication.
		/// </summary>
		public static bool? ReportException(string message, Dialogs.ReportExceptionButtons buttons, params Exception[] exceptions)
		{
			ApplicationServices.RenvatraApplication app;
			
			app = Application.Current as ApplicationServices.RenvatraApplication;

			ApplicationDescription desc = app == null ?
				new ApplicationDescription() : app.GetApplicationDescription();

			return ReportException(desc, message, buttons, exceptions);
		}

		public static bool? ReportException(ApplicationDescription appDescription, string message,
			Dialogs.ReportExceptionButtons buttons, params Exception[] exceptions)
		{
			return Dialogs.ReportExceptionDialog.ShowDialog(message, appDescription, buttons,
				exceptions);
		}

		public static bool Trap(Action action)
		{
			return Trap(action, Dialogs.ReportExceptionButtons.Continue);
		}

		public static bool Trap(Action action, Dialogs.ReportExceptionButtons buttons)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception x)
			{
				// The dialog's answer is discarded, so a caught exception yields false whichever
				// button is pressed.
				var method = CallStack.GetCallingMethod();
				AppLog.WriteLine("AppUtilities.Trap (for " + method.Class + "." + method.Name + "): " + x.Message);
				AppLog.WriteLine(x.GetCallStack().WithoutOverloads);
				ReportException(buttons, x);
				return false;
			}
		}

		public static bool Trap<TResult>(Func<TResult> fn, out TResult result)
		{
			return Trap<TResult>(fn, Dialogs.ReportExceptionButtons.Continue, out result);
		}

		public static bool Trap<TResult>(Func<TResult> fn, Dialogs.ReportExceptionButtons buttons, out TResult result)
		{
			try
			{
				result = fn();
				return true;
			}
			catch (Exception x)
			{
				var method = CallStack.GetCallingMethod();
				AppLog.WriteLine("AppUtilities.Trap (for " + method.Class + "." + method.Name + "): " + x.Message);
				AppLog.WriteLine(x.GetCallStack().WithoutOverloads);
				ReportException(buttons, x);
				// The out value is the type's default, such as null or 0, whenever fn throws.
				result = default(TResult);
				return false;
			}
		}

		public static string GetAppDataPath(string applicationProduct)
		{
			// For a product "Editor" this gives the publisher folder followed by Editor\.
			string AppDataPath = RenvatraDataPath + applicationProduct + @"\";
			if (!Directory.Exists(AppDataPath)) { Directory.CreateDirectory(AppDataPath); }

			return AppDataPath;
		}

		public static string GetAppIniPath(string iniFileName)
		{
			// The current product picks the folder, and the given name only sets the file name
			// before ".ini".
			return GetAppIniPath(AppProduct, iniFileName);
		}
		public static string GetAppIniPath(string applicationProduct, string executableName)
		{
			return GetAppDataPath(applicationProduct) + executableName + @".ini";
		}

		public static string GetAppLogPath(string applicationProduct, string executableName)
		{
			return GetAppDataPath(applicationProduct) + executableName + @".log";
		}

		public static string GetAppTempPath(string applicationProduct)
		{
			// Built separately from RenvatraDataPath, but resolves to the same publisher folder
			// plus a Temp subfolder.
			string AppTempPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
				@"\Ixnenor Publishing House\" + applicationProduct + @"\Temp\";
			if (!Directory.Exists(AppTempPath)) { Directory.CreateDirectory(AppTempPath); }

			return AppTempPath;
		}
		public static string GetAppProduct(string fileName)
		{
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fileName);
			return versionInfo.ProductName;
		}
		public static string GetAppProduct(System.Reflection.Assembly assembly)
		{
			object[] attributes = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
			// An assembly without a product attribute yields an empty product name for every path
			// helper.
			if (attributes.Length == 0) { return ""; }

			return ((System.Reflection.AssemblyProductAttribute)attributes[0]).Product;
		}

		public static string GetAppTitle(string fileName)
		{
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fileName);
			return versionInfo.InternalName;
		}
		public static string GetAppTitle(System.Reflection.Assembly assembly)
		{
			object[] attributes = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
			if (attributes.Length == 0) { return "Unknown Application"; }

			return ((System.Reflection.AssemblyTitleAttribute)attributes[0]).Title;
		}

		public static int GetFileVersion(string executablePath)
		{
			// Stays -1 when the version string cannot be read or parsed.
			int version = -1;
			TryGettingFileVersion(executablePath, ref version);
			return version;
		}
		public static string GetFileVersionString(string executablePath)
		{
			string versionString = "";
			TryGettingFileVersionString(executablePath, ref versionString);
			return versionString;
		}
		public static bool TryGettingFileVersion(string executablePath, ref int version)
		{
			string versionString = "";
			// TryGettingFileVersionString already logs read failures, so only parse failures are
			// logged here.
			if (!TryGettingFileVersionString(executablePath, ref versionString)) { return false; }

			if (!TryParsingVersion(versionString, ref version))
			{
				AppLog.WriteLine("AppUtilities.TryGettingFileVersion: could not parse version \"" + versionString + "\".");
				return false;
			}

			return true;
		}
		public static bool TryGettingFileVersionString(string executablePath, ref string versionString)
		{
			// A missing file is logged and returns false, leaving versionString untouched.
			if (!File.Exists(executablePath))
			{
				AppLog.WriteLine("AppUtilities.TryGettingFileVersionString: could not find \"" + executablePath + "\".");
				return false;
			}

			try
			{
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executablePath);
				// A null or empty result still counts as success here, but TryParsingVersion
				// rejects it later.
				versionString = versionInfo.FileVersion;
				return true;
			}
			catch (Exception x)
			{
				AppLog.WriteLine("AppUtilities.TryGettingFileVersionString: " + x.Message);
				return false;
			}
		}
		public static bool TryParsingVersion(string versionString, out int[] version)
		{
			// Allocated before any check, so callers always get a three-element array, zero-filled
			// or partly filled on failure.
			version = new int[3];
			if (String.IsNullOrEmpty(versionString)) { return false; }

			string[] elements = versionString.Split(new char[] { '.', 'b' });
			if (elements.Length < 3) { return false; }

			for (int i = 0; i < 3; i++)
				if (!int.TryParse(elements[i], out version[i]))
					return false;

			return true;
		}
		public static bool TryParsingVersion(string versionString, ref int version)
		{
			int[] versionElements;
			if (!TryParsingVersion(versionString, out versionElements)) { return false; }

			// For example, "2.5.1234" gives 2*1000000 + 5*10000 + 1234 = 2051234. The packing only
			// round-trips while minor is below 100 and build is below 10000.
			version = versionElements[0] * 1000000 + versionElements[1] * 10000 + versionElements[2];

			return true;
		}
		public static bool TryParsingVersion(int version, ref string versionString)
		{
			// Reverses the packing: 2051234 splits into 2 and 51234, then into 5 and 1234, giving
			// "2.5.1234". This step cannot fail, so the method always returns true.
			int major = version / 1000000;
			int minorAndBuild = version % 1000000;
			int minor = minorAndBuild / 10000;
			int build = minorAndBuild % 10000;
			versionString = string.Format("{0}.{1}.{2}", major, minor, build);
			return true;
		}
	}
}
