/*
 * Collection of stanzas that also holds the content package it was built with, and adds lookup by
 * stanza id.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using RENVATRA;
using RENVATRA.Data;
using RENVATRA.Documents;
using LANROTOR.Data.Packages;

namespace LANROTOR.Data
{
	public sealed class StanzaCollection : XmlObjectCollection<Stanza>, INotifyRecordFieldChanged
	{
		private IContentPackage package;

		public StanzaCollection(IContentPackage package) : base() { this.package = package; }

		/// <summary>
		/// Scans in order and returns the first stanza whose Id matches, or null when none does.
		/// </summary>
		public Stanza Find(Guid id)
		{
			foreach (Stanza s in this)
			{
				if (s.Id.Equals(id))
					return s;
			}
			return null;
		}

		public bool Contains(Guid id)
		{
			return (Find(id) != null);
		}
	
		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares the package and every other
		/// reference-type field with the original instead of copying them.
		/// </summary>
		public StanzaCollection Clone()
		{
			return (StanzaCollection)MemberwiseClone();
		}
	}
}
