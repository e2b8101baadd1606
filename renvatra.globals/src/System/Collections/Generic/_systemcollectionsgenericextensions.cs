namespace System.Collections.Generic {
	using System.Collections;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;
	using RENVATRA;
	
	public static class _SystemCollectionsGenericExtensions {
		/// <summary>
		/// Runs an action against each item in a collection.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="collection">the collection on which to act.</param>
		/// <param name="action">The action to perform on each item.</param>
		public static void Do<T>(this IEnumerable<T> collection, Action<T> action) {
			foreach (T item in collection) {
				action(item);
			}
		}

		/// <summary>
		/// Applies the supplied action recursively to the items in the collecton.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="collection">The collection whose items are to be acted on.</param>
		/// <param name="action">The action to be performed on each item.</param>
		/// <param name="getChildren">A function that retrieves the list of children that need
		/// to be recursed.</param>
		public static void DoRecursive<T>(this IEnumerable<T> collection, Action<T> action, Func<T, IEnumerable<T>> getChildren) {
			IEnumerable<T> children;
			foreach (T item in collection) {
				action(item);
				children = getChildren(item);
				DoRecursive(children, action, getChildren);
			}
		}



		/// <summary>
		/// Adds new items to a collection.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="list">The collection to which the item are to be added.</param>
		/// <param name="newItems">The items to be added to the collection.</param>
		public static void Add<T>(this IList<T> list, params T[] newItems) {
			foreach (T item in newItems) {
				list.Add(item);
			}
		}

		/// <summary>
		/// Adds new items to a collection.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="list">The collection to which the item are to be added.</param>
		/// <param name="newItems">The items to be added to the collection.</param>
		public static void Add<T>(this IList<T> list, IEnumerable<T> newItems) {
			foreach (T item in newItems) {
				list.Add(item);
			}
		}

		/// <summary>
		/// Adds new items to a collection.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="list">The collection to which the item are to be added.</param>
		/// <param name="newItems">The items to be added to the collection.</param>
		public static void Add<T>(this IList<T> list, IEnumerable newItems) {
			foreach (T item in newItems) {
				list.Add(item);
			}
		}

		/// <summary>
		/// Relates two collections of the same generic type by comparing them.
		/// </summary>
		/// <typeparam name="T">The generic type of the collections being compared.</typeparam>
		/// <param name="list1">The first collection being compared.</param>
		/// <param name="list2">A second collection being compared.</param>
		/// <returns>True if all the items in the first collection appear in the second. Otherwise
		/// false</returns>
		public static bool Equals<T>(this IEnumerable<T> list1, IEnumerable<T> list2) {
			if (list1 == null || list2 == null) {
				return false;
			}

			foreach (T item in list1) {
				if (!list2.Contains(item)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Adds a count check, but duplicates are not counted; e.g. {1,1,2} and {1,2,2} compare as
		/// equal.
		/// </summary>
		public static bool Equals2<T>(this IList<T> list1, IList<T> list2) {
			if (list1 == null || list2 == null) {
				return false;
			}

			if (list1.Count != list2.Count) {
				return false;
			}

			foreach (T item in list1) {
				if (!list2.Contains(item)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Culls members of a collection that require removal.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="list">The collection to be premptively culled.</param>
		/// <param name="keep">An evaluator that determines whether or not an item should be kept in
		/// the collection.</param>
		public static void Cull<T>(this IList<T> list, Func<T, bool> keep) {
			int i = 0;
			while (i < list.Count) {
				if (keep(list[i])) {
					i++;
				} else {
					list.RemoveAt(i);
				}
			}
		}

		public static void AddUnique<T>(this IList<T> list, T item) {
			if (!list.Contains(item)) {
				list.Add(item);
			}
		}

		/// <summary>
		/// Returns a new list, leaving the source unchanged; order is kept.
		/// </summary>
		public static IList<T> Where<T>(this IList<T> list, Func<T, bool> predicate) {
			List<T> found = new List<T>();
			T item;
			for (int i = 0; i < list.Count; i++) {
				item = list[i];
				if (predicate(item)) {
					found.Add(item);
				}
			}

			return found;
		}

		public static IList<T> Sort<T>(this IList<T> collection, Func<T, T, int> comparer) {
			Sort(collection, comparer, ListSortDirection.Ascending);
			return collection;
		}

		public static IList<T> Sort<T>(this IList<T> collection, Func<T, T, int> comparer, ListSortDirection direction) {
			if (direction == ListSortDirection.Ascending) {
				SortAscending(collection, comparer);
			} else {
				SortDescending(collection, comparer);
			}

			return collection;
		}

		/// <summary>
		/// Insertion sort done in place with RemoveAt and Insert. Stable: an item is placed before
		/// the first element strictly greater than it.
		/// </summary>
		private static void SortAscending<T>(IList<T> collection, Func<T, T, int> comparer) {
			T current;
			int j;
			for (int i = 1; i < collection.Count; i++) {
				current = collection[i];
				if (comparer(collection[i - 1], current) > 0) {
					for (j = 0; j < i; j++) {
						if (comparer(current, collection[j]) < 0) {
							break;
						}
					}
					collection.RemoveAt(i);
					collection.Insert(j, current);
				}
			}
		}

		/// <summary>
		/// Mirror of SortAscending: an item is placed before the first element strictly smaller
		/// than it.
		/// </summary>
		private static void SortDescending<T>(IList<T> collection, Func<T, T, int> comparer) {
			T current;
			int j;
			for (int i = 1; i < collection.Count; i++) {
				current = collection[i];
				if (comparer(collection[i - 1], current) < 0) {
					for (j = 0; j < i; j++) {
						if (comparer(current, collection[j]) > 0) {
							break;
						}
					}
					collection.RemoveAt(i);
					collection.Insert(j, current);
				}
			}
		}

		/// <summary>
		/// Uses List&lt;T&gt;.Sort, which is not stable, unlike the IList overloads.
		/// </summary>
		public static void Sort<T>(this List<T> list, Func<T, T, int> comparer) {
			list.Sort(new SortComparer<T>(comparer));
		}

		private class SortComparer<T> : System.Collections.Generic.IComparer<T> {
			private Func<T, T, int> comparer;
			public SortComparer(Func<T, T, int> comparer) {
				if (comparer == null) {
					throw new ArgumentNullException("comparer");
				}

				this.comparer = comparer;
			}

			public int Compare(T x, T y) {
				return this.comparer(x, y);
			}
		}

		/// <summary>
		/// Searches the collection for the maximum double value provided by the selector function.
		/// </summary>
		/// <typeparam name="T">The type contained in the collection.</typeparam>
		/// <param name="collection">The collection to search</param>
		/// <param name="selector">The function that selects the value from objects in the
		/// collection.</param>
		/// <returns>The maximum value.</returns>
		public static double Max<T>(this IEnumerable<T> collection, Func<T, double> selector, double valueIfEmpty) {
			double max = valueIfEmpty;
			bool empty = true;
			foreach (T item in collection) {
				max = empty ? selector(item) : Math.Max(selector(item), max);
				empty = false;
			}
			return max;
		}

		/// <summary>
		/// Finds an object that matches a given value using a specific value selector.
		/// </summary>
		/// <typeparam name="T">The type of the items contained in the collection.</typeparam>
		/// <typeparam name="N">The type of the value being matched.</typeparam>
		/// <param name="list">The collection in which to search.</param>
		/// <param name="value">The value that will be matched by the search.</param>
		/// <param name="evaluator">A lambda function that returns the value searched form an object
		/// in the collection.</param>
		/// <returns>The first object whose value matches the supplied value. If no object is found,
		/// returns default T.</returns>
		public static T Find<T, N>(this IEnumerable<T> list, N value, Func<T, N> evaluator) {
			System.Collections.Generic.EqualityComparer<N> comparer = System.Collections.Generic.EqualityComparer<N>.Default;
			foreach (T item in list) {
				if (comparer.Equals(evaluator(item), value)) {
					return item;
				}
			}

			return default(T);
		}

		public static string GetWhereClause<T>(this IList<T> keys, string keyFieldName) {
			return GetWhereClause(keys, keyFieldName, evaluate: false);
		}

		public static string GetWhereClauseWild<T>(this IList<T> keys, string keyFieldName) {
			return GetWhereClause(keys, keyFieldName, evaluate: true);
		}

		/// <summary>
		/// Returns a where clause predicated on whether values in a field match one of a list of values
		/// </summary>
		private static string GetWhereClause<T>(this IList<T> keys, string keyFieldName, bool evaluate) {
			T key;
			StringBuilder sb = new StringBuilder();
			sb.Append("WHERE (");
			for (int i = 0; i < keys.Count; i++) {
				key = keys[i];
				if (i > 0) {
					sb.Append(" OR ");
				}
				sb.Append("([");
				sb.Append(keyFieldName == null ? null : keyFieldName.Replace("]", "]]"));
				if (evaluate) {
					sb.Append("] LIKE ");
				} else {
					sb.Append("]=");
				}
				sb.Append(RENVATRA.Data.DataUtilities.FormatSQLValue(key));
				sb.Append(")");
			}
			sb.Append(")");

			return sb.ToString();
		}

		/// <summary>
		/// Searches the collection for any object whose value matches the supplied value using the
		/// supplied value selector.
		/// </summary>
		/// <typeparam name="N">The type of the value being searched</typeparam>
		/// <param name="list">The collection to search</param>
		/// <param name="value">The value to match with the search</param>
		/// <param name="evaluator">A lambda function that returns the searched value from an
		/// object in the collection.</param>
		/// <returns>True if any object is found that matches the supplied value. Otherwise
		/// false.</returns>
		public static bool Contains<T, N>(this IEnumerable<T> list, N value, Func<T, N> evaluator) {
			System.Collections.Generic.EqualityComparer<N> comparer = System.Collections.Generic.EqualityComparer<N>.Default;
			foreach (T item in list) {
				if (comparer.Equals(evaluator(item), value)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Shallow copy: the new list holds the same item references.
		/// </summary>
		public static List<T> Clone<T>(this List<T> list) {
			List<T> clonedList = new List<T>();
			for (int i = 0; i < list.Count; i++) {
				clonedList.Add(list[i]);
			}

			return clonedList;
		}

		/// <summary>
		/// Assigns a value to a key, replacing the pre-existing value (if one existed).
		/// </summary>
		/// <typeparam name="TKey">The type of the dictionary's key.</typeparam>
		/// <typeparam name="TValue">The type of the dictionary's value.</typeparam>
		/// <param name="dictionary">The dictionary to be modified.</param>
		/// <param name="key">The key whose value is being changed.</param>
		/// <param name="value">The value being assigned to the specified key.</param>
		public static void Set<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value) {
			if (dictionary.ContainsKey(key)) {
				dictionary[key] = value;
			} else {
				dictionary.Add(key, value);
			}
		}

		/// <summary>
		/// Adds new items to a collection.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="list">The collection to which the item are to be added.</param>
		/// <param name="newItems">The items to be added to the collection.</param>
		public static void Add<T>(this List<T> list, params T[] newItems) {
			// Sets capacity once to the exact final size so the adds do not grow the list step by
			// step.
			list.Capacity = list.Count + newItems.Length;
			for (int i = 0; i < newItems.Length; i++) {
				list.Add(newItems[i]);
			}
		}

		/// <summary>
		/// Adds new items to a collection.
		/// </summary>
		/// <typeparam name="T">The generic type of the collection.</typeparam>
		/// <param name="list">The collection to which the item are to be added.</param>
		/// <param name="newItems">The items to be added to the collection.</param>
		public static void Add<T>(this List<T> list, IList<T> newItems) {
			list.Capacity = list.Count + newItems.Count;
			for (int i = 0; i < newItems.Count; i++) {
				list.Add(newItems[i]);
			}
		}

	}
}
