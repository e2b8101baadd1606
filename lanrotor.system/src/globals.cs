using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;

using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Xml;

using LANROTOR.Data;
using RENVATRA.Controls;

using RENVATRA.Dialogs;
using LANROTOR.Dialogs;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using RENVATRA.Imaging;
using System.Diagnostics;
using System.Windows.Threading;

namespace LANROTOR
{
	/// <summary>
	/// Provides application-wide state and utilities for modules, paths
	/// and data conversion.
	/// </summary>
	public static class Globals
	{
		public const string GloriaPatri =
@"<Bold><BlockIndent>" +
@"<Line>Glory be to the Father and" +
@"<ChantLine class=""point"" breaksWord=""false""/> to the Son" +
@"<ChantLine class=""asterisk""/></Line>" +
@"<Line Class=""indent"">and to the Holy" +
@"<ChantLine class=""point"" breaksWord=""false""/> Spirit;</Line>" +
@"<Line>as it was in the be" +
@"<ChantLine class=""point"" breaksWord=""true""/>ginning," +
@"<ChantLine class=""asterisk""/></Line>" +
@"<Line Class=""indent"">is now, and will be forever." +
@"<ChantLine class=""point"" breaksWord=""false""/> Amen.</Line>" +
@"</BlockIndent></Bold>";

		public static readonly Guid LutheranServiceBookId = new Guid("8b624d779e80438782e0c3a8c74673bf");
		public static readonly Guid ESVBibleId = new Guid("86227475613f4d28b80c1e3693898169");
		public static readonly Guid ThreeYearLectionaryId = new Guid("9989c7cec6564b5ca9030a152c4b72dc");
		public static readonly Guid OneYearLectionaryId = new Guid("a12638f6d4e24843b17ecd8c93ac9c2b");

		
		public const string MODULE_PREFIX = "renvatra_lanrotor_";
		public const string SYSTEM_MODULE_NAME = "renvatra_lanrotor_system";
		public const string USER_MODULE_NAME = "renvatra_lanrotor_user";

		/// <summary>
		/// Gets the directory where backups are stored.
		/// </summary>
		public static string BackupPath
		{
			get
			{
				// Created on first access, so callers can write into the returned path without
				// checking it exists.
				string retVal = RENVATRA.AppUtilities.AppDataPath + @"Backups\";

				if (!System.IO.Directory.Exists(retVal))
				{
					System.IO.Directory.CreateDirectory(retVal);
				}

				return retVal;
				
			}
		}


		/// <summary>
		/// Refers to the root installation directory for the application. Returns
		/// the same value as AppUtilities.ExecutableDirectory, but is included
		/// here for convenience.
		/// </summary>
		public static string InstallPath
		{
			get
			{
				return RENVATRA.AppUtilities.ExecutableDirectory;
			}
		}
		

		/// <summary>
		/// Gets the directory to put temporary files in.
		/// </summary>
		public static string TempPath
		{
			get
			{
				string retVal = RENVATRA.AppUtilities.AppDataPath + @"Temp\";

				// If the preferred folder cannot be created, falls back to the system temp path
				// and logs both, so this getter does not throw for NotSupportedException or
				// IOException.
				if (!System.IO.Directory.Exists(retVal))
				{
					try
					{
						System.IO.Directory.CreateDirectory(retVal);
					}
					catch (NotSupportedException ex)
					{
						RENVATRA.AppUtilities.AppLog.WriteLine("Globals.TempPath: " + ex.Message);
						RENVATRA.AppUtilities.AppLog.WriteLine("Intended TempPath: " + retVal);
						retVal = System.IO.Path.GetTempPath();
						RENVATRA.AppUtilities.AppLog.WriteLine("Actual TempPath: " + retVal);

					}
					catch (IOException ex)
					{
						RENVATRA.AppUtilities.AppLog.WriteLine("Globals.TempPath: " + ex.Message);
						RENVATRA.AppUtilities.AppLog.WriteLine("Intended TempPath: " + retVal);
						retVal = System.IO.Path.GetTempPath();
						RENVATRA.AppUtilities.AppLog.WriteLine("Actual TempPath: " + retVal);
					}
				}

				return retVal;
			}
		}


		private static Preferences preferences;

		/// <summary>
		/// Gets the instance of Preferences for this application and this user.
		/// </summary>
		public static Preferences Preferences
		{
			get 
			{
				if (preferences == null)
				{
					preferences = new Preferences();
				}

				return preferences; 
			}
		}


		/// <summary>
		/// Indicates that the license number is valid.
		/// </summary>
		/// <param name="licenseNumber">Value to validate.</param>
		/// <returns>True if valid; false if not.</returns>
		public static bool IsLicenseNumberValid(string licenseNumber)
		{
			if (licenseNumber == null)
			{
				return false;
			}

			// Valid only when exactly 9 characters, all numeric per Char.IsNumber; null or empty
			// returns false.
			if (licenseNumber.Length != 9)
			{
				return false;
			}

			for (int i = 0; i < licenseNumber.Length; ++i)
			{
				if (!Char.IsNumber(licenseNumber[i]))
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// Indicates that the input value is a valid product key.
		/// </summary>
		/// <param name="code">Value to test.</param>
		/// <returns>True if valid; false otherwise.</returns>
		public static bool IsKeyValid(string code)
		{
			// A null code throws here rather than returning false; callers must pass a non-null
			// string.
			if (code.Length != 8)
			{
				RENVATRA.AppUtilities.AppLog.WriteLine("Preferences.IsKeyValid: " + code + " is invalid.");
				return false;
			}

			// Only these 20 characters are allowed, and comparison is case-sensitive, so lowercase
			// letters fail.
			const string VALID_CHARACTERS = "9AX25BJP4NM0SDFE73CL";

			for (int i = 0; i < 8; ++i)
			{
				if (VALID_CHARACTERS.IndexOf(code[i]) == -1)
				{
					RENVATRA.AppUtilities.AppLog.WriteLine("Preferences.IsKeyValid: " + code + " is invalid.");
					return false;
				}
			}

			return true;

		}


		/// <summary>
		/// Gets a read-only collection of the open modules.
		/// </summary>
		public static ReadOnlyCollection<IModule> Modules
		{
			// A new wrapper over the live list each call; it reflects later opens and closes
			// rather than being a snapshot.
			get { return new ReadOnlyCollection<IModule>(openModules); }
		}

		/// <summary>
		/// Holds the currently open modules.
		/// </summary>
		internal static readonly List<IModule> openModules = new List<IModule>();

		private static readonly Bibles bibles = new Bibles();

		/// <summary>
		/// Gets a collection of Bible modules currently manangement
		/// for LANROTOR.
		/// </summary>
		public static Bibles Bibles
		{
			get { return bibles; }
		}


		internal static Bible defaultBible;
		/// <summary>
		/// Gets the default Bible.
		/// </summary>
		public static Bible DefaultBible
		{
			get { return defaultBible; }
		}


		private static readonly Hymnals hymnals = new Hymnals();

		/// <summary>
		/// Gets a colletion of Hymnal modules currently manangement
		/// for LANROTOR.
		/// </summary>
		public static Hymnals Hymnals
		{
			get { return hymnals; }
		}


		private static readonly HymnalCompanions hymnalCompanions = new HymnalCompanions();

		public static HymnalCompanions HymnalCompanions
		{
			get { return hymnalCompanions; }
		}


		private static readonly Lectionaries lectionaries = new Lectionaries();

		/// <summary>
		/// Gets a colletion of Lectionary modules currently manangement
		/// for LANROTOR.
		/// </summary>
		public static Lectionaries Lectionaries
		{
			get { return lectionaries; }
		}


		internal static SystemModule system;

		/// <summary>
		/// Gets the system module (containing all non-customizable data).
		/// </summary>
		public static SystemModule SystemModule
		{
			get { return system; }
		}


		private static readonly ServiceCollections serviceCollections = new ServiceCollections();

		/// <summary>
		/// Gets a collection of ServiceCollection modules currently managed
		/// for LANROTOR.
		/// </summary>
		public static ServiceCollections ServiceCollections
		{
			get { return serviceCollections; }
		}


		internal static UserModule user;

		/// <summary>
		/// Gets the user module.
		/// </summary>
		public static UserModule User
		{
			get { return user; }
		}


		/// <summary>
		/// Returns the specified ContentType.
		/// Note: when this method receives an "empty" guid (that is, "00000000000000000000000000000000", it returns
		/// the static instance of "empty" content type. The "empty" content type does not refer to any instance contianed
		/// by a particular module, but is useful for selecting a service item type in the ServiceCollection object model.
		/// </summary>
		/// <param name="id">Unique GUID given to the ContentType upon its creation, as specified by a collection id attribute.</param>
		/// <param name="moduleID">Unique GUID given to the module upon its creation.</param>
		/// <returns></returns>
		public static ContentType FindContentType(Guid id, Guid moduleID)
		{
			ContentType retVal = null;
			IModule module = FindModule(moduleID);

			if (module == null)
			{
				// When the module is not open, falls back to searching every open module by
				// content type id.
				retVal = FindContentType(id);			
			}
			else
			{
				retVal = module.ContentTypes.Find(id);
			}

			return retVal;
		}


		/// <summary>
		/// Note: when this method receives an "empty" guid (that is, "00000000000000000000000000000000", it returns
		/// the static instance of "empty" content type. The "empty" content type does not refer to any instance contianed
		/// by a particular module, but is useful for selecting a service item type in the ServiceCollection object model.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static ContentType FindContentType(Guid id)
		{
			ContentType retVal = ContentType.Empty;

			// Returns the first non-empty match in open order; with no open modules the result is
			// ContentType.Empty.
			foreach(IModule module in openModules)
			{
				retVal = module.ContentTypes.Find(id);

				if (retVal != ContentType.Empty)
				{
					return retVal;
				}
			}

			return retVal;
		}
	

		
		/// <summary>
		/// Closes all associated modules.
		/// </summary>
		public static void CloseModules(RENVATRA.Controls.IProgress e)
		{
			if (e != null)
			{
				e.Label = "Closing databases...";
				e.Value = 0;
				e.Maximum = openModules.Count;
			}

			// Modules already closed are skipped but still advance the progress value, so it
			// reaches Maximum.
			for(int i = 0; i < openModules.Count; ++i)
			{
				if(openModules[i].IsOpen)
				{
					openModules[i].Close();
				}

				if (e != null)
				{
					e.Value++;
				}
			}
		
			// Clears all registries, including openModules, and resets the flag so OpenModules
			// can run again.
			openModules.Clear();
			bibles.Clear();
			hymnals.Clear();
			hymnalCompanions.Clear();
			lectionaries.Clear();
			serviceCollections.Clear();

			defaultBible = null;

			system = null;
			user = null;

			areModulesOpen = false;

		}


		/// <summary>
		/// Returns a module based on its associated guid.
		/// </summary>
		/// <param name="moduleID">Unique GUID given to the module upon its creation.</param>
		/// <returns>An IModule instance.</returns>
		public static IModule FindModule(Guid moduleID)
		{
			foreach(IModule m in openModules)
			{
				if (m.ID.Equals(moduleID))
				{
					return m;
				}
			}

			return null;
		}


		/// <summary>
		/// Returns a module based on its database name.
		/// </summary>
		/// <param name="name">Name of the database.</param>
		/// <returns>An IModule instance.</returns>
		public static IModule FindModule(string name)
		{
			foreach(IModule m in openModules)
			{
				if (m.DatabaseName.Equals(name))
				{
					return m;
				}
			}

			return null;
		}


		/// <summary>
		/// Gets the installed modules.
		/// </summary>
		/// <param name="serverPath">Path to the SQL server.</param>
		/// <returns>A list of ModuleName instances.</returns>
		public static List<ModuleName> GetInstalledModules(string serverPath)
		{
			List<ModuleName> retVal = new List<ModuleName>();

			

			SqlConnectionEx conn = null;

			try
			{
				conn = new SqlConnectionEx(Preferences);
				conn.UseDefaultExceptionHandler = true;

				//with SQL server open, get a list of LANROTOR databases
				List<string> databases = conn.GetDatabases(MODULE_PREFIX);

				foreach (string db in databases)
				{
					// Names take the form prefix parts plus type plus id, e.g.
					// "renvatra_lanrotor_bible_<32 hex>" splits into 4 parts: [2] is the type and [3]
					// the guid.
					string[] dbNodes = db.Split(new char[] { '_' });

					// ignore non-LANROTOR databases ... :)
					if (!db.Equals("system") && !db.Equals("user") && dbNodes.Length != 4)
					{
						continue;
					}

					ModuleName moduleName = new ModuleName();
					moduleName.name = db;

					// type
					moduleName.type = dbNodes[2];

					// v 2.0.0 - gracefully skips non-conforming databases
					// v 1.0.8 - now ignores incorrectly named databases (that is, LANROTOR_1_7_7_...
					if (DataUtilities.TryParseGuid(dbNodes[3], ref moduleName.id))
					{
						// Only names whose fourth part parses as a guid are returned; others are
						// skipped silently.
						retVal.Add(moduleName);
					}
				}
			}
			finally
			{
				if (conn != null)
				{
					if (conn.State == ConnectionState.Open)
					{
						conn.Close();
					}

					conn.Dispose();
					conn = null;
				}
			}

			return retVal;
		}


		public static string GetDatabaseName(ModuleName moduleName)
		{
			return GetDatabaseName(moduleName.type, moduleName.id);
		}

		public static string GetDatabaseName(string type, Guid id)
		{
			// Inverse of the split in GetInstalledModules: "N" format gives 32 lowercase hex
			// digits with no dashes, e.g. "renvatra_lanrotor_hymnal_8b624d77...".
			return MODULE_PREFIX + type + "_" + id.ToString("N").ToLower();
		}


		private static bool areModulesOpen = false;

		/// <summary>
		/// Opens installed modules.
		/// </summary>
		public static void OpenModules(ModuleOpenMode mode)
		{
			OpenModules(Preferences.ServerPath, mode);

		}

		/// <summary>
		/// Runs repair.exe with the database name and blocks until it exits; only exit code 0
		/// counts as success.
		/// </summary>
		public static bool InstallModule(ModuleName moduleName)
		{
			string dbName = GetDatabaseName(moduleName);

			ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();

			startInfo.FileName = RENVATRA.AppUtilities.ExecutableDirectory + "repair.exe";
			startInfo.Arguments = dbName;

			Process proc = System.Diagnostics.Process.Start(startInfo);
			proc.WaitForExit();

			return (proc.ExitCode == 0);
		}


		/// <summary>
		/// Initializes discovered modules.
		/// </summary>
		/// <param name="module">ModuleName instance representing 
		/// the type, name, and unique ID of the module.</param>
		public static void OpenModule(ModuleName module, ModuleOpenMode mode)
		{
			OpenModule(module, Preferences.UserName, mode);
		}


		/// <summary>
		/// Initializes discovered modules.
		/// </summary>
		/// <param name="module">ModuleName instance representing 
		/// the type, name, and unique ID of the module.</param>
		/// <param name="username">The user's username.</param>
		public static void OpenModule(ModuleName module, string username, ModuleOpenMode mode)
		{
			// Each branch returns early if the id is already registered, so reopening the same
			// module is a no-op and never adds duplicates to openModules.
			switch (module.type)
			{
				case "bible":
					if (bibles.Contains(module.id))
					{
						return;
					}

					Bible b = new Bible(module.name, username, module.id, mode);
					bibles.Add(b);
					openModules.Add(b);
					break;

				case "hymnalcompanion":
					if (hymnalCompanions.Contains(module.id))
					{
						return;
					}

					HymnalCompanion hymnalCompanion = new HymnalCompanion(module.name, username, module.id, mode);
					hymnalCompanions.Add(hymnalCompanion);
					openModules.Add(hymnalCompanion);
					break;

				case "hymnal":
					if (hymnals.Contains(module.id))
					{
						return;
					}

					Hymnal hymnal = new Hymnal(module.name, username, module.id, mode);
					hymnals.Add(hymnal);
					openModules.Add(hymnal);
					break;

				case "lectionary":

					if (lectionaries.Contains(module.id))
					{
						return;
					}

					Lectionary l = new Lectionary(module.name, username, module.id, mode);
					lectionaries.Add(l);
					openModules.Add(l);
					break;

				case "servicecollection":
					if (serviceCollections.Contains(module.id))
					{
						return;
					}

					ServiceCollection sc = new ServiceCollection(module.name, username, module.id, mode);
					serviceCollections.Add(sc);
					openModules.Add(sc);
					break;

				default:
					RENVATRA.AppUtilities.AppLog.WriteLine("Globals.OpenModule: unrecognized module type: \"" + module.type + "\"");
					break;
			}

		
		}

		/// <summary>
		/// Initializes discovered modules.
		/// </summary>
		/// <param name="serverPath">Computer name of a remote SQL server.</param>
		public static void OpenModules(string serverPath, ModuleOpenMode mode)
		{
			// Guard makes repeated calls harmless; the flag is set only after all required checks
			// pass.
			if (areModulesOpen)
			{
				return;
			}

			string username = Preferences.UserName;

			// this doesn't take long...and it should always exist...
			system = new SystemModule(SYSTEM_MODULE_NAME, username, mode);
			openModules.Add(system);

			
			// get a list of all modules dynamically found on the server
			List<ModuleName> modules = GetInstalledModules(serverPath);

			// A list containing guid's for required modules.
			List<ModuleName> requiredModules =
				new List<ModuleName>(new ModuleName[]
				{
						new ModuleName("bible", ESVBibleId),
						new ModuleName("hymnal", LutheranServiceBookId),
						new ModuleName("lectionary", ThreeYearLectionaryId),
						new ModuleName("lectionary", OneYearLectionaryId),
				});

			// check for the required modules and install any that are missing.
			foreach (ModuleName requiredModule in requiredModules)
			{
				// Relies on ModuleName equality to match type and id; a missing required module is
				// added only when repair.exe succeeds.
				if (!modules.Contains(requiredModule))
				{
					// only add these if they can be installed
					if (InstallModule(requiredModule))
					{
						modules.Add(requiredModule);
					}
				}
			}		
		
			// iterate over the modules, add them to the globals class
			// for later use during the application's execution.
			for (int i = 0 ; i < modules.Count ; ++i)
			{
				OpenModule(modules[i], username, mode);
			}


			if (bibles.Count > 0)
			{
				// The first Bible in registration order becomes the default.
				defaultBible = bibles[0];
			}

			user = new UserModule(USER_MODULE_NAME, username, mode);
			openModules.Add(user);

			// Each missing component shows a message and ends the process; later checks do not run
			// once one fails.
			if (Globals.Bibles.Count == 0)
			{

				Application.Current.Dispatcher.InvokeSafe(new System.Action(
					delegate()
					{
						MessageBox.Show("Lutheran Service Builder is missing a critical component: " +
							"the English Standard Version of the Bible. For help resolving this problem, please contact " +
							"Ixnenor Publishing House's Technical Support at support@helpdesk.example or (555) 010-0199.");
					}
				));	
				

					Environment.Exit(-1);
			}

			if (Hymnals.Count == 0)
			{
				Application.Current.Dispatcher.InvokeSafe(new System.Action(
					delegate()
					{
						MessageBox.Show("Lutheran Service Builder is missing a critical component: " +
							"the Lutheran Service Book. For help resolving this problem, please contact " +
							"Ixnenor Publishing House's Technical Support at support@helpdesk.example or (555) 010-0199.");
					}
				));					

				Environment.Exit(-1);
			}

			// Two lectionaries are required, matching the two lectionary ids in the required list.
			if (Lectionaries.Count < 2)
			{
				Application.Current.Dispatcher.InvokeSafe(new System.Action(
					delegate()
					{
						MessageBox.Show("Lutheran Service Builder is missing a critical component: " +
						"No Lectionaries were discovered. For help resolving this problem, please contact " +
						"Ixnenor Publishing House's Technical Support at support@helpdesk.example or (555) 010-0199.");
					}

				));	

				Environment.Exit(-1);
			}

			areModulesOpen = true;			
		}


		/// <summary>
		/// Scans all open modules for CopyrightHolders and returns a tree of their names.
		/// </summary>
		/// <returns>A tree of module-copyright-holder names.</returns>
		public static RENVATRA.Controls.ITreeNodeCollection GetCopyrightHolders()
		{
			RENVATRA.Controls.ITreeNodeCollection withHolders = new RENVATRA.Controls.TreeNodeCollection();
			
			foreach (IModule mod in Modules)
			{
				if (mod.ContainsTable<CopyrightHolders>())
				{
					RENVATRA.Controls.ITreeNodeCollection holders = mod.GetTable<CopyrightHolders>().ToNodes(false, false);

					if (holders.Count > 0)
					{
						RENVATRA.Controls.ITreeNode modName = new RENVATRA.Controls.TreeNode(mod.Name);
						modName.Nodes = holders;
						withHolders.Add(modName);
					}
				}
			}

			return withHolders;
		}

		public static ContentType[] GetContentTypes()
		{
			return SystemModule.ContentTypes.ToArray();
		}

		public static void CopyNodesToMenuItemsRecursive(RENVATRA.Controls.ITreeNodeCollection nodes, ItemCollection items)
		{
			for (int i = 0; i < nodes.Count; ++i)
			{
				RENVATRA.Controls.ITreeNode n = nodes[i];
				MenuItem top = new MenuItem();
				top.Header = n.Text;
				top.Tag = n.Tag;

				items.Add(top);

				// Recurses into child nodes so the menu tree mirrors the node tree to any depth.
				CopyNodesToMenuItemsRecursive(n.Nodes, top.Items);
			}
		}


		#region converter functions
		
		public static string[] PreLoadStrings(string value)
		{

			// Null and empty both yield an empty array rather than one empty string, which Split
			// would return.
			if (value == null)
			{
				return new string[] { };
			}

			if (value.Length == 0)
			{
				return new string[] { };
			}

			return value.Split(new char[] { '\n' });
		}


		public static string PreSaveStrings(string[] value)
		{
			if (value == null)
			{
				return "";
			}

			if (value.Length == 0)
			{
				return "";
			}

			// Joins with '\n' and no trailing separator, e.g. {"a","b"} gives "a\nb", which
			// PreLoadStrings splits back into the same two items.
			int i = 0;
			int max = value.Length;

			StringBuilder sb = new StringBuilder();

			while (true)
			{
				sb.Append(value[i]);

				i++;

				if (i >= max)
				{
					break;
				}

				sb.Append('\n');
			}

			return sb.ToString();
		}


		public static BitmapImage PreLoadBitmapImage(object data)
		{
			byte[] bytes = DataUtilities.PreLoadBinary(data);

			// An empty payload maps to null, so callers must handle a missing image.
			if (bytes.Length == 0)
			{
				return null;
			}

			return (BitmapImage)ImageSerializationUtilities.LoadBitmap(bytes);
		}


		public static byte[] PreSaveBitmapImage(BitmapSource bitmap)
		{
			if (bitmap != null)
			{
				return bitmap.SavePng();
			}

			// Null is saved as an empty array, which PreLoadBitmapImage reads back as null.
			return new byte[] {};
		}


		/*
		 *			 * 1. Number of Images [int32]
		 *			 * 2. Size of Image 1 [int32]
		 *			 * 3. Data of Image 1 [?]
		 *			 * ..
		 *			 * 4. Size of Image n [int32]
		 *			 * 5. Data of Image n [?]
		 *			 */


		public static BitmapImage[] PreLoadImages(object value)
		{
			MemoryStream stream = null;
			BinaryReader reader = null;

			BitmapImage[] images = new BitmapImage[] { };
			
			int count = 0;
			int length;

			byte[] bytes = value as byte[];
			
			// Fewer than 4 bytes cannot hold the image count, so an empty array is returned.
			if(bytes == null || bytes.Length < 4)
			{
				return images;
			}

			try
			{
				stream = new MemoryStream(bytes);
				reader = new BinaryReader(stream);

				//
				// 1.  Number of Images [int32]
				//

				count = reader.ReadInt32();

				images = new BitmapImage[count];

				for (int i = 0; i < count; ++i)
				{
					//
					// 2.   Size of Image n
					// 3.   Data of Image n
					//

					length = reader.ReadInt32();

					// Layout is a count, then for each image an int32 length followed by that many
					// bytes, matching PreSaveImages.
					images[i] = (BitmapImage)ImageSerializationUtilities.LoadBitmap(reader.ReadBytes(length));
				}
			}
			catch (Exception ex)
			{
				// On a read failure the partially filled array is returned, with null for images
				// not yet read.
				RENVATRA.AppUtilities.AppLog.WriteLine("Globals.PreLoadImages: " + ex.Message);
				RENVATRA.AppUtilities.AppLog.WriteLine("count = " + count);
				RENVATRA.AppUtilities.AppLog.WriteLine("bytes.Length = " + bytes.Length);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}

				if (stream != null)
				{
					stream.Close();
				}
			}

			return images;

		}


		public static byte[] PreSaveImages(BitmapImage[] images)
		{

			byte[] file = new byte[] { };

			MemoryStream sourceStream = null;
			BinaryWriter writer = null;

			try
			{
				sourceStream = new MemoryStream();
				writer = new BinaryWriter(sourceStream);

				//
				// 1.  Number of Images [int32]
				//

				int count = images.Length;

				writer.Write(count);

				for (int i = 0; i < count; ++i)
				{
					using (MemoryStream imageStream = new MemoryStream())
					{
						// Each image is encoded to PNG and prefixed with its byte length so
						// PreLoadImages can read it back.
						ImageSerializationUtilities.SavePng(images[i], imageStream);

						file = imageStream.ToArray();

						//
						// 2.   Size of Image n
						// 3.   Data of Image n
						//
						writer.Write(file.Length);
						writer.Write(file);
					}

				}

				writer.Flush();

				// The buffer is reused; here it is replaced by the whole stream, so the result
				// holds the count plus every length and image.
				file = sourceStream.ToArray();
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}

				if (sourceStream != null)
				{
					sourceStream.Close();
				}
			}

			return file;
		}


		public static KeySignature PreLoadKey(string temp)
		{
			// Unparseable text maps to KeySignature.Empty.
			return DataUtilities.ParseEnum<KeySignature>(temp, KeySignature.Empty);
		}

		public static string PreSaveKey(KeySignature key)
		{
			// Stores the enum name, which PreLoadKey parses back; this differs from the display
			// text from KeySignatureToString.
			return key.ToString();
		}


		public static string PreLoadUnicodeString(byte[] bytes)
		{
			if(bytes == null || bytes.Length == 0)
			{
				return "";
			}

			// A single zero byte is treated as empty as well as a zero-length array.
			if(bytes.Length == 1 && bytes[0] == 0)
			{
				return "";
			}

			return Encoding.Unicode.GetString(bytes);
		}


		public static byte[] PreSaveUnicodeString(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return new byte[] { };
			}

			return Encoding.Unicode.GetBytes(value);
		}


		public static MusicLicense[] PreLoadLicenses(string[] value)
		{
			MusicLicense[] retVal = new MusicLicense[value.Length];

			for (int i = 0; i < value.Length; ++i)
			{
				// Each entry is "name|number"; anything that does not split into exactly 2 parts
				// gives a license with unset fields.
				string[] l = value[i].Split(new char[] { '|' });
				retVal[i] = new MusicLicense();

				if (l.Length == 2)
				{
					retVal[i].Name = l[0];
					retVal[i].Number = l[1];
				}
			}

			return retVal;
		}


		public static string[] PreSaveLicenses(MusicLicense[] value)
		{
			string[] retVal = new string[value.Length];

			for (int i = 0; i < value.Length; ++i)
			{
				// A '|' inside the name or number would yield more than 2 parts, and
				// PreLoadLicenses would leave that license's fields unset.
				retVal[i] = value[i].Name + "|" + value[i].Number;
			}

			return retVal;
		}


		#region key signature conversion methods

		/// <summary>
		/// Takes a KeySignature value and converts it to an english representation.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string KeySignatureToString(KeySignature value)
		{
			KeySignature sw = value;

			switch (sw)
			{
				case KeySignature.C:
					return "C";

				case KeySignature.G:
					return "G";

				case KeySignature.D:
					return "D";

				case KeySignature.A:
					return "A";

				case KeySignature.E:
					return "E";

				case KeySignature.B:
					return "B";

				case KeySignature.Fsharp:
					return "F sharp";

				case KeySignature.Csharp:
					return "C sharp";
				
				case KeySignature.F:
					return "F";

				case KeySignature.Bflat:
					return "B flat";
				
				case KeySignature.Eflat:
					return "E flat";

				case KeySignature.Aflat:
					return "A flat";

				case KeySignature.Dflat:
					return "D flat";
				
				case KeySignature.Gflat:
					return "G flat";

				case KeySignature.Cflat:
					return "C flat";

				// Lowercase enum members are minor keys and map to the "(minor)" display text.
				case KeySignature.a:
					return "A (minor)";

				case KeySignature.e:
					return "E (minor)";

				case KeySignature.b:
					return "B (minor)";

				case KeySignature.fsharp:
					return "F sharp (minor)";

				case KeySignature.csharp:
					return "C sharp (minor)";

				case KeySignature.gsharp:
					return "G sharp (minor)";

				case KeySignature.dsharp:
					return "D sharp (minor)";

				case KeySignature.asharp:
					return "A sharp (minor)";

				case KeySignature.d:
					return "D (minor)";

				case KeySignature.g:
					return "G (minor)";

				case KeySignature.c:
					return "C (minor)";

				case KeySignature.f:
					return "F (minor)";

				case KeySignature.bflat:
					return "B flat (minor)";

				case KeySignature.eflat:
					return "E flat (minor)";

				case KeySignature.aflat:
					return "A flat (minor)";

				default:
					return "Unknown";
			}

		}

		public static KeySignature StringToKeySignature(string value)
		{
			string sw = value;

			// Exact inverse of KeySignatureToString; matching is case-sensitive, and "Unknown" or
			// any other text gives Empty.
			switch (sw)
			{
				case "C":
					return KeySignature.C;

				case "G":
					return KeySignature.G;

				case "D":
					return KeySignature.D;

				case "A":
					return KeySignature.A;

				case "E":
					return KeySignature.E;

				case "B":
					return KeySignature.B;

				case "F sharp":
					return KeySignature.Fsharp;

				case "C sharp":
					return KeySignature.Csharp;

				case "F":
					return KeySignature.F;

				case "B flat":
					return KeySignature.Bflat;

				case "E flat":
					return KeySignature.Eflat;

				case "A flat":
					return KeySignature.Aflat;

				case "D flat":
					return KeySignature.Dflat;

				case "G flat":
					return KeySignature.Gflat;

				case "C flat":
					return KeySignature.Cflat;

				case "A (minor)":
					return KeySignature.a;

				case "E (minor)":
					return KeySignature.e;

				case "B (minor)":
					return KeySignature.b;

				case "F sharp (minor)":
					return KeySignature.fsharp;

				case "C sharp (minor)":
					return KeySignature.csharp;

				case "G sharp (minor)":
					return KeySignature.gsharp;

				case "D sharp (minor)":
					return KeySignature.dsharp;

				case "A sharp (minor)":
					return KeySignature.asharp;

				case "D (minor)":
					return KeySignature.d;

				case "G (minor)":
					return KeySignature.g;

				case "C (minor)":
					return KeySignature.c;

				case "F (minor)":
					return KeySignature.f;

				case "B flat (minor)":
					return KeySignature.bflat;

				case "E flat (minor)":
					return KeySignature.eflat;

				case "A flat (minor)":
					return KeySignature.aflat;

				default:
					return KeySignature.Empty;
			}
		}


		#endregion

		/// <summary>
		/// Returns a path to a temporary file.
		/// </summary>
		/// <param name="extension">File extension to be used for the temporary file.</param>
		/// <returns>String path to temporary file.</returns>
		public static string GetTempFileName(string extension)
		{
			// A new guid in "N" form makes each name unique within the temp folder.
			return TempPath + Guid.NewGuid().ToString("N").ToLower() + "." + extension;
		}


		/// <summary>
		/// Attempts to delete all temporary files found in the appropriate directory.
		/// </summary>
		public static void CleanupTempFiles()
		{
			CleanupTempFiles(true);
		}

		/// <summary>
		/// Attempts to delete all temporary files found in the appropriate directory.
		/// </summary>
		/// <param name="tempOnly">Indicates whether or not temporary files should be removed.</param>
		public static void CleanupTempFiles(bool tempOnly)
		{
			// The dialog is shown only when files exist, so there is no empty progress window.
			if (TempFilesExist)
			{
				ProgressDialog p = new ProgressDialog();
				p.Label = "Removing temporary files...";
				p.DoWork += DoCleanupTempFiles;
				
				p.ShowDialog(tempOnly);				
			}
		}


		/// <summary>
		/// Indicates whether or not there are files in the temp directory.
		/// </summary>
		public static bool TempFilesExist
		{
			get
			{
				string path = TempPath;
				if (!Directory.Exists(path))
				{
					return false;
				}

				string[] files = Directory.GetFiles(path);

				if (files.Length == 0)
				{
					return false;
				}

				return true;

			}
		}


		public static void DoCleanupTempFiles(object sender, ProgressedMethodArgs e)
		{
			string path = TempPath;
			if (!Directory.Exists(path))
			{
				AppUtilities.AppLog.WriteLine("Globals.DoCleanupTempFiles: \"" + path + "\" not found.");
				return;
			}

			string[] files = Directory.GetFiles(path);

			if (files.Length == 0)
			{
				return;
			}

			e.Value = 0;
			e.Maximum = files.Length;

			int count = 0;

			for (int i = 0; i < files.Length; ++i)
			{
				// Cancelling stops immediately and skips the summary log line.
				if (e.UserCancelled)
				{
					return;
				}

				string file = files[i];

				try
				{
					File.Delete(file);
					count++;
				}
				catch (Exception)
				{ }

				e.Value++;
				
			}

			AppUtilities.AppLog.WriteLine("Globals.DoCleanupTempFiles: removed " + count + " of " + e.Maximum + " temporary files.");

		}
		#endregion
	}
}
