/*
 * Copies the tables of an old user.mdb database into the program's user module and reports
 * progress on e as it goes. DoMigration finds the file, opens an OleDb connection and opens the
 * user module, creating it first if Globals.user is null. It then copies the common elements, each
 * table and the comments in a fixed sequence. After each step it advances e.Value and checks
 * e.UserCancelled. A missing file or a cancel returns at once, any exception is logged instead of
 * thrown, and the connection is disposed on every path.
 */
using System;
using System.Data.OleDb;

using RENVATRA.Controls;

using LANROTOR.Data;

namespace LANROTOR.Legacy
{
	public static class MigrateUser
	{
		/// <summary>
		/// Migrates without overwriting records that already exist in the user module.
		/// </summary>
		public static void DoMigration(ProgressedMethodArgs e)
		{
			DoMigration(false, e);
		}

		/// <summary>
		/// This method recreates a new user module and copies
		/// the contents of the old user.mdb into it.
		/// </summary>
		public static void DoMigration(bool overwriteExistingRecords, ProgressedMethodArgs e)
		{
			OleDbConnection connU = null;
			// This is stored in shared static state before any copy step runs, so every
			// MigrationUtilities call below sees the same overwrite choice.
			MigrationUtilities.OverwriteExistingRecords = overwriteExistingRecords;

			// Fourteen matches the e.Value++ steps below: one after the file is found, one after
			// the module is opened, and one after each of the twelve copy steps.
			e.Maximum = 14;
			e.Value = 0;

			try
			{
				try
				{
					string dbU = null;

					e.Log("Looking for user.mdb...");
					if (LegacyPaths.TryGettingDataPath(ref dbU))
					{
						e.Log("\tuser.mdb found.", false);
						RENVATRA.AppUtilities.AppLog.WriteLine("user.mdb: \"" + dbU + "\"");
					}
					else
					{
						e.Log("\tuser.mdb not found.", false);
						// Returning here still runs the finally block but skips the label reset at
						// the end, so the label keeps the last message set; the cancel returns
						// below behave the same way.
						return;
					}
					// The folder from TryGettingDataPath is joined by plain concatenation, so it
					// must already end with a directory separator.
					dbU += "user.mdb";
					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					e.Log("Opening user.mdb...");
					connU = MigrationUtilities.GetConnection(dbU);

					// An existing user module is reused; a new one is created, in editor mode,
					// only when the field is null.
					if (Globals.user == null)
					{
						Globals.user = new UserModule("renvatra_lanrotor_user", Globals.Preferences.UserName, ModuleOpenMode.Editor);
					}

					// The second bar counts the user module's tables; it is set once the module
					// exists, since there may be none before.
					e.Maximum2 = (int)Globals.User.Count;
					e.Value2 = 0;
					e.ShowValue2 = true;

					// The module must be opened before its state string is set and before any
					// table is written into it.
					Globals.User.Open(e.GetIProgressForValue2(), 1);
					Globals.User.SetStateString(RENVATRA.Data.DataUtilities.GetState());

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.PopulateUserCommonElements(connU, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "CopyrightHolders", Globals.User.CopyrightHolders, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "Tunes", Globals.User.Tunes, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "Collects", Globals.User.Collects, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "Hymns", Globals.User.Hymns, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "Liturgies", Globals.User.Liturgies, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					// Comments go through their own routine rather than MigrateTable, between the
					// liturgies and the locations.
					MigrationUtilities.MigrateComments(connU, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "Locations", Globals.User.Locations, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "ReportQueue", Globals.User.ReportQueue, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "Services", Globals.User.Services, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "SlideTemplates", Globals.User.SlideTemplates, e);

					e.Value++;
					if (e.UserCancelled) { e.Log("User Cancelled"); return; }

					MigrationUtilities.MigrateTable(connU, "Stylesheets", Globals.User.Stylesheets, e);

					e.Value++;
				}
				catch (Exception x)
				{
					// The message is logged without touching the label. The exception does not
					// reach the caller, and execution continues past the finally block to the
					// label reset.
					e.Log(x.GetType().Name + ": " + x.Message, false);
				}
			}
			finally
			{
				// This runs on every exit, including the early returns and a caught exception.
				if (connU != null)
				{
					connU.Dispose();
				}
				connU = null;
			}

			e.Label = "";
		}
	}
}
