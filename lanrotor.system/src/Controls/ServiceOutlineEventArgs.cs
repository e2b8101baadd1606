using System;
using System.ComponentModel;
using LANROTOR.Data;

namespace LANROTOR.Controls
{
	/// <summary>
	/// Names the element of a ServiceOutline that an event is about.
	/// </summary>
	public class ServiceOutlineEventArgs : EventArgs
	{
		public ServiceOutlineEventArgs(ILiturgyElement element)
		{
			Element = element;
		}

		public ILiturgyElement Element { get; private set; }
	}

	/// <summary>
	/// Names the element of a ServiceOutline that is about to change; setting Cancel stops it.
	/// </summary>
	public class ServiceOutlineCancelEventArgs : CancelEventArgs
	{
		public ServiceOutlineCancelEventArgs(ILiturgyElement element)
		{
			Element = element;
		}

		public ILiturgyElement Element { get; private set; }
	}
}
