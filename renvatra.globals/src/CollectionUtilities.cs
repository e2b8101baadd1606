/*
 * Compares and merges lists. One overload tests whether two lists hold the same items with the
 * same counts. Another splits two lists into the items found only in one or only in the other. The
 * CombineCollections pair folds lists together in place as a union (Or), an intersection (And) or
 * a removal (Not). The enumerable overload uses the first list itself as the accumulator and folds
 * each later list into it.
 */
using System.Collections;
using System.Collections.Generic;

namespace RENVATRA
{
	public static class CollectionUtilities
	{
		#region Public Methods

		/// <summary>
		/// Equal counts and each item of collection1 matched by an item of collection2 not matched
		/// before, in any order; duplicates count, so [a,a,b] does not match [a,b,b].
		/// </summary>
		public static bool CompareCollections(IList collection1, IList collection2)
		{
			if (collection1.Count != collection2.Count)
				return false;

			bool foundMatch = true;
			// Flags the items of collection2 already paired, so each can satisfy only one item of
			// collection1; without this, [a,a] would match [a,b].
			bool[] matched = new bool[collection2.Count];
			foreach (var item1 in collection1)
			{
				foundMatch = false;
				for (int i = 0; i < collection2.Count; i++)
				{
					if (!matched[i] && object.Equals(item1, collection2[i]))
					{
						matched[i] = true;
						foundMatch = true;
						break;
					}
				}

				if (!foundMatch)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Membership here ignores counts: for [a,a,b] and [b,c], collection1Only is [a,a] and
		/// collection2Only is [c].
		/// </summary>
		public static void CompareCollections<T>(List<T> collection1, List<T> collection2, out List<T> collection1Only, out List<T> collection2Only)
		{
			collection1Only = new List<T>();
			collection2Only = new List<T>();

			bool foundMatch;
			for (int i = 0; i < collection1.Count; i++)
			{
				foundMatch = false;
				for (int j = 0; j < collection2.Count; j++)
				{
					if (collection1[i].Equals(collection2[j]))
					{
						foundMatch = true;
						break;
					}
				}
				if (!foundMatch)
					collection1Only.Add(collection1[i]);
			}

			for (int i = 0; i < collection2.Count; i++)
			{
				foundMatch = false;
				for (int j = 0; j < collection1.Count; j++)
				{
					if (collection2[i].Equals(collection1[j]))
					{
						foundMatch = true;
						break;
					}
				}
				if (!foundMatch)
					collection2Only.Add(collection2[i]);
			}
		}

		public static void CombineCollections<T>(IList<T> combinedValues, IList<T> values, CollectionCombineMode mode)
		{
			T value;
			int index;

			switch (mode)
			{
				// Adds only values not already present, but duplicates already in combinedValues
				// stay.
				case CollectionCombineMode.Or:
					for (int i = 0; i < values.Count; i++)
					{
						value = values[i];
						if (!combinedValues.Contains(value))
							combinedValues.Add(value);
					}
					break;

				case CollectionCombineMode.And:
					// i advances only when an item is kept, because RemoveAt shifts the next item
					// into slot i; [a,b,c] with values [b] ends as [b].
					for (int i = 0; i < combinedValues.Count; )
					{
						value = combinedValues[i];
						if (values.Contains(value))
							i++;
						else
							combinedValues.RemoveAt(i);
					}
					break;

				// Removes one occurrence for each entry in values, so [a,a,b] minus [a] leaves
				// [a,b].
				case CollectionCombineMode.Not:
					for (int i = 0; i < values.Count; i++)
					{
						value = values[i];
						index = combinedValues.IndexOf(value);
						if (index >= 0)
							combinedValues.RemoveAt(index);
					}
					break;
			}
		}

		/// <summary>
		/// With no lists the result is a new empty list; otherwise the first list is returned and
		/// modified in place rather than copied.
		/// </summary>
		public static List<T> CombineCollections<T>(System.Collections.Generic.IEnumerable<List<T>> collections, CollectionCombineMode mode)
		{
			List<T> combinedValues = new List<T>();
			var flag = true;
			foreach (var collection in collections)
			{
				if (flag)
				{
					combinedValues = collection;
					flag = false;
				}
				else
					CombineCollections(combinedValues, collection, mode);
			}
			return combinedValues;
		}

		#endregion
	}
}
