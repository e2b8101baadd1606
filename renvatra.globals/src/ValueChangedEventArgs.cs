using System;

namespace RENVATRA
{
	/// <summary>
	/// Carries the value before and after a change; both are set only by the constructor.
	/// </summary>
	public class ValueChangedEventArgs<T> : EventArgs
	{
		public ValueChangedEventArgs(T oldValue, T newValue)
		{
			this.OldValue = oldValue;
			this.NewValue = newValue;
		}

		public T OldValue { get; private set; }

		public T NewValue { get; private set; }
	}
}
