/*
 * Specialises the dictionary so each key maps to a list of values stored in one column. It adds
 * helpers to add a single value to a key's list and to fetch the lists of many keys in one query.
 * Add reads, extends and writes back the whole list through the indexer, so deferred saving and
 * change events follow the base rules. The batch reads go straight to the table and bypass the
 * cache and pending changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Data;

namespace RENVATRA.Data
{
    public abstract class IndexBase<KeyT, ValueT> : DictionaryBase<KeyT, List<ValueT>>
    {
        #region Constructors

        protected IndexBase(
            IDataConnection connection,
            RecordFieldSchema[] schema,
            string[] primaryKey,
            string tableName,
            string keyName,
            string valueName
        )
            : base(connection, schema, primaryKey, tableName, keyName, valueName)
        {
        }

        protected IndexBase(
            IDatabase database,
            RecordFieldSchema[] schema,
            string[] primaryKey,
            string tableName,
            string keyName,
            string valueName
        )
            : base(database, schema, primaryKey, tableName, keyName, valueName)
        {
        }

        #endregion


        #region Methods

        /// <summary>
        /// A key without a row starts a new list, and a value already present is ignored, so lists
        /// hold distinct values by List.Contains equality. Example: with K holding [1,2], Add(K,2)
        /// returns at once and Add(K,3) writes [1,2,3].
        /// </summary>
        public void Add(KeyT key, ValueT value)
        {
            List<ValueT> valuesList = new List<ValueT>();
            if (this.ContainsKey(key))
            {
                valuesList = this[key];
            }
            if (valuesList.Contains(value)) { return; }
            valuesList.Add(value);
            this[key] = valuesList;
        }

        /// <summary>
        /// An empty key list returns an empty list without querying. Otherwise the per-key lists
        /// are merged according to mode by CollectionUtilities.CombineCollections.
        /// </summary>
        public List<ValueT> GetValues(IList<KeyT> keys, CollectionCombineMode mode)
        {
            List<ValueT> values;
            if (keys.Count == 0)
            {
                values = new List<ValueT>();
            }
            else
            {

                var keysStructs = GetValues(keys);
                values = CollectionUtilities.CombineCollections(keysStructs.Values, mode);
            }
            return values;
        }

        public virtual ValuesByKey GetValues(IList<KeyT> keys)
        {
            return GetValues(keys, false);
        }

        /// <summary>
        /// Builds one SELECT whose WHERE ORs one condition per key, using LIKE instead of = when
        /// wildcards are allowed, so a pattern key can match several stored keys. Rows whose value
        /// does not load to a list are skipped, and Dictionary.Add throws if two rows carry the
        /// same key. With no keys, no query runs and the result is empty.
        /// </summary>
        public virtual ValuesByKey GetValues(IList<KeyT> keys, bool allowWildcards)
        {
            var values = new ValuesByKey();
            if (keys.Count > 0)
            {
                object valueObj;
                List<ValueT> valueList;
                KeyT key;
                IDataReader reader = null;
                try
                {
                    StringBuilder sql = new StringBuilder();
                    sql.Append("SELECT [");
                    sql.Append(keyFieldName);
                    sql.Append("], [");
                    sql.Append(valueFieldName);
                    sql.Append("] FROM [");
                    sql.Append(TableName);
                    sql.Append("]");
                    sql.Append(" WHERE ");
                    sql.Append("(");
                    for (int i = 0; i < keys.Count; i++)
                    {
                        key = keys[i];
                        if (i > 0) { sql.Append(" OR "); }
                        sql.Append("(");
                        sql.Append("[");
                        sql.Append(keyFieldName);
                        sql.Append("]");
                        if (allowWildcards)
                        {
                            sql.Append(" LIKE ");
                        }
                        else
                        {
                            sql.Append("=");
                        }
                        sql.Append(DataUtilities.FormatSQLValue(PreSaveKey(key)));
                        sql.Append(")");
                    }
                    sql.Append(")");

                    reader = ExecuteReader(sql.ToString());
                    while (reader.Read())
                    {
                        key = PreLoadKey(reader.GetValue(0));
                        valueObj = reader.GetValue(1);
                        valueList = PreLoadValue(valueObj);
                        if (valueList != null)
                        {
                            values.Add(key, valueList);
                        }
                    }
                }
                finally
                {
                    // The reader is closed even when building the result throws.
                    if (reader != null) { reader.Close(); }
                }
            }
            return values;
        }

        #endregion


        #region Inner Classes

        public class ValuesByKey : Dictionary<KeyT, List<ValueT>>
        {
        }

        #endregion
    }
}
