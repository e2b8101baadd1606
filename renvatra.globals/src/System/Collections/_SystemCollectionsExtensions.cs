/*
 * Extension methods on non-generic collections. ToText joins items into readable text, skipping
 * nulls, with a separate joiner before the last item; DoRecursive walks a tree depth-first,
 * visiting each item before its children; Compare checks two lists for equal count and items, in
 * order or not. Sitting in System.Collections, they are in reach wherever that namespace is
 * imported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace System.Collections {
	public static class _SystemCollectionsExtensions {
		public static string ToText(this IEnumerable value) {
			return value.ToText(", ", " and ");
		}
		public static string ToText(this IEnumerable value, string concatenator) {
			return value.ToText(concatenator, concatenator);
		}
		/// <summary>
		/// Each non-null item is held back one step in lastObject, so the final one can be joined
		/// with lastConcatenator. Example with defaults: {"a", null, "b", "c"} gives a, b and c;
		/// one item gives just that item; no items give an empty string.
		/// </summary>
		public static string ToText(this IEnumerable value, string concatenator, string lastConcatenator) {
			StringBuilder sb = new StringBuilder();

			object itemObject = null;
			object lastObject = null;
			IEnumerator enumerator = value.GetEnumerator();
			while (enumerator.MoveNext()) {
				itemObject = enumerator.Current;

				if (itemObject != null) {
					if (lastObject != null) {
						if (sb.Length > 0)
							sb.Append(concatenator);
						sb.Append(lastObject.ToString());
					}
					lastObject = itemObject;
				}
			}

			if (lastObject != null) {
				if (sb.Length > 0)
					sb.Append(lastConcatenator);
				sb.Append(lastObject.ToString());
			}

			return sb.ToString();
		}

		/// <summary>
		/// getChildren must return a collection, empty for a leaf; null makes the recursive foreach
		/// throw.
		/// </summary>
		public static void DoRecursive(this IEnumerable collection, Action<object> action, Func<object, IEnumerable> getChildren) {
			foreach( var item in collection ) {
				action(item);
				IEnumerable node = getChildren(item);
				node.DoRecursive(action, getChildren);
			}
		}

		#region New . New methods for system collections
		public static bool Compare(this IList list1, IList list2) {
			return Compare(list1, list2, false);
		}
		/// <summary>
		/// Either list being null gives false, even when both are. With ignoreOrder each item of
		/// list1 only has to be found somewhere in list2; otherwise items are compared pairwise
		/// with Object.Equals.
		/// </summary>
		public static bool Compare(this IList list1, IList list2, bool ignoreOrder) {
			if(list1 == null || list2 == null)
				return false;
			if(list1.Count != list2.Count)
				return false;
			if(ignoreOrder) {
				for(Int32 i = 0; i < list1.Count; i++)
					if(!list2.Contains(list1[i]))
						return false;
			} else {
				for(Int32 i = 0; i < list1.Count; i++)
					if(!Object.Equals(list1[i], list2[i]))
						return false;
			}
			return true;
		}
		#endregion
	}
}
