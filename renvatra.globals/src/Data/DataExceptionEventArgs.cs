using System;

namespace RENVATRA.Data
{
	using Controls;

	/// <summary>Contains the event data for the DataException event.</summary>
	public sealed class DataExceptionEventArgs : EventArgs
	{
		/// <summary>
		/// Handled and Resolved are independent flags, but Handled also reads as true whenever
		/// resolved is set.
		/// </summary>
		private bool resolved, handled;

		/// <summary>A new DataExceptionEventArgs instance.</summary>
		/// <param name="connection">The database connection.</param>
		/// <param name="ex">The specified data exception.</param>
		/// <param name="des">The specific database error.</param>
		/// <param name="commandText">The specific command text which caused the exception.</param>
		public DataExceptionEventArgs(IDataConnection connection, DataException ex, DataExceptionSpecific des, string commandText)
		{
			this.Connection = connection;
			this.CommandText = commandText;
			this.DataException = ex;
			this.DataExceptionSpecific = des;
		}


		/// <summary>The database connection.</summary>
		public IDataConnection Connection { get; private set; }

		/// <summary>A general description of the database exception.</summary>
		public DataException DataException { get; private set; }

		/// <summary>The specific database error.</summary>
		public DataExceptionSpecific DataExceptionSpecific { get; private set; }

		/// <summary>The specific command text which caused the exception.</summary>
		public string CommandText { get; private set; }

		/// <summary>Indicates whether the issue was actually resolved.</summary>
		public bool Resolved
		{
			get { return resolved; }
			set { resolved = value; }
		}

		/// <summary>Indicates that the event has been handled.</summary>
		public bool Handled
		{
			get
			{
				// always return true if resolved, since it implies that the event has been handled
				if (resolved) return true;

				return handled;
			}
			set { handled = value; }
		}


		/// <summary>Allows other event handlers to invoke the default event handling routines.</summary>
		public void InvokeDefaultHandler()
		{
			// Only login and server-access failures have a default handler; other exceptions leave
			// both flags unchanged.
			switch (DataException)
			{
				case DataException.LoginInvalid:
				case DataException.ServerInaccessible:
					// Marked handled before the attempt, so it stays handled even if
					// HandleServerNotFound returns false and Resolved stays false.
					this.Handled = true;
					this.Resolved = DataUtilities.HandleServerNotFound(Connection);
					break;
			}
		}
	}
}
