/*
 * Stores migration diffs, grouped by module and table, in an Open Packaging Conventions package
 * and reads them back. Saving writes one part per table at "/DatabaseName/TableName.sql" holding
 * that table's command text. Reading turns each part's path back into a module name and a table
 * name, groups parts that share a module name under one module, and parses each part's text
 * through the table's ReadCommands.
 */
namespace RENVATRA.Data.Migration {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Packaging;

	using RENVATRA.Controls;

	public static class MigrationUtilities {
		private const int STRINGBITE = 1024;

		public static void SaveDiffs(IEnumerable<dModule> moduleDiffs, string outputPath, IProgress e) {
			// FileMode.Create overwrites any existing file at the path.
			using (FileStream outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.ReadWrite)) {
				SaveDiffs(moduleDiffs, outputStream, e);
			}
		}

		/// <summary>Writes the given diffs to a stream </summary>
		/// <param name="moduleDiffs">A collection of module diff objects to be saved in the stream</param>
		/// <param name="outputStream">A stream to be written to</param>
		/// <param name="e">An object to be updated with progress while the diffs are being written</param>
		public static void SaveDiffs(IEnumerable<dModule> moduleDiffs, Stream outputStream, IProgress e) {
			using (Package package = Package.Open(outputStream, FileMode.Create, FileAccess.ReadWrite)) {
				string path;
				foreach (dModule module in moduleDiffs) {
					foreach (dTable table in module.TableDiffs) {
						// Example: module "Sales" with table "Orders" gives the part path
						// "/Sales/Orders.sql", which ReadDiffs splits back into those two names.
						path = "/" + module.DatabaseName + "/" + table.TableName + ".sql";
						package.CreatePart(path, table.CommandsText.ToString(), "text/plain", CompressionOption.Maximum);
					}
				}
			}
		}

		public static bool ReadDiffs(string path, out List<dModule> diffs, IProgress e) {
			using (FileStream inputStream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
				return ReadDiffs(inputStream, out diffs, e);
			}
		}

		public static bool ReadDiffs(Stream inputStream, out List<dModule> diffs, IProgress e) {
			// Assigned before anything can fail, so callers always get a list; after a failure it
			// holds whatever was read so far.
			diffs = new List<dModule>();
			try {
				using (Package package = Package.Open(inputStream, FileMode.Open, FileAccess.Read)) {
					string originalPath;
					string moduleName;
					string tableName;
					dModule module;
					dTable table;
					foreach (PackagePart part in package.GetParts()) {
						originalPath = part.Uri.OriginalString;
						// For "/Sales/Orders.sql" the directory part is a leading separator plus
						// "Sales"; trimming either kind of separator leaves "Sales".
						moduleName = Path.GetDirectoryName(originalPath).Trim('\\', '/');
						tableName = Path.GetFileNameWithoutExtension(originalPath);
						// Module names are matched with case-sensitive ordinal equality, so
						// "Sales" and "sales" become separate modules.
						module = diffs.Find(diff => diff.DatabaseName.Equals(moduleName));
						if (module == null) {
							module = new dModule();
							module.DatabaseName = moduleName;
							diffs.Add(module);
						}
						table = new dTable();
						table.TableName = tableName;
						// The table is added before its text is read, so a part that fails to read
						// still leaves its table in the result.
						module.TableDiffs.Add(table);

						Stream inputPartStream = null;
						try {
							inputPartStream = part.GetStream(FileMode.Open, FileAccess.Read);
							table.ReadCommands(inputPartStream.ReadAllText());
						} catch (Exception ex) {
							// A failure on one part is logged, and the loop moves on to the next
							// part.
							AppUtilities.AppLog.WriteLine("MigrationUtilities.ReadDiffs: " + ex.Message);
						} finally {
							if (inputPartStream != null) inputPartStream.Close();
						}
					}
				}
			} catch (Exception ex) {
				// A failure to open or enumerate the package is logged and reported to the caller
				// as false.
				AppUtilities.AppLog.WriteLine("MigrationUtilities.ReadDiffs: " + ex.Message);
				return false;
			}
			return true;
		}
	}
}
