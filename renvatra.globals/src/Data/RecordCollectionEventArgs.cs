/*
 * Holds a record summary struct and several event-argument types that hand handlers a record, a
 * record with its recordset, a Guid, or a record object with a field name. Each type takes its
 * values in the constructor and only exposes them for reading. The two types that derive from
 * CancelEventArgs also carry the inherited Cancel flag, which a handler can set.
 */
using System;
using System.ComponentModel;

namespace RENVATRA.Data
{
	public struct RecordDescription
	{
		public string name;
		public DateTime modified;
		public string modifiedBy;

		/// <summary>
		/// Writes one tab-aligned line per field, each ending in CRLF. The name and modifiedBy
		/// lines are skipped when null, but the modified line is always written, so a default
		/// DateTime still prints.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			if(name != null)
				result.AppendFormat( "Name:       \t{0}\r\n", name );

			result.AppendFormat( "Modified:   \t{0}\r\n", modified );

			if( modifiedBy != null )
				result.AppendFormat( "Modified by:\t{0}\r\n", modifiedBy );

			return result.ToString();
		}
	}

	public sealed class RecordEventArgs: EventArgs
	{
		public RecordEventArgs( IRecord record )
		{
			this.record = record;
		}

		public IRecord Record
		{
			get
			{
				return record;
			}
		}
		private IRecord record;
	}

	public sealed class RecordCancelEventArgs: CancelEventArgs
	{
		public RecordCancelEventArgs( IRecord record )
		{
			this.record = record;
		}

		public IRecord Record
		{
			get
			{
				return record;
			}
		}
		private IRecord record;
	}

	public sealed class RecordAttachedEventArgs: EventArgs
	{
		public RecordAttachedEventArgs( IRecord record, IRecordset recordset )
		{
			this.record = record;
			this.recordset = recordset;
		}

		public IRecordset Recordset
		{
			get
			{
				return recordset;
			}
		}
		public IRecord Record
		{
			get
			{
				return record;
			}
		}

		private IRecord record;
		private IRecordset recordset;
	}

	public sealed class RecordDeletingEventArgs : CancelEventArgs
	{
		public readonly Guid id;

		/// <summary>
		/// The inherited Cancel flag lets a handler report back to whoever raised the event with
		/// this id.
		/// </summary>
		public RecordDeletingEventArgs( Guid id )
		{
			this.id = id;
		}
	}

	public sealed class RecordReloadedEventArgs : EventArgs
	{
		public readonly Guid id;

		public RecordReloadedEventArgs( Guid id )
		{
			this.id = id;
		}
	}

	public sealed class RecordsetFieldChangedEventArgs
	{
		/// <summary>
		/// This type derives directly from object, not from EventArgs, so it cannot be used where
		/// an EventArgs is required.
		/// </summary>
		public RecordsetFieldChangedEventArgs( object record, string field )
		{
			this.record = record;
			this.field = field;
		}

		public string Field
		{
			get
			{
				return field;
			}
		}
		public object Record
		{
			get
			{
				return record;
			}
		}

		private string field;
		private object record;
	}
}
