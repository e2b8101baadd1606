/*
 * Maps SQL Server error numbers to the program's DataException categories through a fixed list
 * that the static constructor builds once. Callers search that list with a predicate through Find.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace RENVATRA.Data {
	public static class DataErrors {
		/// <summary>
		/// This initial list is replaced by the one the static constructor builds.
		/// </summary>
		private static List<DataError> errors = new List<DataError>();

		static DataErrors() {
			// Several numbers share the ServerInaccessible category, and a number absent from this
			// list produces no match.
			errors = new List<DataError> {
				new DataError { SqlErrorNumber= 0, ExceptionCategory=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 2, ExceptionCategory=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 26, ExceptionCategory=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 40, ExceptionCategory=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 207, ExceptionCategory=DataException.SchemaInvalid},
				new DataError { SqlErrorNumber= 208, ExceptionCategory=DataException.ObjectMissing},
				new DataError { SqlErrorNumber= 911, ExceptionCategory=DataException.DatabaseMissing},
				new DataError { SqlErrorNumber= 916, ExceptionCategory=DataException.ServerConfigurationInvalid},
				new DataError { SqlErrorNumber= 18456, ExceptionCategory=DataException.LoginInvalid},
				new DataError { SqlErrorNumber= 1801, ExceptionCategory=DataException.DatabaseAlreadyExists}
			};
		}

		/// <summary>
		/// Returns null when nothing matches, since List.Find does so for a reference type; callers
		/// must check before reading ExceptionCategory.
		/// </summary>
		public static DataError Find(Predicate<DataError> predicate) {
			// List.Find returns the first match in list order, so if a number were listed twice,
			// the earlier entry would win.
			return errors.Find(predicate);
		}
	}
}
