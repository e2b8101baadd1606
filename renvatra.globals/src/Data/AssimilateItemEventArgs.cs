/*
 * Event data carrying one item of type T, fixed at construction and read-only to handlers.
 */
using System;


namespace RENVATRA.Data
{
	public sealed class AssimilateItemEventArgs<T> : EventArgs
	{
		#region Constructors
		#region

		public AssimilateItemEventArgs(T item)
		{
			this.Item = item;
		}

		#endregion
		#endregion

		#region Properties
		#region

		public T Item { get; private set; }

		#endregion
		#endregion
	}
}
