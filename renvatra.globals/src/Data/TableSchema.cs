/*
 * Describes a table as columns, indexes and a primary key, and turns that description into SQL
 * Server statements: a single CREATE TABLE script, or an ordered list of statements that reshapes
 * an existing table into a target description. GetAlterSchemaCommands does the comparison. It
 * passes one shared command list and a recreate-key flag by reference through the column and index
 * helpers, so the key is dropped at most once and added back at the end. Index drops are inserted
 * at the head of that list while every other statement is appended, which puts the drops before
 * column changes without a separate pass.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RENVATRA.Data
{
    public class TableSchema
    {
        /// <summary>
        /// Starts with empty column, key and index lists and a clustered key; Name stays null until
        /// it is set.
        /// </summary>
        public TableSchema()
        {
            Fields = new List<RecordFieldSchema>();
            PrimaryKey = new List<string>();
            IsPrimaryKeyUnclustered = false;
            Indices = new List<TableIndex>();
        }
        /// <summary>
        /// Column order here is the column order written into the CREATE TABLE statement.
        /// </summary>
        public List<RecordFieldSchema> Fields { get; private set; }
        public List<TableIndex> Indices { get; private set; }
        /// <summary>
        /// False means a clustered key; a change of this flag alone counts as a key change and
        /// rebuilds the key.
        /// </summary>
        public bool IsPrimaryKeyUnclustered { get; set; }
        public string Name { get; set;}
        public List<string> PrimaryKey { get; private set; }
        /// <summary>
        /// Columns are joined with commas inside one statement, then the key statement and, when
        /// includeIndices is true, one statement per index are appended to the same string.
        /// Example: fields a and b on table T give "CREATE TABLE [T] (a, b);" followed by the key
        /// statement.
        /// </summary>
        public string GetCreateTableCommand(bool includeIndices)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CREATE TABLE [");
            sb.Append(this.Name);
            sb.Append("] (");
            for (int i = 0; i < this.Fields.Count; ++i)
            {
                if(i > 0)
                {
                    sb.Append(", ");
                }
                RecordFieldSchema field = this.Fields[i];
                sb.Append(field.GetColumnSQL(true, true));
            }
            sb.Append(");");
            sb.Append(SqlHelper.GetAddPrimaryKeyCommand(this.Name, this.PrimaryKey, this.IsPrimaryKeyUnclustered));
            if(includeIndices)
            {
                foreach(TableIndex index in this.Indices)
                {
                    sb.Append(SqlHelper.GetAddIndexCommand(this.Name, index));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns the statements in the order they must run. Removed or changed indexes are dropped
        /// first, then a changed key, then columns, then indexes are added, and the key is added back
        /// last, once its columns have their final shape.
        /// </summary>
        public List<string> GetAlterSchemaCommands(TableSchema targetSchema)
        {
            List<string> commands = new List<string>();

            // Set when the key must be built again; the field helper can also set it, and once it
            // is true no further key drop is emitted.
            bool createPrimaryKey = false;
            if (!this.IsPrimaryKeyUnclustered.Equals(targetSchema.IsPrimaryKeyUnclustered)
                || !this.PrimaryKey.Equals2(targetSchema.PrimaryKey))
            {
                // A table with no key has nothing to drop, but the flag is still set so that a key
                // named by the target gets added.
                if(this.PrimaryKey.Count > 0)
                {
                    commands.Add(SqlHelper.GetDropPrimaryKeyCommand(this.Name));
                }
                createPrimaryKey = true;
            }

            this.GetAlterFieldsCommands(this.Fields, targetSchema.Fields, ref createPrimaryKey, ref commands);
            // Runs after the field commands, so its drops, inserted at the head, still land before
            // them while added indexes follow the column changes.
            TableSchema.GetAlterIndicesCommands(this.Name, this.Indices, targetSchema.Indices, this.Fields, targetSchema.Fields, ref commands);

            // An empty target key means the old key was dropped and nothing replaces it.
            if(createPrimaryKey && targetSchema.PrimaryKey.Count > 0)
            {
                commands.Add(SqlHelper.GetAddPrimaryKeyCommand(this.Name, targetSchema.PrimaryKey, targetSchema.IsPrimaryKeyUnclustered));
            }

            return commands;
        }
        public override bool Equals(object obj)
        {
            // The as cast gives null for any other type, which the typed overload turns into
            // false.
            return this.Equals(obj as TableSchema);
        }
        public bool Equals(TableSchema other)
        {
            if (other == null)
            {
                return false;
            }
            if (!this.Fields.Equals2(other.Fields))
            {
                return false;
            }
            if(!this.Indices.Equals2(other.Indices))
            {
                return false;
            }
            if(!this.IsPrimaryKeyUnclustered.Equals(other.IsPrimaryKeyUnclustered))
            {
                return false;
            }
            if(!string.Equals(this.Name, other.Name))
            {
                return false;
            }
            if(!this.PrimaryKey.Equals2(other.PrimaryKey))
            {
                return false;
            }
            return true;
        }
        public override int GetHashCode()
        {
            return this.Fields.GetHashCode()
                ^ this.Indices.GetHashCode()
                ^ this.IsPrimaryKeyUnclustered.GetHashCode()
                ^ this.Name.GetHashCode()
                ^ this.PrimaryKey.GetHashCode();
        }
        /// <summary>
        /// Drops come first, then alters and adds, all appended to the list. Before a column of the
        /// current key is dropped or altered, the key is dropped once, and the flag then makes
        /// GetAlterSchemaCommands add the target key back last. Example: with key [Id] and Id
        /// changed from int to bigint, the output is drop key, alter Id, then add key.
        /// </summary>
        private void GetAlterFieldsCommands(List<RecordFieldSchema> actualFields, List<RecordFieldSchema> intendedFields, ref bool createPrimaryKey, ref List<string> commands)
        {
            for(int i = 0; i < actualFields.Count; ++i)
            {
                RecordFieldSchema actualField = actualFields[i];
                // A column missing from the target under any letter case is dropped.
                if(!intendedFields.Exists((RecordFieldSchema field) => string.Equals(field.name, actualField.name, StringComparison.OrdinalIgnoreCase)))
                {
                    if(createPrimaryKey == false && this.PrimaryKey.Contains(actualField.name))
                    {
                        commands.Add(SqlHelper.GetDropPrimaryKeyCommand(this.Name));
                        createPrimaryKey = true;
                    }
                    commands.Add(SqlHelper.GetDropFieldCommand(this.Name, actualField.name));
                }
            }

            foreach(RecordFieldSchema intendedField in intendedFields)
            {
                bool foundMatch = false;
                for(int i = 0; i < actualFields.Count; ++i)
                {
                    RecordFieldSchema actualField = actualFields[i];
                    // Names are compared the way SQL Server compares them, without case, so "Id"
                    // against "ID" is the same column and keeps its data.
                    if(actualField.name.Equals(intendedField.name, StringComparison.OrdinalIgnoreCase))
                    {
                        if(!actualField.Equals(intendedField))
                        {
                            if (createPrimaryKey == false && this.PrimaryKey.Contains(actualField.name))
                            {
                                commands.Add(SqlHelper.GetDropPrimaryKeyCommand(this.Name));
                                createPrimaryKey = true;
                            }
                            commands.Add(SqlHelper.GetAlterFieldCommand(this.Name, actualField, intendedField));
                        }
                        foundMatch = true;
                        break;
                    }
                }
                // No existing column has this name, so it is new and is added.
                if(!foundMatch)
                {
                    commands.Add(SqlHelper.GetAddFieldCommand(this.Name, intendedField));
                }
            }
        }
        /// <summary>
        /// Index drops are inserted at position 0, ahead of every statement already in the list
        /// including a key drop, while new or rebuilt indexes are appended after the column
        /// changes. Because each drop goes to the front, several drops end up in reverse order of
        /// discovery.
        /// </summary>
        private static void GetAlterIndicesCommands(string tableName, List<TableIndex> actualIndices, List<TableIndex> intendedIndices, List<RecordFieldSchema> actualFields, List<RecordFieldSchema> intendedFields, ref List<string> commands)
        {
            for(int i = 0; i < actualIndices.Count; ++i)
            {
                TableIndex actual = actualIndices[i];
                // An index whose name no longer appears in the target is dropped.
                if(!intendedIndices.Contains(actual.Name, (TableIndex index) => index.Name))
                {
                    commands.Insert(0, SqlHelper.GetDropIndexCommand(tableName, actual.Name));
                }
            }

            foreach(TableIndex intended in intendedIndices)
            {
                bool foundMatch = false;
                for(int i = 0; i < actualIndices.Count; ++i)
                {
                    TableIndex actual = actualIndices[i];
                    // Index names match here with case-sensitive ordinal equality. Example: an
                    // index on Name, with Name changed from nvarchar(50) to nvarchar(100), finds
                    // that the actual Name field equals no intended field, so the index is dropped
                    // at the front and added again after the ALTER.
                    if(actual.Name.Equals(intended.Name))
                    {
                        // A changed index, or one covering a column that is altered or dropped,
                        // is dropped and foundMatch stays false, so the same index is added again
                        // below.
                        if(!actual.Equals(intended) || Array.Exists(actual.FieldNames, (string field) => !intendedFields.Contains(actualFields.Find((RecordFieldSchema f) => string.Equals(f.name, field, StringComparison.OrdinalIgnoreCase)))))
                        {
                            commands.Insert(0, SqlHelper.GetDropIndexCommand(tableName, actual.Name));
                        }
                        else
                        {
                            foundMatch = true;
                        }
                        break;
                    }
                }
                // Reached both for a new index and for one dropped above.
                if(!foundMatch)
                {
                    commands.Add(SqlHelper.GetAddIndexCommand(tableName, intended));
                }
            }
        }
    }
}
