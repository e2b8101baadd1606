/*
 * Turns a SqlException into one DataError per entry in its Errors collection. Each SQL error
 * number is sorted into a coarse DataException category, and the same number is also exposed as a
 * DataExceptionSpecific value.
 */
using System.Collections.Generic;

namespace RENVATRA.Data
{
    public class DataError
    {
		/// <summary>
		/// Coarse category. It stays Unrecognized for any number the switch does not list.
		/// </summary>
		public DataException ExceptionCategory { get; internal set; }
		public int SqlErrorNumber { get; internal set; }
		/// <summary>
		/// Casts the raw number directly, so it is meaningful only for numbers that
		/// DataExceptionSpecific defines.
		/// </summary>
		public DataExceptionSpecific SpecificError { get { return (DataExceptionSpecific)SqlErrorNumber; } }
		public string Message { get; internal set; }
		/// <summary>
		/// Returns an empty list if ex.Errors is empty.
		/// </summary>
		public static List<DataError> FromSqlException(System.Data.SqlClient.SqlException ex)
		{
			List<DataError> errors = new List<DataError>();
			for (int i = 0; i < ex.Errors.Count; ++i)
			{
				var error = new DataError();
				error.SqlErrorNumber = ex.Errors[i].Number;
				error.ExceptionCategory = DataException.Unrecognized;
				// Every entry gets the message of the whole exception, not the text of its own
				// SqlError.
				error.Message = ex.Message;
				// Several numbers share a category. For example, 229 and 916 both become
				// ServerConfigurationInvalid, and 233, 3621 and 8107 all become CommandFailed. A
				// number such as 2627 is traced to InvalidValue.
				switch (error.SqlErrorNumber)
				{
					case -2: // TIMEOUT EXPIRED
						error.ExceptionCategory = DataException.TimeoutExpired; break;
					case -1:
					case 2: // CAN'T CONNECT TO SERVER
					case 40: // DIFFICULTY CONNECTING
					case 0: // GENERIC SERVER CONNECT FAILURE
					case 26:
						error.ExceptionCategory = DataException.ServerInaccessible; break;
					case 207: // INVALID COLUMN NAME
						error.ExceptionCategory = DataException.SchemaInvalid; break;
					case 208: // INVALID OBJECT
						error.ExceptionCategory = DataException.ObjectMissing; break;
					case 229: case 7983: case 2557: case 2571:
						error.ExceptionCategory = DataException.ServerConfigurationInvalid; break;
					case 233:
						error.ExceptionCategory = DataException.CommandFailed; break;
					case 242: case 2627:
						error.ExceptionCategory = DataException.InvalidValue; break;
					case 802: case 6513: // OUT OF MEMORY
						error.ExceptionCategory = DataException.OutOfMemory; break;
					case 1801: // DATABASE ALREADY EXISTS
						error.ExceptionCategory = DataException.DatabaseAlreadyExists; break;
					case 911: // NO DATABASE
						error.ExceptionCategory = DataException.DatabaseMissing; break;
					case 916: // USER DONT HAVE PERMISSION FOR DATABASE
						error.ExceptionCategory = DataException.ServerConfigurationInvalid; break;
					case 945: // DATABASE FILES
					case 948:
						error.ExceptionCategory = DataException.DatabaseFilesInvalid; break;
					case 3621: // COMMAND CANCELED, TRIGGER
					case 8107:
						error.ExceptionCategory = DataException.CommandFailed; break;
					case 4121: case 6263:
						error.ExceptionCategory = DataException.ClrExecutionFailed; break;
					case 5118:
						error.ExceptionCategory = DataException.DatabaseFilesInvalid; break;
					case 18456: case 18461:
						error.ExceptionCategory = DataException.LoginInvalid; break;
				}
				errors.Add(error);
			}
			return errors;
		}

    }
}
