using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace RENVATRA.Data {
	/// <summary>
	/// Maps SQL Server error numbers to DataException categories; numbers not in the list yield no
	/// match.
	/// </summary>
	public static class DataErrors {
		private static List<DataError> errors = new List<DataError>();

		static DataErrors() {
			errors = new List<DataError> {
				new DataError { SqlErrorNumber= 0, ErrorType=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 2, ErrorType=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 26, ErrorType=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 40, ErrorType=DataException.ServerInaccessible},
				new DataError { SqlErrorNumber= 207, ErrorType=DataException.SchemaInvalid},
				new DataError { SqlErrorNumber= 208, ErrorType=DataException.TableMissing},
				new DataError { SqlErrorNumber= 911, ErrorType=DataException.DatabaseMissing},
				new DataError { SqlErrorNumber= 916, ErrorType=DataException.ServerUnableToAccessDatabase},
				new DataError { SqlErrorNumber= 18456, ErrorType=DataException.LoginInvalid},
				new DataError { SqlErrorNumber= 1801, ErrorType=DataException.DatabaseAlreadyExists}
			};
		}

		/// <summary>
		/// Returns null when nothing matches, since List.Find does so for a reference type; callers
		/// must check before reading ErrorType.
		/// </summary>
		public static DataError Find(Predicate<DataError> predicate) {
			return errors.Find(predicate);
		}
	}
}
