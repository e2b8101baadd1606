using System;

namespace System
{
	/// <summary>
	/// The Exception class that should be thrown when an exception is
	/// handed off to the top-level exeption handling mechanism.
	/// The Inner exception should be the exception that stars the errant behavior.
	/// Additional structured information about the state of the process or program when the exception occured
	/// should be added to the Source property.
	/// </summary>
	public class HandoffException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="System.HandoffException"/> class.
		/// </summary>
		public HandoffException(Exception ex) : base(ex.Message, ex)
		{
			// ex must not be null, because its Message is read in the base call. Wrapping another
			// HandoffException copies its flags, so wrapping it again keeps them; the other
			// constructors then overwrite them with their own arguments.
			HandoffException hEx = ex as HandoffException;
			if (hEx != null)
			{
				this.ShowMessageToUser = hEx.ShowMessageToUser;
				this.Handled = hEx.Handled;
			}
		}

		public HandoffException(Exception ex, bool showMessageToUser) : this(ex)
		{
			this.ShowMessageToUser = showMessageToUser;
		}

		public HandoffException(Exception ex, bool showMessageToUser, bool handled) : this(ex)
		{
			this.ShowMessageToUser = showMessageToUser;
			this.Handled = handled;
		}

		public bool ShowMessageToUser { get; private set; }

		public bool Handled { get; set; }
	}
}
