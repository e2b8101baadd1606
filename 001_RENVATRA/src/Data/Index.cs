using System;
using System.Collections;
using System.Collections.Generic;

namespace RENVATRA.Data
{
    /// <summary>
    /// An in-memory index that maps each key to a list of values (a multimap). Adding under a
    /// key that is already present appends to that key's list.
    /// </summary>
    public class Index<KeyT, ValueT> : IEnumerable<KeyValuePair<KeyT, List<ValueT>>>
    {
        private Dictionary<KeyT, List<ValueT>> lists = new Dictionary<KeyT, List<ValueT>>();

        /// <summary>
        /// The values stored under key. A key that is not present gives an empty list that is not
        /// stored in the index.
        /// </summary>
        public List<ValueT> this[KeyT key]
        {
            get
            {
                List<ValueT> values;
                if (this.lists.TryGetValue(key, out values)) return values;
                return new List<ValueT>();
            }
            set { this.lists[key] = value; }
        }

        public ICollection<KeyT> Keys
        {
            get { return this.lists.Keys; }
        }

        public ICollection<List<ValueT>> Values
        {
            get { return this.lists.Values; }
        }

        public int KeyCount
        {
            get { return this.lists.Count; }
        }

        /// <summary>
        /// The number of values under all keys together.
        /// </summary>
        public int ValueCount
        {
            get
            {
                int count = 0;
                foreach (List<ValueT> values in this.lists.Values) count += values.Count;
                return count;
            }
        }

        public bool Contains(KeyT key)
        {
            return this.lists.ContainsKey(key);
        }

        public void Add(KeyT key, ValueT value)
        {
            GetOrCreateList(key).Add(value);
        }

        public void Add(KeyT key, IEnumerable<ValueT> values)
        {
            GetOrCreateList(key).AddRange(values);
        }

        public bool Remove(KeyT key)
        {
            return this.lists.Remove(key);
        }

        public void Clear()
        {
            this.lists.Clear();
        }

        /// <summary>
        /// Returns a new index with every value as a key and the keys it was stored under as its
        /// values.
        /// </summary>
        public Index<ValueT, KeyT> Reverse()
        {
            Index<ValueT, KeyT> reversed = new Index<ValueT, KeyT>();
            foreach (KeyValuePair<KeyT, List<ValueT>> pair in this.lists)
            {
                foreach (ValueT value in pair.Value) reversed.Add(value, pair.Key);
            }
            return reversed;
        }

        public IEnumerator<KeyValuePair<KeyT, List<ValueT>>> GetEnumerator()
        {
            return this.lists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private List<ValueT> GetOrCreateList(KeyT key)
        {
            List<ValueT> values;
            if (!this.lists.TryGetValue(key, out values))
            {
                values = new List<ValueT>();
                this.lists.Add(key, values);
            }
            return values;
        }
    }
}
