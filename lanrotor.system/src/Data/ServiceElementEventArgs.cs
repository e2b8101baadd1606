/*
 * Event data that carries the ServiceElement the event concerns; the element is set once in the
 * constructor.
 */
using System;

namespace LANROTOR.Data
{
	public class ServiceElementEventArgs: EventArgs
	{
		public ServiceElement ServiceElement { get { return element; } }
		ServiceElement element;
		
		public ServiceElementEventArgs(ServiceElement element)
		{
			this.element = element;
		}
	}
}
