/*
 * A list of inclusive ranges that can be parsed from text such as "1-3, 5", ordered by low bound,
 * merged, and expanded into single numbers. Contains and Intersects succeed if any member range
 * matches.
 */
using System;
using System.Collections.Generic;

namespace LANROTOR
{
	public sealed class IntRangeCollection : List<IntRange>
	{
		public bool Contains( int value )
		{
			for( int i = 0; i < Count; i ++ )
				if( this[i].Contains(value) )
					return true;
			return false;
		}

		public bool Intersects( IntRange value )
		{
			for( int i = 0; i < Count; i ++ )
				if( this[i].Intersects(value) )
					return true;
			return false;
		}

		public bool Intersects( IntRangeCollection collection )
		{
			for( int i = 0; i < collection.Count; i ++ )
				if( Intersects(collection[i]) )
					return true;
			return false;
		}

		/// <summary>
		/// Expects ranges sorted by low. A neighbour that overlaps or touches (high &gt;= next.low
		/// - 1) is folded in, and the index does not advance, so one range can absorb several. For
		/// example, [1..3] and [4..6] become [1..6], while [1..3] and [5..6] stay apart.
		/// </summary>
		public void Join()
		{
			IntRange one, two;

			for( int ii = 0; ii < Count - 1; )
			{
				one = this[ii];
				two = this[ii + 1];
				if( one.high >= two.low - 1 )
				{
					if( two.high > one.high )
					{
						one.high = two.high;
						this[ii] = one;
					}

					RemoveAt( ii + 1 );
				}
				else
					ii ++;
			}
		}

		/// <summary>
		/// Insertion sort by low bound. Equal lows never move past each other, so their order is
		/// kept.
		/// </summary>
		public void Sort()
		{
			int i;
			IntRange value;

			for( int ii = 1; ii < Count; ii ++ )
			{
				value = this[ii];
				i = ii - 1;

				if( IntRange.Compare(value, this[i]) < 0 )
				{
					// Walks back to the first element whose low is not greater, then moves the
					// value just after it.
					do i --; while( i >= 0 && IntRange.Compare(value, this[i]) < 0 );

					RemoveAt( ii );
					Insert( i + 1, value );
				}
			}
		}

		public void Sort( bool join )
		{
			Sort();
			if( join ) Join();
		}

		public List<int> ToList()
		{
			List<int> result = new List<int>();

			IntRange range;

			for( int i = 0; i < Count; i ++ )
			{
				range = this[i];
				// A reversed range contributes no numbers.
				for( int j = range.low; j <= range.high; j ++ )
					result.Add( j );
			}

			return result;
		}

		/// <summary>
		/// Digits build up a number, and the character after it decides its role. A comma or
		/// semicolon closes a range, and a hyphen, en dash or em dash makes it the low bound. Any
		/// other character discards the pending number. "1-3, 5" gives [1..3] and [5..5], but in "2
		/// - 4" the space drops the 2, so the result is [4..4].
		/// </summary>
		public static IntRangeCollection Parse( string value )
		{
			IntRangeCollection result = new IntRangeCollection();
			string number = "";
			char c;
			int num;
			bool ranging = false;
			IntRange range;

			range = new IntRange();

			for( int i = 0; i < value.Length; i ++ )
			{
				c = value[i];

				if( char.IsDigit( c ) )
				{
					number += c;
					continue;
				}

				if( number.Length > 0 )
				{
					num = int.Parse( number.ToString() );
					number = "";

					switch( c )
					{
					default:
						continue;

					case ',':
					case ';':
						range.high = num;

						if( ranging == false )
							range.low = range.high;
						else
							ranging = false;
						result.Add( range );

						range = new IntRange();
						continue;

					case '-':
					case '–':
					case '—':
						range.low = num;
						ranging = true;
						continue;
					}
				}
			}

			// A number at the end of the text closes the last range as a comma would.
			if( number.Length > 0 )
			{
				range.high = int.Parse( number.ToString() );

				if( ranging == false )
					range.low = range.high;
				else
					ranging = false;

				result.Add( range );
			}

			return result;
		}
	}
}
