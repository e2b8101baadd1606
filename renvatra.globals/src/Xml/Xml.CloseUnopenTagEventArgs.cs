/*
 * Carries one XmlTag to event handlers, set only at construction.
 */
using System;

namespace RENVATRA.Xml
{
	public sealed class CloseUnopenTagEventArgs : EventArgs
	{
		public CloseUnopenTagEventArgs(XmlTag tag)
		{
			Tag = tag;
		}

		public XmlTag Tag { get; private set; }
	}
}
