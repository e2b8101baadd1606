using System.Collections.Generic;

namespace RENVATRA.Data
{
    /// <summary>
    /// Groups values under keys: each key holds the list of values added under it, in the order
    /// they were added.
    /// </summary>
    public class Index<TKey, TValue> : Dictionary<TKey, List<TValue>>
    {
        /// <summary>
        /// The number of keys.
        /// </summary>
        public int KeyCount { get { return Count; } }

        /// <summary>
        /// The number of values under all keys together.
        /// </summary>
        public int ValueCount
        {
            get
            {
                int count = 0;
                foreach (List<TValue> values in Values)
                    count += values.Count;
                return count;
            }
        }

        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!TryGetValue(key, out values))
            {
                values = new List<TValue>();
                base.Add(key, values);
            }
            values.Add(value);
        }

        /// <summary>
        /// Adds the values to those the key already holds.
        /// </summary>
        public new void Add(TKey key, List<TValue> values)
        {
            List<TValue> existing;
            if (TryGetValue(key, out existing))
                existing.AddRange(values);
            else
                base.Add(key, new List<TValue>(values));
        }

        public bool Contains(TKey key)
        {
            return ContainsKey(key);
        }

        /// <summary>
        /// The same pairs the other way round: each value becomes a key holding the keys it was
        /// listed under.
        /// </summary>
        public Index<TValue, TKey> Reverse()
        {
            var reversed = new Index<TValue, TKey>();
            foreach (KeyValuePair<TKey, List<TValue>> pair in this)
            {
                foreach (TValue value in pair.Value)
                    reversed.Add(value, pair.Key);
            }
            return reversed;
        }
    }
}
