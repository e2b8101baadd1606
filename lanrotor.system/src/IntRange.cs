/*
 * An inclusive integer range from low to high. It offers size, membership and overlap tests, and
 * an ordering by the low bound only.
 */
namespace LANROTOR
{
	public struct IntRange
	{
		public int low, high;

		public IntRange( int low, int high )
		{
			this.low = low;
			this.high = high;
		}

		/// <summary>
		/// Counts both ends: 3..5 gives 3, and a reversed range 5..3 gives -3.
		/// </summary>
		public int Size {
			get {
				int result = high - low;

				// Add one to handle the 0..0 case.
				// Handled the -1 ... 1 case.
				if( result >= 0 )
					result ++;
				else
					result --;

				return result;
			}
		}

		public bool Contains( int value )
		{
			return value >= low && value <= high;
		}

		public bool Intersects( IntRange value )
		{
			return high >= value.low && low <= value.high;
		}

		public int Compare( IntRange that )
		{
			return Compare( this, that );
		}

		/// <summary>
		/// Only low is compared, so ranges with equal lows compare equal whatever their highs.
		/// </summary>
		static public int Compare( IntRange a, IntRange b )
		{
			return a.low - b.low;
		}
	}
}
