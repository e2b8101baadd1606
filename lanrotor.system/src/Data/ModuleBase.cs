/*
 * Base for every module database. It pairs the Database connection with the module's ID, its open
 * mode and its shared tables (categories, content package values, content types, and a scripture
 * index and a word index). RegenerateIndices counts the records in each recordset and then runs
 * DoRegenerateIndices inside a progress dialog. That step builds both indices in memory and then
 * copies them into the index tables. HandleException tries to resolve known SQL Server failures:
 * it installs the extension assembly and aggregates into master, enables CLR execution, or runs an
 * outside repair program, and it always passes the error on to the base handler.
 */
namespace LANROTOR.Data
{
	using RENVATRA;
	using RENVATRA.Controls;
	using RENVATRA.Data;
	using RENVATRA.Dialogs;
	using LANROTOR.Data.Indexing;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows;

	public abstract partial class ModuleBase : Database, IModule
	{
		/// <summary>
		/// Name under which the extension assembly is registered in master, and the file beside the
		/// executable that it is created from.
		/// </summary>
		private const string ASSEMBLY_NAME = "RENVATRA.Extensions";
		private const string ASSEMBLY_FILENAME = "renvatra.sqlextensions.dll";

		private Guid id;
		private ModuleOpenMode openMode;

		private Categories categories;
		private ContentPackageValues contentPackageValues;
		private ContentTypes contentTypes;

		private ModuleScriptureIndex moduleScriptureIndex;
		private ModuleWordIndex moduleWordIndex;

		#region Constructors :: Protected
		protected ModuleBase(string databaseName, Guid id, ModuleOpenMode openMode)
			: base(databaseName, Globals.Preferences)
		{
			this.id = id;
			this.openMode = openMode;
			// A module opened in Builder mode is read-only.
			IsReadOnly = this.openMode == ModuleOpenMode.Builder;

			// Follows preference changes so that edited SQL credentials reach this connection.
			Globals.Preferences.PropertyChanged += Preferences_PropertyChanged;
			
			// These three tables are made at construction; the two index tables are made lazily on
			// first access.
			categories = new Categories(this);
			contentPackageValues = new ContentPackageValues(this);
			contentTypes = new ContentTypes(this);
		}
		#endregion

		#region Public :: Properties
		public Guid ID
		{
			get	{ return id; }
		}

		public ModuleOpenMode OpenMode
		{
			get { return openMode; }
		}

		public Categories Categories
		{
			get { return categories; }
		}

		public ContentPackageValues ContentPackageValues
		{
			get { return contentPackageValues; }
		}

		public ContentTypes ContentTypes
		{
			get { return contentTypes; }
		}

		public virtual ModuleScriptureIndex ScriptureIndex
		{
			get
			{
				// Created on first access. GetAllTables reads this property, so listing the tables
				// also creates the index.
				if (moduleScriptureIndex == null)
				{
					moduleScriptureIndex = new ModuleScriptureIndex(this);
				}

				return moduleScriptureIndex;
			}
		}

		public virtual ModuleWordIndex WordIndex
		{
			get
			{
				if (moduleWordIndex == null)
				{
					moduleWordIndex = new ModuleWordIndex(this);
				}

				return moduleWordIndex;
			}
		}
		#endregion

		#region Public :: Properties (Abstract)
		public abstract bool HasProperties{ get; }
		#endregion

		#region Public :: Methods (Abstract)
		public abstract void EditProperties();
		#endregion

		#region Public :: Methods
		public virtual void RegenerateIndices()
		{
			// Start out by erasing the indices
			WordIndex.Erase();
			ScriptureIndex.Erase();

			// Create a temporary progress dialog b/c this can take a while
			IRecordsetCollection recordsets = Recordsets;
			IModuleRecordset recordset;
			int total = 0;
			for (int index = 0; index < recordsets.Count; ++index)
			{
				recordset = (IModuleRecordset)recordsets[index];
				if (!recordset.IsOpen)
				{
					// Recordsets are opened as needed so that their Count can be read, using the
					// module's read-only flag.
					recordset.Open(IsReadOnly, null, 1d);
				}

				// Each record counts once for each index it belongs to. For example, 10 records in
				// both indices add 20, which matches the two increments per record in
				// DoRegenerateIndices.
				int count = recordset.Count;
				if (recordset.BelongsInVerseIndex)
				{
					total += count;
				}
				if (recordset.BelongsInWordIndex)
				{
					total += count;
				}
			}
			// With nothing to index, the method returns early; the indices stay erased and
			// CreateIndices is not called.
			if (total == 0)
			{
				return;
			}
			ProgressDialog dialog = new ProgressDialog(false, true, false);
			dialog.Label = "Building indices...";
			dialog.Maximum = total;
			dialog.DoWork += DoRegenerateIndices;
			dialog.ShowDialog();

			// Then tell the indices to actually store their information
			WordIndex.CreateIndices();
			// This runs after the dialog closes, whether the work finished or was cancelled.
			ScriptureIndex.CreateIndices();
		}

		/// <summary>
		/// Method returns false recordsetName doesn't correspond to a known recordset, or the recordID doesn't correspond to an actual record in that recordset.
		/// </summary>
		public bool TryFindingRecord(string recordsetName, Guid recordID, ref IModuleRecord result)
		{
			// Looks up the recordset by name; a missing recordset, or one that is not a module
			// recordset, returns false.
			IModuleRecordset recordset = _IEnumerableITableExtensions.Find(this, recordsetName) as IModuleRecordset;
			if (recordset == null)
			{
				return false;
			}
			return recordset.TryFind(recordID, ref result);
		}

		public bool RepairInstallation()
		{
			// The database's connections are closed first so that repair.exe can take its own
			// connection.
			if (!KillConnections())
			{
				return false;
			}

			// Start a process that holds a connection to repair the database
			ProcessStartInfo start = new ProcessStartInfo();
			start.FileName = RENVATRA.AppUtilities.ExecutableDirectory + "repair.exe";
			start.Arguments = DatabaseName;
			// as a large database, this can take a couple moments
			Process pro = Process.Start(start);
			pro.WaitForExit();

			// Only exit code 0 reopens this module's connection and reports success.
			if (pro.ExitCode == 0) // success
			{
				Connection.Open();
				return true;
			}
			return false; // Something must have gone wrong -- otherwise this app would have crashed. Can't recover from this situation though...
		}
		#endregion

		#region Private :: Methods
		/// <summary>
		/// Runs as the progress dialog's work. Records are first collected into in-memory indices
		/// while Value advances. Then each key is copied into the index tables while Value2
		/// advances. Cancelling during the first phase writes nothing, but cancelling during the
		/// second phase keeps the keys already written.
		/// </summary>
		private void DoRegenerateIndices(object sender, ProgressedMethodArgs e)
		{
			IRecordsetCollection recordsets = Recordsets;
			IModuleRecordset recordset;
			ScriptureIndex scriptureIndex = new ScriptureIndex();
			WordIndex wordIndex = new WordIndex();
			for (int rIndex = 0; rIndex < recordsets.Count; ++rIndex)
			{
				recordset = (IModuleRecordset)recordsets[rIndex];
				if (recordset.BelongsInVerseIndex || recordset.BelongsInWordIndex)
				{
					foreach (IModuleRecord record in recordset)
					{
						if (e.UserCancelled)
						{
							return;
						}
						
						// First apply a record to the scripture index
						if (recordset.BelongsInVerseIndex)
						{
							record.PopulateScriptureIndex(scriptureIndex);
							++e.Value;
						}

						// Then apply a record to the word index
						if (recordset.BelongsInWordIndex)
						{
							record.PopulateWordIndex(wordIndex);
							++e.Value;
						}
					}
				}
			}

			// Now to save both indices
			e.Value2 = 0;
			// The second progress bar spans the total key count of both in-memory indices.
			e.Maximum2 = scriptureIndex.KeyCount + wordIndex.KeyCount;
			e.Label = "Saving indices...";
			foreach (int key in scriptureIndex.Keys)
			{
				if (e.UserCancelled)
				{
					return;
				}

				ScriptureIndex.AddValues(key, scriptureIndex[key]);
				++e.Value2;
			}
			foreach (string key in wordIndex.Keys)
			{
				if (e.UserCancelled)
				{
					return;
				}

				WordIndex.AddValues(key, wordIndex[key]);
				++e.Value2;
			}
		}
		#endregion

		#region Protected :: Methods
		protected override ITableCollection GetAllTables()
		{
			// Adds the module's own tables to those of the base, including both index tables.
			ITableCollection tables = base.GetAllTables();

			tables.Add(ContentPackageValues);
			tables.Add(ContentTypes);
			tables.Add(Categories);

			tables.Add(ScriptureIndex);
			tables.Add(WordIndex);

			return tables;
		}
		#endregion

		#region Event Handlers
		private void Preferences_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the three SQL credential properties are handled; any other property change is
			// ignored.
			switch (e.PropertyName)
			{
				case "SqlAuthentication":
					Authentication = Globals.Preferences.SqlAuthentication;
					break;

				case "SqlUsername":
					Username = Globals.Preferences.SqlUsername;
					break;

				case "SqlPassword":
					Password = Globals.Preferences.SqlPassword;
					break;
			}
		}

		protected override void HandleException(object sender, DataExceptionEventArgs e)
		{
			switch (e.DataExceptionSpecific)
			{
				case DataExceptionSpecific.AggregatorNotFound:
					// A missing aggregate is treated as resolved only if the whole install into
					// master succeeds.
					if (InstallSqlExtensionAssembly(e.Connection as SqlConnectionEx))
					{
						e.Resolved = true;
					}
					break;

				case DataExceptionSpecific.ClrExecutionDisabled:
					// Marked resolved when the Try wrapper reports that enabling CLR execution
					// succeeded.
					if (_SystemExtensions.Try(((SqlConnectionEx)e.Connection).EnableClrExecution))
					{
						e.Resolved = true;
					}
					break;
				
				case DataExceptionSpecific.DatabaseFilesInaccessible:
					// Repair runs only if the user agrees, and Yes is the default button.
					if (MessageBox.Show("The database \"" + DatabaseName + "\" appears to be missing or corrupted. Would you like Lutheran Service Builder to repair it?",
						"Repair - " + AppUtilities.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.Yes) == MessageBoxResult.Yes)
					{
						if (RepairInstallation())
						{
							e.Resolved = true;
						}
					}
					break;
			}
			// The base handler is called in every case, whether or not the error was resolved.
			base.HandleException(sender, e);
		}
		#endregion

		#region Private :: Methods
		private static bool? DoesAssemblyExist(SqlConnectionEx connection)
		{
			// Null means the check itself failed and was logged, which differs from false, meaning
			// the assembly is absent.
			bool? result;
			try
			{
				result = connection.AssemblyExists(ModuleBase.ASSEMBLY_NAME);
			}
			catch (Exception x)
			{
				AppUtilities.AppLog.WriteLine("ModuleBase.DoesAssemblyExist: " + x.Message);
				result = null;
			}
			return result;
		}

		private static bool? DoesAggregatorExist(SqlConnectionEx connection, string aggregatorName)
		{
			bool? result;
			try
			{
				result = connection.AggregatorExists(aggregatorName);
			}
			catch (Exception x)
			{
				AppUtilities.AppLog.WriteLine("ModuleBase.DoesAggregatorExist: " + x.Message);
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Installs the SQL Server extension assembly (RENVATRA.Extensions, the ConcatA and
		/// ConcatCSV aggregates the index queries call as master.dbo.*) into master: the assembly
		/// from the file beside the application, then each aggregate that is missing. Returns
		/// false, after logging, when a check or a step fails; the connection is switched back to
		/// its own database either way.
		/// </summary>
		private static bool InstallSqlExtensionAssembly(SqlConnectionEx connection)
		{
			// A connection that is not a SqlConnectionEx arrives here as null and returns false.
			if (connection == null)
			{
				return false;
			}
			try
			{
				// The assembly and aggregates are registered in master, so the connection switches
				// there first.
				connection.UseDatabase("master");
				bool? assemblyExists = DoesAssemblyExist(connection);
				if (assemblyExists == null)
				{
					return false;
				}
				if (assemblyExists == false)
				{
					connection.CreateAssembly(ASSEMBLY_NAME, RENVATRA.AppUtilities.ExecutableDirectory + ASSEMBLY_FILENAME);
				}
				foreach (string aggregatorName in new string[] { "ConcatA", "ConcatCSV" })
				{
					bool? aggregatorExists = DoesAggregatorExist(connection, aggregatorName);
					// If it cannot be told whether the aggregate exists, installation stops with
					// false.
					if (aggregatorExists == null)
					{
						return false;
					}
					if (aggregatorExists == false)
					{
						// Each aggregate is created from the assembly with nvarchar(4000) as its
						// input and result type.
						connection.CreateAggregator(aggregatorName, ASSEMBLY_NAME, "nvarchar(4000)", "nvarchar(4000)");
					}
				}
				return true;
			}
			catch (Exception x)
			{
				AppUtilities.AppLog.WriteLine("ModuleBase.InstallSqlExtensionAssembly: " + x.Message);
				return false;
			}
			finally
			{
				try
				{
					// Errors while switching back are only logged, so they cannot replace the
					// return value.
					connection.UseDatabase(connection.InitialDatabase);
				}
				catch (Exception x)
				{
					AppUtilities.AppLog.WriteLine("ModuleBase.InstallSqlExtensionAssembly: " + x.Message);
				}
			}
		}
		#endregion


		#region IModule Members
		/// <summary>
		/// The explicit IModule members expose the Database's own IsReadOnly and Username.
		/// </summary>
		bool IModule.IsReadOnly
		{
			get { return IsReadOnly; }
		}

		string IModule.Username
		{
			get { return Username; }
		}
		#endregion
	}
}
