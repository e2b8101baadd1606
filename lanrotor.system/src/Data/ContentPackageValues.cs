/*
 * Keeps Guid-keyed binary values in the ContentPackageValues table through the module dictionary
 * base, and can query one value's stored length without loading its bytes.
 */
using System;
using System.Text;

using RENVATRA.Data;
using Module = LANROTOR.Data.ModuleBase;

namespace LANROTOR.Data
{
	public sealed class ContentPackageValues : ModuleDictionaryBase<Guid, byte[]>
	{
		private static RecordFieldSchema[] schema = new RecordFieldSchema[]
		{
			new RecordFieldSchema( "id", typeof( Guid ), true, false ),
			new RecordFieldSchema( "modified3", typeof( long ) ),
			new RecordFieldSchema( "value", typeof( byte[] ) )
		};

		/// <summary>
		/// The base is told to use "id" as the key column and "value" as the value column of this
		/// schema.
		/// </summary>
		public ContentPackageValues( Module module )
			:
			base( module, schema, "ContentPackageValues", "id", "value" )
		{
            WaitsForSave = true;
		}
		public int GetContentSize( Guid id )
		{
			StringBuilder command = new StringBuilder();
			command.Append( "SELECT Len([value]) FROM [" );
			// Square brackets quote the table name so a name containing spaces still parses.
			command.Append( TableName );
			command.Append( "]" );
			// Without a matching row the query returns no long and the size is 0. Only a long
			// result is accepted.
			command.Append( GetWhereClause( id, false ) );
			object result = ExecuteScalar( command.ToString() );
			if ( result is long )
				return (int)( (long)result );
			else
				return 0;
		}
		protected override byte[] PreLoadValue( object value )
		{
			return DataUtilities.PreLoadBinary( value );
		}
	}
}
